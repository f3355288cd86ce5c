/*
 * Reads and writes keyed string values of one configuration section; SetValue stores each value
 * with a comment.
 */
namespace eSign.Core.INI
{
    public interface IConfigEntry
    {
        string this[string index] { get; }

        bool HasKey(string key);

        INIConfigValue GetValue(string key);

        void SetValue(string key, string value, string comment);
    }
}
