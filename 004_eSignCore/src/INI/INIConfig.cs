/*
 * Holds a simple INI-style configuration in memory as a list of groups, each holding name:value
 * entries with optional # comments. Index 0 is always an unnamed default group. It collects
 * entries that come before the first [section], as well as new entries added without a group. Load
 * parses a stream or file line by line into groups and values; the indexers and GetValue/SetValue
 * look up or add entries; Save writes them back in the same order. Lookups without a group name
 * search every group in list order and take the first match.
 */
using System;
using System.IO;
using System.Collections.Generic;

namespace eSign.Core.INI
{
    public class INIConfig : IConfigEntry
    {
        /// <summary>
        /// Never empty: the constructor adds the default group, and other code indexes _groups[0]
        /// and the last group without checking.
        /// </summary>
        private readonly List<INIConfigGroup> _groups;

        public INIConfig()
        {
            _groups = new List<INIConfigGroup>();
            _groups.Add(new INIConfigGroup());
        }

        public List<INIConfigGroup> Groups => _groups;

        /// <summary>
        /// Lines are trimmed, numbered from 1, and blank lines are dropped. A line starting with [
        /// opens a new group that receives all later values. Errors while reading are swallowed,
        /// keeping whatever was parsed so far.
        /// </summary>
        private void LoadSettings(Stream stream)
        {
            try
            {
                using StreamReader r = new StreamReader(stream);
                string line;
                int ln = 0;
                do
                {
                    line = r.ReadLine();
                    ln++;
                    if (line == null)
                    {
                        break;
                    }
                    line = line.Trim();
                    if (line == string.Empty)
                    {
                        continue;
                    }
                    if (line[0] == '[')
                    {
                        // Brackets are trimmed from both ends only, so "[a b]" names the group "a
                        // b". A repeated header adds a second group with the same name.
                        INIConfigGroup g = new INIConfigGroup(line.TrimStart('[').TrimEnd(']'));
                        g.LineNumber = ln;
                        _groups.Add(g);
                        continue;
                    }

                    INIConfigValue cv = new INIConfigValue();
                    cv.LineNumber = ln;
                    // The first # splits value from comment, so a value cannot contain #. The
                    // comment keeps its leading space: "timeout: 30 # secs" gives the value "30"
                    // and the comment " secs".
                    int n = line.IndexOf('#');
                    if (n == 0)
                    {
                        // toàn dòng là comment
                        cv.Comment = line.Substring(1);
                    }
                    else
                    {
                        if (n > 0)
                        {
                            cv.Comment = line.Substring(n + 1);
                            line = line.Substring(0, n);
                        }
                        line = line.Trim();
                        if (line != string.Empty)
                        {
                            // Only the first colon splits, so "a:b:c" gives the name a and the
                            // value "b:c". A line with no colon, or one starting with a colon, is
                            // dropped together with any comment on it.
                            n = line.IndexOf(':');
                            if (n <= 0)
                            {
                                continue;
                            }
                            cv.Name = line.Substring(0, n).Trim();
                            cv.Value = line.Substring(n + 1).Trim();
                        }
                    }
                    // A whole-line comment is kept because its Comment is non-null, even when it
                    // is empty.
                    if (!string.IsNullOrEmpty(cv.Name) || !string.IsNullOrEmpty(cv.Value) || cv.Comment != null)
                    {
                        _groups[_groups.Count - 1].Values.Add(cv);
                    }
                } while (line != null);

                r.Close();
            }
            catch
            {
            }
        }

