/*
 * Checks for a newer version and, when one exists, can open the updater dialog at once and adds a
 * menu entry that opens it later. Check loads the remote data and returns early when no update is
 * needed. The menu item's click handler reuses the stored updater data. It opens its own dialog,
 * owned by the window that holds the menu.
 */
using System.Windows;
using Telerik.Windows;
using Telerik.Windows.Controls;
using UpdaterLogic;
using UpdaterWpf.Properties;

namespace UpdaterWpf
{
    public class UpdateChecker
    {
        private readonly UpdaterData _data;

        public UpdateChecker(UpdaterData data)
        {
            _data = data;
        }

        public void Check(RadMenu menu, bool autoRun)
        {
            try
            {
                UpdateLogic logic = new UpdateLogic();

                RemoteUpdateData remoteData = logic.LoadRemoteData(_data.UpdateURL);
                if (!logic.UpdateNeeded(_data, remoteData))
                    return;

                // ShowDialog is modal, so with autoRun the menu item is added only after that
                // dialog closes.
                if (autoRun)
                {
                    UpdaterDialog dlg = new UpdaterDialog(_data);
                    dlg.ShowDialog();
                }

                if (menu == null)
                    return;

                RadMenuItem item = new RadMenuItem
                {
                    Header = Resources.UpdateAvailableMenu
                };
                item.Click += Item_Click;

                menu.Items.Add(item);
            }
            catch { }
        }

        private void Item_Click(object sender, RadRoutedEventArgs e)
        {
            UpdaterDialog dlg = new UpdaterDialog(_data)
            {
                Owner = Window.GetWindow((RadMenuItem) sender)
            };
            dlg.ShowDialog();
        }
    }
}
