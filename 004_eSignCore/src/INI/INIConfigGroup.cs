/*
 * Represents one [section] of an INIConfig and owns its list of entries in file order. Lookups
 * scan the list and take the first entry whose name matches case-sensitively. The indexer setter
 * and SetValue append a new entry when none matches. A null or empty Name marks the headerless
 * default group.
 */
using System.Collections.Generic;

namespace eSign.Core.INI
{
    public class INIConfigGroup : INILine, IConfigEntry
    {
        public INIConfigGroup() : this(null)
        {
        }

        public INIConfigGroup(string name)
        {
            Name = name;
            Values = new List<INIConfigValue>();
        }

        public string Name { get; set; }
        public List<INIConfigValue> Values { get; private set; }
        /// <summary>
        /// A linear scan with a culture-sensitive, case-sensitive comparison.
        /// </summary>
        public bool HasKey(string key)
        {
            foreach (INIConfigValue v in Values)
            {
                if (string.Compare(v.Name, key) == 0)
                {
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// When names are duplicated, the first matching entry in list order wins.
        /// </summary>
        public INIConfigValue GetValue(string name)
        {
            foreach (INIConfigValue v in Values)
            {
                if (string.Compare(v.Name, name) == 0)
                {
                    return v;
                }
            }
            return null;
        }
        /// <summary>
        /// A null comment leaves the existing comment unchanged, while an empty string clears it.
        /// </summary>
        public void SetValue(string valueName, string value, string comment)
        {
            INIConfigValue v = GetValue(valueName);
            if (v == null)
            {
                v = new INIConfigValue();
                v.Name = valueName;
                Values.Add(v);
            }
            v.Value = value;
            if (comment != null)
            {
                v.Comment = comment;
            }
        }
        /// <summary>
        /// The getter returns null for a missing name; the setter appends a new entry at the end
        /// instead of inserting.
        /// </summary>
        public string this[string name]
        {
            get
            {
                INIConfigValue v = GetValue(name);
                if (v != null)
                {
                    return v.Value;
                }
                return null;
            }
            set
            {
                INIConfigValue v = GetValue(name);
                if (v == null)
                {
                    v = new INIConfigValue();
                    v.Name = name;
                    Values.Add(v);
                }
                v.Value = value;
            }
        }
        /// <summary>
        /// The default group renders as an empty string, matching INIConfig.Save, which writes no
        /// header for it.
        /// </summary>
        public override string ToString()
        {
            if (!string.IsNullOrEmpty(Name))
            {
                return "[" + Name + "]";
            }
            return string.Empty;
        }
    }
}
