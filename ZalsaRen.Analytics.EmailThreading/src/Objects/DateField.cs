using System;
using ZalsaRen.Analytics.EmailThreading.Parsing;

namespace ZalsaRen.Analytics.EmailThreading.Objects
{
    /// <summary>
    /// Represents part of the header of a message denoting the date sent.
    /// </summary>
    public class DateField : Threader.HeaderField
    {
        private readonly DateTime _date;

        /// <summary>
        /// Gets the date encapsulated by this instance. 
        /// </summary>
        public DateTime Date
        {
            get { return _date; }
        }

        public override Threader.FieldType Type
        {
            get { return Threader.FieldType.Date; }
        }

        public override bool IsEmpty
        {
            // Always false; default(DateTime) still counts as present.
            get { return false; }
        }

        public DateField(DateTime date)
        {
            _date = date;
        }
    }
}
