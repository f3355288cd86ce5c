/*
 * Reports a configuration error tied to a file name and an INILine, appending both to the message
 * and to the string form.
 */
using System;

namespace eSign.Core.INI
{
    public class InvalidConfigurationException : Exception
    {
        public InvalidConfigurationException(string fileName, INILine line)
        {
            init(fileName, line);
        }

        public InvalidConfigurationException(string message, string fileName, INILine line): base(message)
        {
            init(fileName, line);
        }

        public InvalidConfigurationException(string message, Exception innerException, string fileName, INILine line) : base(message, innerException)
        {
            init(fileName, line);
        }

        private void init(string fileName, INILine line)
        {
            FileName = fileName;
            Line = line;
        }

        public string FileName { get; set; }
        public INILine Line { get; set; }

        /// <summary>
        /// When Line is null, the text ends right after "Line:". Otherwise it adds the line number
        /// and the line's INI text, e.g. "==&gt;timeout:30".
        /// </summary>
        public override string Message => base.Message + "\n    Source file: " + FileName + "\n    Line: " + (Line == null ? null : Line.LineNumber.ToString() + "\n    ==>" + Line.ToString());
        public override string ToString()
        {
            // Labels the file "File name" here, while Message labels it "Source file".
            return base.ToString() + "\n    File name: " + FileName + "\n    Line: " + (Line == null ? null : Line.LineNumber.ToString() + "\n    ==>" + Line.ToString());
        }
    }
}
