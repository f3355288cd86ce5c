/*
 * Event arguments carrying a Continue flag that handlers can set.
 */
using System;

namespace AlraLia
{ 
    class FileConvertEventArg : System.EventArgs
    {
        public bool Continue { get; set; }
    }
}
