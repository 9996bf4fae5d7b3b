using System;
using System.Windows;
using System.Windows.Controls;
using Telerik.Windows.Controls;
using UpdaterLogic;
using UpdaterWpf;

namespace UpdaterExample
{
    public static class Program
    {
        /// <summary>
        /// WPF requires the UI thread to be a single-threaded apartment.
        /// </summary>
        [STAThread]
        public static void Main()
        {
            Application app = new Application();

            RadMenu menu = new RadMenu();
            DockPanel.SetDock(menu, Dock.Top);
            DockPanel panel = new DockPanel();
            panel.Children.Add(menu);

            Window window = new Window
            {
                Title = "Updater example",
                Width = 640,
                Height = 400,
                Content = panel
            };

            UpdaterData data = new UpdaterData
            {
                Version = new Version(2, 0, 0),
                UpdateURL = "http://127.0.0.1:8000/update.xml",
                AppTitle = "Updater example",
                UpdaterTitle = "Updater example - update",
                AutoUpdate = false,
                AutoClose = false,
                TerminateApplicationOnUpdate = true
            };
            // Waiting for Loaded means the menu is already shown inside the window when the check
            // runs.
            window.Loaded += (sender, args) => new UpdateChecker(data).Check(menu, true);

            app.Run(window);
        }
    }
}
