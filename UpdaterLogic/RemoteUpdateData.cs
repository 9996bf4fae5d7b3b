/*
 * Holds what an update file declares; it counts as valid only once a version was parsed, and
 * GetVersionString needs that version.
 */
using System;

namespace UpdaterLogic
{
    public class RemoteUpdateData
    {
        public Version Version { get; set; }

        public string DownloadURL { get; set; } = "";

        public string InformationURL { get; set; } = "";

        public bool IsValid => Version != null;

        public string GetVersionString()
        {
            return Version.ToString();
        }
    }
}
