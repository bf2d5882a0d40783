using System.Windows;
using System.Windows.Controls;

using PokerShowdown_BusinessLogic;

namespace PokerShowdown_WPF
{
    /// <summary>
    /// Interaction logic for HandHistoryWindow.xaml
    /// </summary>
    public partial class HandHistoryWindow : Window
    {
        /// <summary>
        /// HandHistoryWindow ctor.
        /// </summary>
        public HandHistoryWindow()
        {
            // Creates the read-only textBox1 declared in the XAML, which shows the shared view
            // model's HandHistory.
            InitializeComponent();
        }
    }
}
