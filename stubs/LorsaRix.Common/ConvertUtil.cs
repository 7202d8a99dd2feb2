// Stand-in for the vendor common library's conversion utilities (CDate and CInt conversions).
using System;

namespace LorsaRix.Common
{
    public static class ConvertUtil
    {
        public static DateTime cDate(object value)
        {
            return Convert.ToDateTime(value);
        }

        public static int cInt(object value)
        {
            return Convert.ToInt32(value);
        }
    }
}
