/*
 * Models parsed INI content: a group that owns its list of named values, a value line with an
 * optional trailing comment, and an exception that names the file and the faulty line. Groups find
 * values by a linear scan with a case-sensitive string.Compare, so the first entry with a matching
 * name wins. SetValue and the indexer setter append a new entry when no match exists, so insertion
 * order is kept. Each line's ToString produces its text form, "[name]", "name:value#comment" or
 * "#comment", and the exception reads LineNumber from the INILine it holds.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace LibINI
{
    public class INIConfigGroup : INILine, IConfigEntry
    {
        /// <summary>
        /// A group created without a name renders as an empty string in ToString instead of a
        /// "[...]" header.
        /// </summary>
        public INIConfigGroup()
            : this(null)
        {
        }

        public INIConfigGroup(string name)
        {
            this.Name = name;
            this.Values = new List<INIConfigValue>();
        }

        public string Name { get; set; }
        public List<INIConfigValue> Values { get; private set; }
        public INIConfigValue GetValue(string name)
        {
            foreach (INIConfigValue val in this.Values)
            {
                // The comparison is culture-aware and case-sensitive, so "Port" and "port" are
                // different values. Duplicate names are not rejected, and later ones can never be
                // reached through this lookup.
                if (string.Compare(val.Name, name) == 0)
                {
                    return val;
                }
            }

            return null;
        }

        public void SetValue(string valueName, string value, string comment)
        {
            INIConfigValue val = GetValue(valueName);
            if (val == null)
            {
                val = new INIConfigValue();
                val.Name = valueName;
                this.Values.Add(val);
            }

            val.Value = value;

            // A null comment keeps any existing comment, while an empty string replaces it.
            if (comment != null)
            {
                val.Comment = comment;
            }
        }

        public string this[string name]
        {
            get
            {
                // Returns null both when the name is missing and when the value itself is null, so
                // callers cannot tell these two cases apart.
                INIConfigValue val = GetValue(name);
                if (val != null)
                {
                    return val.Value;
                }
                return null;
            }
            set
            {
                // Works like SetValue without a comment, so an existing comment is kept.
                INIConfigValue val = GetValue(name);
                if (val == null)
                {
                    val = new INIConfigValue();
                    val.Name = name;
                    this.Values.Add(val);
                }
                val.Value = value;
            }
        }

        public override string ToString()
        {
            if (!string.IsNullOrEmpty(this.Name))
            {
                return "[" + this.Name + "]";
            }
            return string.Empty;
        }
    }

    public class INIConfigValue : INILine
    {
        public INIConfigValue()
        {
            this.Name = string.Empty;
        }

        public string Name { get; set; }
        public string Value { get; set; }

        public bool BoolValue
        {
            get
            {
                try
                {
                    // A case-insensitive "true" or "yes" reads as true, and anything else,
                    // including "1", "on" or null, reads as false.
                    if (string.Compare(this.Value, "true", true) == 0)
                    {
                        return true;
                    }
                    if (string.Compare(this.Value, "yes", true) == 0)
                    {
                        return true;
                    }
                }
                catch
                {
                }

                return false;
            }
            set
            {
                // Writes "yes" or "no", which the getter reads back as the same bool.
                this.Value = value ? "yes" : "no";
            }
        }
        public string Comment { get; set; }

        public override string ToString()
        {
            // A line with neither a name nor a value is treated as a comment line, so Comment "
            // note" renders as "# note".
            if (string.IsNullOrEmpty(this.Name) && string.IsNullOrEmpty(this.Value))
            {
                return "#" + this.Comment;
            }
            // For example, Name "port", Value "80" and Comment "web" render as "port:80#web", or
            // as "port:80" when there is no comment.
            if (string.IsNullOrEmpty(this.Comment))
            {
                return string.Format("{0}:{1}", this.Name, this.Value);
            }
            return string.Format("{0}:{1}#{2}", this.Name, this.Value, this.Comment);
        }
    }

    public class InvalidConfigurationException : Exception
    {
        /// <summary>
        /// This constructor passes no message, so the base message is the exception type's default
        /// text.
        /// </summary>
        public InvalidConfigurationException(string fileName, INILine line)
        {
            this.init(fileName, line);
        }

        public InvalidConfigurationException(string message, string fileName, INILine line)
            : base(message)
        {
            this.init(fileName, line);
        }

        public InvalidConfigurationException(string message, Exception innerException, string fileName, INILine line)
            : base(message, innerException)
        {
            this.init(fileName, line);
        }

        private void init(string fileName, INILine line)
        {
            this.FileName = fileName;
            this.Line = line;
        }

        public string FileName { get; set; }
        public INILine Line { get; set; }
        public override string Message
        {
            get
            {
                // Appends the file name, the line number and the line's rendered text to the base
                // message. A null Line leaves the "Line:" entry empty.
                return base.Message + "\n    Source file: " + this.FileName +
                    "\n    Line: " + (this.Line == null ? null : this.Line.LineNumber + "\n    ==>" + this.Line);
            }
        }

        public override string ToString()
        {
            return base.ToString() + "\n    File name: " + this.FileName +
                "\n    Line: " + (this.Line == null ? null : this.Line.LineNumber + "\n    ==>" + this.Line);
        }
    }
}
