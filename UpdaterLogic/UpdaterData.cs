/*
 * Holds the installed application's updater settings: its version, where to fetch update data,
 * window titles and behaviour flags; GetVersionString expects Version to be set.
 */
using System;

namespace UpdaterLogic
{
    public class UpdaterData
    {
        public Version Version { get; set; }

        public string UpdateURL { get; set; } = "";

        public string AppTitle { get; set; } = "";

        public string UpdaterTitle { get; set; } = "";

        public bool AutoUpdate { get; set; }

        public bool AutoClose { get; set; }

        public bool TerminateApplicationOnUpdate { get; set; }

        public string GetVersionString()
        {
            return Version.ToString();
        }
    }
}
