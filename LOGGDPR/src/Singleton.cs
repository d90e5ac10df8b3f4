/*
 * Lazily creates one shared T per type argument. A double-checked lock makes concurrent first
 * calls still build only one instance, and volatile makes the finished instance visible to other
 * threads.
 */
namespace LOGGDPR
{
    public class Singleton<T> where T : class, new()
    {
        private static object _syncobj = new object();
        private static volatile T _instance = default(T);

        public static T Instance
        {
            get
            {
                if (_instance == null)
                {
                    lock (_syncobj)
                    {
                        if (_instance == null)
                        {
                            _instance = new T();
                        }
                    }
                }
                return _instance;
            }
        }
    }
}
