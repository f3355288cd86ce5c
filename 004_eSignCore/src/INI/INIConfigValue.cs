/*
 * Holds one parsed line of an INI file: a name:value pair with an optional trailing comment, or a
 * comment-only line, plus typed views of the value. ToString gives the line back in the same
 * syntax that the INIConfig parser reads.
 */
using System;

namespace eSign.Core.INI
{
    public class INIConfigValue : INILine
    {
        /// <summary>
        /// Name starts empty and Value starts null, which ToString treats as a comment-only line.
        /// </summary>
        public INIConfigValue()
        {
            Name = string.Empty;
        }

        public string Name { get; set; }
        public string Value { get; set; }
        public bool BoolValue
        {
            get
            {
                try
                {
                    // The comparison is case-insensitive, and only "true" and "yes" count as true,
                    // so null, "1" or "on" read as false. The setter writes yes or no.
                    if (string.Compare(Value, "true", true) == 0 || string.Compare(Value, "yes", true) == 0) return true;
                }
                catch
                {
                }
                return false;
            }
            set
            {
                Value = value ? "yes" : "no";
            }
        }
        public int IntegerValue
        {
            get
            {
                int n;
                // Unparsable or null text reads as 0, which cannot be told apart from a stored 0.
                if (int.TryParse(Value, out n))
                {
                    return n;
                }
                return 0;
            }
        }
        public DateTime DateTimeValue
        {
            get
            {
                DateTime d;
                // Parsed with the current culture; on failure the result is DateTime.MinValue.
                if (DateTime.TryParse(Value, out d))
                {
                    return d;
                }
                return DateTime.MinValue;
            }
        }
        public string Comment { get; set; }

        public override string ToString()
        {
            // Example: name "a", value "1" and comment " x" give "a:1# x".
            if (string.IsNullOrEmpty(Name) && string.IsNullOrEmpty(Value))
            {
                return "#" + Comment;
            }
            if (string.IsNullOrEmpty(Comment))
            {
                return string.Format("{0}:{1}", Name, Value);
            }

            return string.Format("{0}:{1}#{2}", Name, Value, Comment);
        }
    }
}
