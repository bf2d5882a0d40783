/*
 * Holds the settings for one watched hand history folder, taken either from a folder the user
 * picks in a dialog or from values the caller gives.
 */
using System.IO;
using System.Windows.Forms;

namespace PokerShowdown_WPF
{
    /// <summary>
    /// Watch a folder for new Hand History files to process
    /// </summary>
    public class WatchFolder
    {
        public WatchFolder()
        {
            using (FolderBrowserDialog folderBrowserDlg = new FolderBrowserDialog())
            {
                // If the dialog is cancelled, Info is never assigned and stays null.
                if (folderBrowserDlg.ShowDialog() == DialogResult.OK)
                {
                    string dir = folderBrowserDlg.SelectedPath;

                    // A picked folder starts enabled and with rescan off.
                    this.Info = new WatchFolderInfo(dir, true, false);

                    // Makes sure a "processed" subfolder exists inside the chosen folder.
                    if (!Directory.Exists(dir + "\\processed"))
                        Directory.CreateDirectory(dir + "\\processed");
                }
            }
        }

        public WatchFolder(string path, bool enable, bool rescan)
        {
            this.Info = new WatchFolderInfo(path, enable, rescan);
        }

        public WatchFolderInfo Info { get; set; }
    }
}
