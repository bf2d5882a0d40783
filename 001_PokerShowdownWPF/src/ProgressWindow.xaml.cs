using System.Windows;
using System.Windows.Controls;

using PokerShowdown_BusinessLogic;

namespace PokerShowdown_WPF
{
    /// <summary>
    /// Interaction logic for ProgressWindow.xaml
    /// </summary>
    public partial class ProgressWindow : Window
    {
        /// <summary>
        /// ProgressWindow ctor.
        /// </summary>
        public ProgressWindow()
        {
            // Builds the controls declared in the XAML and wires TextChanged to OnTextChanged, so
            // that handler must stay even while empty.
            InitializeComponent();
        }

        /// <summary>
        /// WPF calls when the text has been updated.
        /// </summary>
        /// <param name="sender">**NOT USED**</param>
        /// <param name="e">**NOT USED**</param>
        private void OnTextChanged(object sender, TextChangedEventArgs e)
        {
        }
    }
}
