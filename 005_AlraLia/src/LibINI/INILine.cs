/*
 * Abstract base that carries a line number, which only this assembly can set.
 */
namespace LibINI
{
    public abstract class INILine
    {
        public int LineNumber
        {
            internal set;
            get;
        }

        protected INILine()
        {
        }


    }

 }
