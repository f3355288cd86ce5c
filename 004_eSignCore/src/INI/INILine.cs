/*
 * Base class for parsed INI lines, carrying the 1-based source line number, or 0 for entries
 * created in code.
 */
namespace eSign.Core.INI
{
    public abstract class INILine
    {
        protected INILine()
        {
        }

        public int LineNumber { get; internal set; }
    }
}
