/*
 * An in-memory INI-style configuration made of a list of groups, each holding name/value entries.
 * Index 0 is an unnamed default group created by the constructor. Loading reads a stream line by
 * line: each bracketed header starts a new group, and each entry, comment-only lines included,
 * goes into the most recently added group. Lookups either search all groups in order and take the
 * first match, or target one group by name, where a null or empty name means the default group.
 * Saving writes the groups back in list order.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace LibINI
{
    public class INIConfig : IConfigEntry
    {
        /// <summary>
        /// Never empty after construction. The code indexes [0] as the default group and [Count -
        /// 1] as the group the loader is currently filling.
        /// </summary>
        private List<INIConfigGroup> _groups;

        public INIConfig()
            : base()
        {
            _groups = new List<INIConfigGroup>();

            // The first group is the default group.
            _groups.Add(new INIConfigGroup());
        }

        /// <summary>
        /// Returns the live list itself, so caller changes such as removing index 0 alter which
        /// group the default-group lookups use.
        /// </summary>
        public List<INIConfigGroup> Groups
        {
            get { return _groups; }
        }

        /// <summary>
        /// Any exception during reading is swallowed, and the groups parsed so far stay in place.
        /// Disposing the reader also closes the caller's stream.
        /// </summary>
        private void loadSettings(Stream stream)
        {
            try
            {
                using (StreamReader sr = new StreamReader(stream))
                {
                    int lineNumber = 0;
                    string line;
                    do
                    {
                        line = sr.ReadLine();
                        // Counting starts at 1 and includes blank lines, so LineNumber matches the
                        // line's position in the source.
                        lineNumber++;
                        if (line == null) return;
                        line = line.Trim();
                        if (line != String.Empty)
                        {
                            if (line[0] == '[')
                            {
                                // All leading '[' and trailing ']' characters are stripped, so
                                // '[[Main]]' names the group 'Main' and '[A] x' keeps the name 'A]
                                // x'. Repeated headers create separate groups that share the same
                                // name.
                                string s = line.TrimStart(new char[] { '[' });
                                INIConfigGroup group = new INIConfigGroup(s.TrimEnd(new char[] { ']' }));
                                group.LineNumber = lineNumber;
                                _groups.Add(group);
                            }
                            else
                            {
                                INIConfigValue entry = new INIConfigValue();
                                entry.LineNumber = lineNumber;

                                // Find comment
                                int i = line.IndexOf('#');
                                if (i == 0)
                                {
                                    entry.Comment = line.Substring(1);
                                }
                                else
                                {
                                    if (i > 0)
                                    {
                                        entry.Comment = line.Substring(i + 1);
                                        line = line.Substring(0, i);
                                    }

                                    line = line.Trim();
                                    if (line != String.Empty)
                                    {
                                        i = line.IndexOf(':');
                                        // A line with no ':', or one that starts with ':', jumps
                                        // to the loop condition. Because the line is non-null
                                        // there, reading continues. Any comment taken from that
                                        // line is dropped along with it.
                                        if (i <= 0) continue;
                                        entry.Name = line.Substring(0, i).Trim();
                                        entry.Value = line.Substring(i + 1).Trim();
                                    }
                                }
                                // An entry is kept if it has a name, a value or a comment. A bare
                                // '#' line yields an empty but non-null comment, so it is kept.
                                if (!String.IsNullOrEmpty(entry.Name) || !String.IsNullOrEmpty(entry.Value) || entry.Comment != null)
                                {
                                    _groups[_groups.Count - 1].Values.Add(entry);
                                }
                            }
                        }
                    } while (line != null);
                    sr.Close();
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Searches groups in list order, default first. A name present in several groups resolves
        /// to the earliest one, and null means not found.
        /// </summary>
        public string this[string valueName]
        {
            get
            {
                foreach (INIConfigGroup group in _groups)
                {
                    var v = group.GetValue(valueName);
                    if (v != null)
                    {
                        return v.Value;
                    }
                }
                return null;
            }
            // Updates the first existing match in any group. A new entry goes into the default
            // group only when no group has the name.
            set
            {
                INIConfigValue val = null;
                foreach (INIConfigGroup group in _groups)
                {
                    val = group.GetValue(valueName);
                    if (val != null)
                    {
                        val.Value = value;
                        return;
                    }
                }
                val = new INIConfigValue();
                val.Name = valueName;
                val.Value = value;
                _groups[0].Values.Add(val);
            }
        }

        /// <summary>
        /// The getter returns null for an unknown group. The setter appends a missing group to the
        /// end of the list and then adds the entry to it.
        /// </summary>
        public string this[string valueName, string groupName]
        {
            get
            {
                INIConfigGroup group = null;
                if (String.IsNullOrEmpty(groupName))
                {
                    group = _groups[0];
                }
                else
                {
                    foreach (INIConfigGroup g in _groups)
                    {
                        if (g.Name == groupName)
                        {
                            group = g;
                            break;
                        }
                    }
                }
                if (group == null)
                {
                    return null;
                }
                var v = group.GetValue(valueName);
                if (v != null)
                {
                    return v.Value;
                }
                return null;
            }
            set
            {
                INIConfigGroup group = null;
                if (String.IsNullOrEmpty(groupName))
                {
                    group = _groups[0];
                }
                else
                {
                    foreach (INIConfigGroup g in _groups)
                    {
                        if (g.Name == groupName)
                        {
                            group = g;
                            break;
                        }
                    }
                }
                if (group == null)
                {
                    group = new INIConfigGroup(groupName);
                    _groups.Add(group);
                }

                var v = group.GetValue(valueName);
                if (v == null)
                {
                    v = new INIConfigValue();
                    v.Name = valueName;
                    group.Values.Add(v);
                }
                v.Value = value;
            }
        }

        /// <summary>
        /// Uses the same first-match search as the single-name indexer but returns the entry
        /// itself, so callers can also read or change its Comment.
        /// </summary>
        public INIConfigValue GetValue(string valueName)
        {
            foreach (INIConfigGroup group in _groups)
            {
                var v = group.GetValue(valueName);
                if (v != null)
                {
                    return v;
                }
            }
            return null;
        }

        public INIConfigValue GetValue(string valueName, string groupName)
        {
            INIConfigGroup group = null;
            if (String.IsNullOrEmpty(groupName))
            {
                group = _groups[0];
            }
            else
            {
                foreach (INIConfigGroup g in _groups)
                {
                    if (g.Name == groupName)
                    {
                        group = g;
                        break;
                    }
                }
            }
            if (group == null)
            {
                return null;
            }
            var v = group.GetValue(valueName);
            if (v != null)
            {
                return v;
            }
            return null;
        }

        /// <summary>
        /// Set value with comment in default group.
        /// </summary>
        public void SetValue(string valueName, string value, string comment)
        {
            // A null group name limits the search to the default group, unlike the single-name
            // indexer setter, which updates a match in any group.
            INIConfigValue val = GetValue(valueName, null);
            if (val == null)
            {
                val = new INIConfigValue();
                val.Name = valueName;
                _groups[0].Values.Add(val);
            }
            val.Value = value;
            // A null comment leaves any existing comment in place instead of clearing it.
            if (comment != null)
            {
                val.Comment = comment;
            }
        }

        /// <summary>
        /// Groups with no values are skipped entirely. A group with a null or empty name gets no
        /// header line. Disposing the writer also closes the caller's stream, and write errors are
        /// passed on to the caller.
        /// </summary>
        public void Save(Stream stream)
        {
            try
            {
                using (StreamWriter sw = new StreamWriter(stream))
                {
                    foreach (INIConfigGroup group in _groups)
                    {
                        if (group.Values.Count > 0)
                        {
                            if (!String.IsNullOrEmpty(group.Name))
                            {
                                sw.WriteLine("[" + group.Name + "]");
                            }
                            foreach (INIConfigValue val in group.Values)
                            {
                                sw.WriteLine(val.ToString());
                            }
                        }
                    }
                    sw.Close();
                }
            }
            catch
            {
                throw;
            }
        }

        public void Save(string fileName)
        {
            // For a bare file name, GetDirectoryName returns an empty string and CreateDirectory
            // throws. The empty catch then lets the file open relative to the current directory.
            var dir = Path.GetDirectoryName(fileName);
            try
            {
                if (!Directory.Exists(dir))
                {
                    Directory.CreateDirectory(dir);
                }
            }
            catch { }
            using (Stream s = File.Open(fileName, FileMode.Create, FileAccess.Write, FileShare.None))
            {
                this.Save(s);
            }
        }

        public INIConfigGroup GetGroup(string groupName)
        {
            if (String.IsNullOrEmpty(groupName))
            {
                return _groups[0];
            }
            foreach (INIConfigGroup g in _groups)
            {
                // String.Compare here is culture-sensitive, whereas the indexers match group names
                // with ordinal ==.
                if (String.Compare(g.Name, groupName) == 0)
                {
                    return g;
                }
            }
            return null;
        }

        /// <summary>
        /// Read errors never escape, because loadSettings swallows them. A stream that fails
        /// partway yields the groups read up to that point.
        /// </summary>
        public static INIConfig Load(Stream stream)
        {
            INIConfig settings = new INIConfig();
            settings.loadSettings(stream);
            return settings;
        }

        public static INIConfig Load(string fileName)
        {
            // A missing or locked file throws from File.Open, and that exception is not caught
            // here.
            using (Stream stream = System.IO.File.Open(fileName, System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.Read))
            {
                return Load(stream);
            }
        }

    }

}
