using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Controls;

using PokerShowdown_BusinessLogic;

namespace PokerShowdown_WPF
{
    /// <summary>
    /// Gets one element from watch_folders.
    /// </summary>
    public class WatchFolderInfo
    {
        /// <summary>
        /// Default ctor for WatchFolderInfo.
        /// </summary>
        /// <param name="path">Path to use as a Watch Folder.</param>
        /// <param name="enable">Enabled or disabled.</param>
        /// <param name="rescan">Rescan subdirectories or not.</param>
        public WatchFolderInfo(string path, bool enable, bool rescan)
        {
            // Values are stored as given; whether the path exists is not checked until GetFiles
            // enumerates it.
            this.Path = path;
            this.Enable = enable;
            this.Rescan = rescan;
        }

        /// <summary>
        /// Getter for The enable flag.
        /// </summary>
        public bool Enable { get; set; }

        /// <summary>
        /// Getter for the rescan flag.
        /// </summary>
        public bool Rescan { get; set; }

        /// <summary>
        /// Getter for Path.
        /// </summary>
        public string Path { get; set; }

        /// <summary>
        /// Getter for the directory.
        /// </summary>
        /// <returns>The directory if enabled and rescan otherwise an empty string.</returns>
        public string GetDirectory()
        {
            string s = string.Empty;
            // A path comes back only for an enabled folder that includes subfolders; a disabled or
            // top-level-only folder gives an empty string.
            if (this.Enable && this.Rescan)
            {
               s = this.Path;
            }
            return s;
        }

        /// <summary>
        /// Getter for a list of files.
        /// </summary>
        /// <returns>A list of files if enabled otherwise an empty list.</returns>
        public List<string> GetFiles()
        {
            List<string> fileList;
            // A disabled folder never touches the disk, so its path may be missing or empty
            // without error.
            if (this.Enable)
            {
                // Wrapping in a List runs the whole enumeration now, so a missing or unreadable
                // directory throws here rather than later.
                if (this.Rescan)
                {
                    // Include subdirectories
                    fileList = new List<string>(Directory.EnumerateFiles(this.Path, "*.txt", SearchOption.AllDirectories));
                }
                else
                {
                    // Don't include subdirectories
                    fileList = new List<string>(Directory.EnumerateFiles(this.Path, "*.txt", SearchOption.TopDirectoryOnly));
                }
            }
            else
            {
                fileList = new List<string>();
            }
            return fileList;
        }
    }

    /// <summary>
    /// Interaction logic for WatchFolders.xaml
    /// </summary>
    public partial class WatchFolders : Window
    {
        /// <summary>
        /// A pointer of my ViewModel.
        /// </summary>
        private ViewModel vm;

        /// <summary>
        /// WatchFolders ctor.
        /// </summary>
        public WatchFolders()
        {
            InitializeComponent();

            // The XAML sets DataContext to the shared "vm" resource during InitializeComponent, so
            // this must come after it; vm is null if that resource is not a ViewModel.
            this.vm = this.DataContext as ViewModel;
        }

        /// <summary>
        /// WPF calls when Cancel is clicked
        /// </summary>
        /// <param name="sender">**NOT USED**</param>
        /// <param name="e">**NOT USED**</param>
        private void OnCancelClick(object sender, RoutedEventArgs e)
        {
            //when dialog is cancelled
            this.DialogResult = false;
        }

        /// <summary>
        /// WPF calls when Okay is clicked.
        /// </summary>
        /// <param name="sender">**NOT USED**</param>
        /// <param name="e">**NOT USED**</param>
        private void OnOKClick(object sender, RoutedEventArgs e) 
        {
            //When dialog is okayed
            this.DialogResult = true;
        }

        /// <summary>
        /// WPF calls when a mouse is double left clicked.
        /// </summary>
        /// <param name="sender">**NOT USED.</param>
        /// <param name="e">**NOT USED**</param>
        private void OnMouseDoubleClick(object sender, RoutedEventArgs e)
        {
            try
            {
                // With no cell selected this index throws, and the catch below reports it.
                DataGridCellInfo dataGridCell = watchFolderDataGrid.SelectedCells[0];
                // Any row whose item is not a WatchFolder, such as a blank new-item row, asks for a
                // folder to add instead of offering deletion; a cancelled dialog adds nothing.
                WatchFolder item = dataGridCell.Item as WatchFolder;
                if (null == item)
                {
                    WatchFolder folder = new WatchFolder();
                    if (folder.Info != null)
                        this.vm.WatchFolders.Add(folder);
                }
                else if (MessageBox.Show("Delete this path?", "Question", MessageBoxButton.YesNo, MessageBoxImage.Exclamation)
                    == MessageBoxResult.Yes)
                {
                    this.vm.WatchFolders.Remove(item);
                }
            }
            catch (System.Exception ex)
            {
                string s = string.Format("Exception: {0}\n", ex.Message);
                Logger.getInstance().Log(s);
                MessageBox.Show(s);
            }
        }
    }
}
