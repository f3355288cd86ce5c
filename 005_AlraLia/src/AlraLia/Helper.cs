/*
 * Static utilities that locate the assembly and user folders, launch a link or file through the
 * shell, and convert numbers to and from text. Numbers are always written with the invariant
 * culture. The parsers read either that format or, when a comma appears after the first character,
 * the vi-vn culture, whose instance is created on first use and cached.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;

namespace AlraLia
{
    internal static class Helper
    {
        public static String GetAssemblyDir()
        {
            string path = Assembly.GetExecutingAssembly().Location;
            return Path.GetDirectoryName(path);
        }

        public static string GetImageFilter()
        {
            int index;
            // Delegates to the overload that takes a filter argument and an out index, and
            // discards the index.
            return Helper.GetImageFilter(null, out index);
        }

        public static void OpenLink(string link)
        {
            try
            {
                // For the file name.
                ProcessStartInfo info = new ProcessStartInfo();
                info.FileName = link;
                // Shell execute lets the operating system choose the handler, so a URL opens in
                // the default browser and a document opens in its associated application.
                info.UseShellExecute = true;
                Process p = new Process();
                p.StartInfo = info;
                p.EnableRaisingEvents = true;

                // Go for it.
                try
                {
                    p.Start();
                }
                catch
                {
                }
            }
            catch
            {
                return;
            }
        }
        public static string GetUserPath()
        {
            // Combines the Documents folder returned by Win32Helper with two fixed subfolder
            // names. Nothing here creates the directory.
            return Path.Combine( Win32Helper.GetMydocumentsFolder(), "Daldaza JSC", "VelviDor");
        }
        public static string GetLocalAppDataFolder()
        {
            return Path.GetFullPath(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData));
        }

        private static CultureInfo _cacheCulture;

        private static CultureInfo getVnCulture()
        {
            if (_cacheCulture == null)
            {
                _cacheCulture = new CultureInfo("vi-vn");
            }
            return _cacheCulture;
        }

        public static string NumberToDataString(float num)
        {
            return num.ToString(CultureInfo.InvariantCulture);
        }

        public static string NumberToDataString(double num)
        {
            return num.ToString(CultureInfo.InvariantCulture);
        }

        public static string NumberToDataString(int num)
        {
            return num.ToString(CultureInfo.InvariantCulture);
        }

        public static float ParseDataFloat(String val)
        {
            // For '1,5' the comma is at index 1, so the string is parsed with vi-vn as 1.5, while
            // '1.5' is parsed as invariant. A string that starts with a comma is not matched and
            // goes to the invariant parse.
            if (val.IndexOf(',') > 0)
            {
                return float.Parse(val, getVnCulture());
            }
            return float.Parse(val, CultureInfo.InvariantCulture);
        }

        public static double ParseDataDouble(String val)
        {
            if (val.IndexOf(',') > 0)
            {
                return double.Parse(val, getVnCulture());
            }
            return double.Parse(val, CultureInfo.InvariantCulture);
        }

        public static bool TryParseDataFloat(String val, out float value)
        {
            CultureInfo culture = (val.IndexOf(',') > 0) ? getVnCulture() : CultureInfo.InvariantCulture;
            // NumberStyles.Float allows a sign, a decimal point, an exponent and surrounding
            // whitespace, but not thousands separators. A failed parse returns false instead of
            // throwing.
            return float.TryParse(val, NumberStyles.Float, culture, out value);
        }

        public static bool TryParseDataDouble(String val, out double value)
        {
            CultureInfo culture = (val.IndexOf(',') > 0) ? getVnCulture() : CultureInfo.InvariantCulture;
            return double.TryParse(val, NumberStyles.Float, culture, out value);
        }
    }
}
