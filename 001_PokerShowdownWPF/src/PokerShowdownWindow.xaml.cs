/*
 * Code-behind for the main window, which turns user actions into calls on the view model that the
 * XAML sets as DataContext. Changing a filter combo box runs the command stored in its Tag.
 * Clicking a row of the cumulative statistics grid loads that player's showdowns, and
 * double-clicking a showdown loads its hand history and then opens a separate window. Exceptions
 * from either grid handler are shown in a message box, so the window stays open.
 */
using PokerShowdown_BusinessLogic;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;

namespace PokerShowdown_WPF
{
    public partial class PokerShowdownWindow : Window
    {
        private ViewModel _vm;

        public PokerShowdownWindow()
        {
            InitializeComponent();

            // The XAML sets DataContext to the shared "vm" resource, so it is set only after
            // InitializeComponent.
            this._vm = this.DataContext as ViewModel;
        }

        /// <summary>
        /// A filter's selection is already bound to the view model; this runs the command that the
        /// combo box holds in its Tag, so the statistics follow the new selection.
        /// </summary>
        private void OnFilterSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ICommand command = ((ComboBox)sender).Tag as ICommand;
            if (command != null)
            {
                command.Execute(null);
            }
        }

        private void OnTextChanged(object sender, TextChangedEventArgs e)
        {
        }

        private void OnMouseUp(object sender, RoutedEventArgs e)
        {
            try
            {
                // Only the first selected cell is used to find the row's item, however many cells
                // are selected.
                if (cumulativeStatsDataGrid.SelectedCells.Count > 0)
                {
                    DataGridCellInfo dgCellInfo = cumulativeStatsDataGrid.SelectedCells[0];
                    CumulativeStats cs = dgCellInfo.Item as CumulativeStats;
                    // The totals row holds sums over all players rather than one player's name, so
                    // it has no showdowns to list; a null item (not a CumulativeStats) is skipped
                    // too.
                    if (cs != null && cs.PlayerName != "***TOTALS***")
                        this._vm.DisplayShowdowns(cs);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(String.Format("Exception: {0}\n", ex.Message));
            }
        }

        private void OnMouseDoubleClick(object sender, RoutedEventArgs e)
        {
            try
            {
                ViewModel vm = this.DataContext as ViewModel;

                if (showdownDataGrid.SelectedCells.Count > 0)
                {
                    DataGridCellInfo dgCellInfo = showdownDataGrid.SelectedCells[0];
                    Showdowns sd = dgCellInfo.Item as Showdowns;

                    // The hand history is loaded and the call finishes before the new window is
                    // created and shown.
                    vm.GetHandHistorySync(sd);
                    // Setting Owner makes the hand history window stay above this window and close
                    // along with it.
                    HandHistoryWindow handHistoryWindow = new HandHistoryWindow() { Owner = this };
                    handHistoryWindow.Show();
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(String.Format("Exception: {0}\n", ex.Message));
            }
        }
    }
}
