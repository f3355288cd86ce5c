// Stand-in for Squirrel.Windows (ReleaseEntry, UpdateInfo): a small working replacement of only the members eSign uses; not the library's code.
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace Squirrel
{
    /// <summary>
    /// One line of a RELEASES file: "SHA1 name-version-full.nupkg size".
    /// </summary>
    public class ReleaseEntry
    {
        private static readonly Regex s_nameRegex = new Regex(@"^(.+?)-(\d+(\.\d+){1,3})(-(full|delta))?\.nupkg$", RegexOptions.IgnoreCase);

        public Version Version { get; private set; }

        internal string SHA1 { get; private set; }
        internal string Filename { get; private set; }
        internal long Filesize { get; private set; }
        internal bool IsDelta { get; private set; }

        /// <summary>
        /// Returns null for blank or comment lines and for names without a numeric version.
        /// </summary>
        internal static ReleaseEntry Parse(string line)
        {
            line = line.Trim();
            if (line.Length == 0 || line.StartsWith("#")) return null;

            var parts = line.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length != 3) return null;

            var m = s_nameRegex.Match(parts[1]);
            if (!m.Success) return null;

            return new ReleaseEntry
            {
                SHA1 = parts[0],
                Filename = parts[1],
                Filesize = long.Parse(parts[2]),
                Version = new Version(m.Groups[2].Value),
                IsDelta = string.Equals(m.Groups[5].Value, "delta", StringComparison.OrdinalIgnoreCase),
            };
        }
    }

    public class UpdateInfo
    {
        public List<ReleaseEntry> ReleasesToApply { get; } = new List<ReleaseEntry>();
    }
}
