/*
 * IsAvailable reports whether conversion can run; Convert writes the converted file from one path
 * to another.
 */
using System;

namespace eSign.Core.Conversion
{
    public interface IConverter
    {
        bool IsAvailable();

        void Convert(string path, string outPath);
    }
}
