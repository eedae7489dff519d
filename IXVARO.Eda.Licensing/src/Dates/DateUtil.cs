using System;

namespace IXVARO.Eda.Licensing.Dates
{
    internal static class DateUtil
    {
        /// <summary>
        /// Day zero of VB6 (OLE Automation) dates, which the key cells count from.
        /// </summary>
        public static readonly DateTime Vb6MinDateTime = new DateTime(1899, 12, 30);
    }
}
