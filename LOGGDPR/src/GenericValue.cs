/*
 * Sentinel integers that CommonOperations' date conversions treat as special markers.
 */
namespace LOGGDPR
{
    public class GenericValue
    {
        public static readonly int UnmanagedValue = -99;
        public static readonly int ErrorValue = -1;

    }
}
