/*
 * Prepares the shared view model from application resources and then opens the main window.
 * Startup runs in a fixed order: it checks the license, loads the watch folders, sets the player
 * name and uses it as the filter, rebuilds the player list, and computes cumulative stats. Any
 * exception along the way is logged and shown in a message box.
 */
using System.Windows;

using PokerShowdown_BusinessLogic;

namespace PokerShowdown_WPF
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        private ViewModel _vm = null;

        /// <summary>
        /// WPF calls when the app starts up.
        /// </summary>
        /// <param name="sender">**NOT USED**</param>
        /// <param name="e">**NOT USED**</param>
        private void OnStartup(object sender, StartupEventArgs e)
        {
            try
            {
                // FindResource throws if the "vm" key is missing, while the cast yields null if
                // the resource is not a ViewModel.
                this._vm = this.FindResource("vm") as ViewModel;
                if (null == this._vm)
                {
                    throw new System.Exception("_vm is null");
                }

                this._vm.CheckLicense();
                this._vm.ReadWatchFolders();

                this._vm.MyPlayerName = this._vm.DetermineMyPlayerName();
                // The name must be set first, because the filter copies it before the list is
                // rebuilt.
                this._vm.PlayerNameFilter = this._vm.MyPlayerName;
                this._vm.UpdatePlayerList();
                this._vm.CalculateCumulativeStats();

                // An exception in any earlier step jumps to the catch, so no window is shown.
                PokerShowdownWindow window = new PokerShowdownWindow();
                window.Show();
            }
            catch (System.Exception ex)
            {
                string s = string.Format("Exception: {0}\n", ex.Message);
                Logger.getInstance().Log(s);
                MessageBox.Show(s);
            }

        }

        /// <summary>
        /// App destructor.
        /// </summary>
        ~App()
        {
            // The finalizer runs at garbage collection, so the logger is not closed at a fixed
            // moment.
            Logger.getInstance().Close();
        }
    }
}