        /// <summary>
        /// The getter returns the first match across all groups, or null. The setter updates that
        /// first match or, if there is none, appends a new entry to the default group.
        /// </summary>
        public string this[string valueName]
        {
            get
            {
                foreach (INIConfigGroup g in _groups)
                {
                    INIConfigValue v = g.GetValue(valueName);
                    if (v != null)
                    {
                        return v.Value;
                    }
                }
                return null;
            }
            set
            {
                INIConfigValue v;
                foreach (INIConfigGroup g in _groups)
                {
                    v = g.GetValue(valueName);
                    if (v != null)
                    {
                        v.Value = value;
                        return;
                    }
                }
                v = new INIConfigValue();
                v.Name = valueName;
                v.Value = value;
                _groups[0].Values.Add(v);
            }
        }
        /// <summary>
        /// A null or empty group name means the default group; other names are matched with
        /// ordinal, case-sensitive ==. The getter returns null for an unknown group, while the
        /// setter creates that group at the end of the list.
        /// </summary>
        public string this[string valueName, string groupName]
        {
            get
            {
                INIConfigGroup g = null;
                if (string.IsNullOrEmpty(groupName))
                {
                    g = _groups[0];
                }
                else
                {
                    foreach (INIConfigGroup ig in _groups)
                    {
                        if (ig.Name == groupName)
                        {
                            g = ig;
                            break;
                        }
                    }
                }
                if (g == null)
                {
                    return null;
                }
                INIConfigValue v = g.GetValue(valueName);
                if (v != null)
                {
                    return v.Value;
                }
                return null;
            }
            set
            {
                INIConfigGroup g = null;
                if (string.IsNullOrEmpty(groupName))
                {
                    g = _groups[0];
                }
                else
                {
                    foreach (INIConfigGroup ig in _groups)
                    {
                        if (ig.Name == groupName)
                        {
                            g = ig;
                            break;
                        }
                    }
                }
                if (g == null)
                {
                    g = new INIConfigGroup(groupName);
                    _groups.Add(g);
                }
                INIConfigValue v = g.GetValue(valueName);
                if (v == null)
                {
                    v = new INIConfigValue();
                    v.Name = valueName;
                    g.Values.Add(v);
                }
                v.Value = value;
            }
        }
        /// <summary>
        /// Returns the entry object itself, so changes to it are seen by Save.
        /// </summary>
        public INIConfigValue GetValue(string valueName)
        {
            foreach (INIConfigGroup g in _groups)
            {
                INIConfigValue v = g.GetValue(valueName);
                if (v != null)
                {
                    return v;
                }
            }
            return null;
        }
        /// <summary>
        /// True if any group has an entry with this name.
        /// </summary>
        public bool HasKey(string key)
        {
            foreach (INIConfigGroup g in _groups)
            {
                if (g.HasKey(key))
                {
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// Same group rule as the two-argument indexer, but returns the entry or null instead of
        /// its text.
        /// </summary>
        public INIConfigValue GetValue(string valueName, string groupName)
        {
            INIConfigGroup g = null;
            if (string.IsNullOrEmpty(groupName))
            {
                g = _groups[0];
            }
            else
            {
                foreach (INIConfigGroup ig in _groups)
                {
                    if (ig.Name == groupName)
                    {
                        g = ig;
                        break;
                    }
                }
            }
            if (g == null)
            {
                return null;
            }
            INIConfigValue v = g.GetValue(valueName);
            if (v != null)
            {
                return v;
            }

            return null;
        }
        public void SetValue(string valueName, string value) => SetValue(valueName, value, null);
        /// <summary>
        /// Looks only in the default group. An entry with the same name in a named group is left as
        /// is, and a new entry is added to the default group. A null comment keeps any existing
        /// comment.
        /// </summary>
        public void SetValue(string valueName, string value, string comment)
        {
            INIConfigValue v = GetValue(valueName, null);
            if(v == null)
            {
                v = new INIConfigValue();
                v.Name = valueName;
                _groups[0].Values.Add(v);
            }
            v.Value = value;
            if(comment != null)
            {
                v.Comment = comment;
            }
        }
        /// <summary>
        /// Groups with no values are skipped, and the default group is written without a header.
        /// Disposing the writer closes the stream that was passed in. Write errors are swallowed.
        /// </summary>
        public void Save(Stream stream)
        {
            try
            {
                using (StreamWriter w = new StreamWriter(stream))
                {
                    foreach (INIConfigGroup g in _groups)
                    {
                        if (g.Values.Count == 0)
                        {
                            continue;
                        }
                        if (!string.IsNullOrEmpty(g.Name))
                        {
                            w.WriteLine("[" + g.Name + "]");
                        }
                        foreach (INIConfigValue v in g.Values)
                        {
                            w.WriteLine(v.ToString());
                        }
                    }
                    w.Close();
                }
            }
            catch
            {
            }
        }
        /// <summary>
        /// Folder creation errors are ignored, but opening the file can still throw.
        /// FileMode.Create truncates an existing file.
        /// </summary>
        public void Save(string fileName)
        {
            string dir = Path.GetDirectoryName(fileName);
            try
            {
                if (!Directory.Exists(dir))
                {
                    Directory.CreateDirectory(dir);
                }
            }
            catch
            {
            }
            using Stream s = File.Open(fileName, FileMode.Create, FileAccess.Write, FileShare.None);
            Save(s);
        }
        /// <summary>
        /// The comparison here is culture-sensitive and case-sensitive, unlike the ordinal == used
        /// by the two-argument indexer.
        /// </summary>
        public INIConfigGroup GetGroup(string groupName)
        {
            if (string.IsNullOrEmpty(groupName))
            {
                return _groups[0];
            }
            foreach (INIConfigGroup g in _groups)
            {
                if (string.Compare(g.Name, groupName) == 0)
                {
                    return g;
                }
            }
            return null;
        }
        /// <summary>
        /// Starts from a fresh instance, so parsed entries before any header land in the default
        /// group.
        /// </summary>
        public static INIConfig Load(Stream stream)
        {
            INIConfig c = new INIConfig();
            c.LoadSettings(stream);
            return c;
        }
        /// <summary>
        /// A failure to open the file throws, while parse failures inside LoadSettings are
        /// swallowed.
        /// </summary>
        public static INIConfig Load(string fileName)
        {
            using Stream s = File.Open(fileName, FileMode.Open, FileAccess.Read, FileShare.Read);
            return Load(s);
        }
    }
}
