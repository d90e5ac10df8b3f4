/*
 * Inherits the static Instance, which is the same object as Singleton<LogWriter>.Instance.
 */
namespace LOGGDPR
{
    public class GDPRLogWriter : Singleton<LogWriter>
    {
    }
}
