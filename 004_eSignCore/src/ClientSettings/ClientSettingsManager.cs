/*
 * Reads and writes per-origin JSON files under a "clients" folder in the user data directory. Each
 * origin gets its own subdirectory, named from the origin with path-invalid characters replaced.
 * That subdirectory holds a schema file (conf-schema.json) and a settings file (conf.json). The
 * schema's Version decides whether ApplySchema overwrites the stored schema. Reads go through
 * GetJsonSettings, which builds the path and then calls GetJsonSettingsFromFile. Writes go through
 * SaveJsonSettings, which creates the directory when needed.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using Newtonsoft.Json;

namespace eSign.Core.ClientSettings
{
    public class ClientSettingsSchema
    {
        public string Origin { get; set; }

        public string Version { get; set; }

        [JsonProperty("namedSAs")]
        public Dictionary<string, NamedSignatureSchema> NamedSignatures { get; set; }
    }

    public class NamedSignatureSchema
    {
        public string Name { get; set; }

        [JsonProperty("desc")]
        public string Description { get; set; }
    }

    public class ClientSettingsManager
    {
        /// <summary>
        /// Created lazily by Default on first access and then reused.
        /// </summary>
        private static ClientSettingsManager s_default;
        private const string SCHEMA_FILE_NAME = "conf-schema.json";
        private const string SETTINGS_FILE_NAME = "conf.json";

        public static ClientSettingsManager Default {
            get
            {
                if (s_default == null)
                {
                    s_default = new ClientSettingsManager();
                }
                return s_default;
            }
        }

        /// <summary>
        /// Scans every origin subdirectory of the clients root. Subdirectories without a schema
        /// file are skipped, and a missing root gives an empty list. Unlike GetSchema, parse errors
        /// are not caught here.
        /// </summary>
        public List<ClientSettingsSchema> GetSchemas()
        {
            var clientsDir = GetClientSpecRoot();
            if (!Directory.Exists(clientsDir))
            {
                return new List<ClientSettingsSchema>();
            }

            var clientDirs = Directory.GetDirectories(clientsDir);
            var result = new List<ClientSettingsSchema>();
            foreach (var dir in clientDirs)
            {
                var schemaPath = Path.Combine(dir, SCHEMA_FILE_NAME);
                var schema = GetJsonSettingsFromFile<ClientSettingsSchema>(schemaPath);

                if (schema != null)
                {
                    result.Add(schema);
                }
            }
            return result;
        }

        /// <summary>
        /// Returns null both when the file or origin is missing and when reading fails; failures
        /// are logged.
        /// </summary>
        public ClientSettingsSchema GetSchema(string origin)
        {
            try
            {
                return GetJsonSettings<ClientSettingsSchema>(origin, SCHEMA_FILE_NAME);
            } 
            catch (Exception ex)
            {
                Log.Logger.Error(ex, $"Error getting setting schema for {origin}. {ex.Message}");
                return null;
            }
        }

        public ClientSettings GetSettings(string origin)
        {
            try
            {
                return GetJsonSettings<ClientSettings>(origin, SETTINGS_FILE_NAME);
            }
            catch (Exception ex)
            {
                Log.Logger.Error(ex, $"Error getting settings for {origin}. {ex.Message}");
                return null;
            }
        }

        public void SaveSettings(string origin, ClientSettings settings)
        {
            SaveJsonSettings(origin, settings, SETTINGS_FILE_NAME);
        }

        /// <summary>
        /// Returns true only when a schema is stored for the origin and the given version is not
        /// newer than it. Versions compare numerically by component: stored "1.2" with given "1.10"
        /// gives 1.10 &gt; 1.2, so the result is false.
        /// </summary>
        public bool IsApplied(string origin, string version)
        {
            if (string.IsNullOrWhiteSpace(origin) || string.IsNullOrWhiteSpace(version))
            {
                return false;
            }

            var schema = GetSchema(origin);
            if (schema == null)
            {
                return false;
            }

            var schemaVersion = new Version(schema.Version);
            var parsedVersion = new Version(version);
            if (parsedVersion > schemaVersion)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Writes only when no schema is stored yet or the incoming version is newer. Origin is
        /// stamped onto the schema before saving, so the file records which origin it belongs to.
        /// </summary>
        public void ApplySchema(string origin, ClientSettingsSchema schema)
        {
            if (IsApplied(origin, schema.Version))
            {
                return;
            }

            schema.Origin = origin;
            SaveJsonSettings(origin, schema, SCHEMA_FILE_NAME);
        }

        private T GetJsonSettings<T>(string origin, string fileName) where T: class
        {
            // For a class T, default(T) is null, so a blank origin behaves like a missing file.
            if (string.IsNullOrWhiteSpace(origin))
            {
                return default(T);
            }

            var filePath = Path.Combine(GetClientSpecDirectory(origin), fileName);
            return GetJsonSettingsFromFile<T>(filePath);
        }

        private T GetJsonSettingsFromFile<T>(string filePath) where T : class
        {
            if (!File.Exists(filePath))
            {
                return null;
            }

            T settings;
            using (var s = File.OpenText(filePath))
            {
                settings = JsonConvert.DeserializeObject<T>(s.ReadToEnd(), DataSerializer.GetSettings());
            }
            return settings;
        }

        private void SaveJsonSettings<T>(string origin, T settings, string fileName) where T: class
        {
            var dir = GetClientSpecDirectory(origin);
            var filePath = Path.Combine(dir, fileName);
            // The object is serialized before any directory or file is touched. The file is then
            // overwritten as a whole.
            var json = DataSerializer.Serialize(settings);

            if (!Directory.Exists(dir))
            {
                Directory.CreateDirectory(dir);
            }
            File.WriteAllText(filePath, json);
        }

        private string GetClientSpecDirectory(string origin)
        {
            var dir = OriginToFileName(origin);

            return Path.Combine(GetClientSpecRoot(), dir);
        }

        private string GetClientSpecRoot()
        {
            return Path.Combine(Helper.GetUserDataDir(), "clients");
        }
        
        private string OriginToFileName(string origin)
        {
            string invalidChars = new string(Path.GetInvalidFileNameChars())
                + new string(Path.GetInvalidPathChars());

            var r = new Regex(string.Format("[{0}]", Regex.Escape(invalidChars)));
            return r.Replace(origin, "_");
        }
    }
}
