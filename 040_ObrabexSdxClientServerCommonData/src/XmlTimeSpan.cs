/*
 * Wraps a TimeSpan so XmlSerializer writes it as element text in XML duration form, with implicit
 * conversions both ways. A null wrapper converts to zero.
 */
using System;
using System.Xml.Serialization;

namespace Obrabex.Sdx.ClientServer.CommonData
{
    public class XmlTimeSpan
    {
        TimeSpan _internal;

        public XmlTimeSpan() { }
        public XmlTimeSpan(TimeSpan input)
        {
            _internal = input;
        }

        static public implicit operator TimeSpan(XmlTimeSpan input)
        {
            if (input == null)
                return TimeSpan.Zero;

            return input._internal;
        }


        public TimeSpan ToTimeSpan()
        {
            return _internal;
        }

        public static implicit operator XmlTimeSpan(TimeSpan input)
        {
            return new XmlTimeSpan(input);
        }

        [XmlText]
        public string Value
        {
            get { return System.Xml.XmlConvert.ToString(_internal); }
            set { _internal = Parse(value); }
        }

        /// <summary>
        /// Empty text is zero. Text starting with P or -P is an XML duration such as PT1M30S. Other
        /// text that parses as a number counts as milliseconds, so 5 is 5 ms. Anything else goes to
        /// TimeSpan.Parse, where 00:01:30 is 90 seconds.
        /// </summary>
        public static TimeSpan Parse(string value)
        {
            if (String.IsNullOrEmpty(value))  // No value for this element
                return TimeSpan.Zero;

            if (value[0] == 'P' || (value[0] == '-' && value.Length > 2 && value[1] == 'P'))
                return System.Xml.XmlConvert.ToTimeSpan(value);

            double ms;
            if (Double.TryParse(value, out ms))   // Numeric = milliseconds
                return TimeSpan.FromMilliseconds(ms);

            return TimeSpan.Parse(value);
        }
    }
}
