/*
 * Event data carrying the result of an update check: whether an update exists, the download and
 * changelog locations, both versions, and a parameter for the updater.
 */
using System;

namespace LibUpdate
{
    public class UpdateInfoEventArgs : EventArgs
    {
        public bool IsUpdateAvailable { get; set; }

        public String DownloadURL { get; set; }
        public String FileName { get; set; }

        public String ChangelogURL { get; set; }

        public Version CurrentVersion { get; set; }

        public Version InstalledVersion { get; set; }

        public string UpdaterParam { get; set; }

        public UpdateInfoEventArgs()
        {
        }
    }
}
