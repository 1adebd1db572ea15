// Stand-in for SWBase.NET's SWUtil, an outside utility library that no registry serves:
// only the member that OpenCTISettings.logMe calls.
namespace SWBase.NET
{
    public static class SWUtil
    {
        /// <summary>
        /// The number left-padded with zeros to the given width, e.g. 7 and 3 give "007".
        /// </summary>
        public static string intTo0Str(int value, short digits)
        {
            return value.ToString().PadLeft(digits, '0');
        }
    }
}
