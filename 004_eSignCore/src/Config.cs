using Serilog;

namespace eSign.Core
{
    /// <summary>
    /// Provides application configuration settings and constants, including CLI verbs and arguments.
    /// </summary>
    public static class Config
    {
        /// <summary>
        /// Application identifier.
        /// </summary>
        public const string APP_ID = "AlraLia";
        /// <summary>
        /// Fully qualified application name.
        /// </summary>
        public const string AppName = "Daldaza eSign";
        /// <summary>
        /// Application edition or SKU.
        /// </summary>
        public const string AppEdition = "Standard";
        /// <summary>
        /// Major version of the application.
        /// </summary>
        public const string MajorVersion = "2";
        /// <summary>
        /// UI CLI verb to launch the user interface.
        /// </summary>
        public const string VERB_UI = "ui";
        /// <summary>
        /// Updater CLI verb to check for and apply updates.
        /// </summary>
        public const string VERB_UPDATER = "update";
        /// <summary>
        /// WebSocket CLI verb to start WebSocket server.
        /// </summary>
        public const string VERB_WS_SERVER = "ws";
        /// <summary>
        /// CLI verb to start in stdio mode.
        /// </summary>
        public const string VERB_STDIO = "stdio";
        /// <summary>
        /// WebSocket CLI argument to disable alert messages.
        /// </summary>
        public const string ARG_WS_NO_ALERT = "--no-alert";
        /// <summary>
        /// Updater CLI argument to disable delay.
        /// </summary>
        public const string ARG_UPDATER_NO_DELAY = "--no-delay";
        /// <summary>
        /// Updater module name.
        /// </summary>
        public const string MN_UPDATER = "updater";
        /// <summary>
        /// WebSocket server module name.
        /// </summary>
        public const string MN_WS_SERVER = "ws";
        /// <summary>
        /// User data directory name.
        /// </summary>
        public const string UserDataDir = "DaldaZa\\eSign\\v2\\";
        /// <summary>
        /// Settings file name.
        /// </summary>
        public const string SettingsFileName = "settings.ini";
        /// <summary>
        /// Signature directory name.
        /// </summary>
        public const string SignatureDir = "sgns\\";
        /// <summary>
        /// Tools directory name.
        /// </summary>
        public const string ToolsDir = "tools";
        /// <summary>
        /// Conversion timeout in milliseconds.
        /// </summary>
        public const int CONV_TIMEOUT = 180000;
    }
}
