/*
 * Interfaces for objects exposing INI-style configuration, read by key and set with a comment.
 */
namespace LibINI
{
	public interface IConfigurable
	{
		IConfigEntry Configs { get; }
	}

	public interface IConfigEntry
	{
		string this[string index] { get; }

		INIConfigValue GetValue(string key);
		void SetValue(string key, string value, string comment);
	}
}
