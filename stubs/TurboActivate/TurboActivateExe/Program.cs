// Stand-in for the licensing vendor's activation program (TurboActivate.exe), which ViewModel.Activate starts from
// the program's folder. This build has no activation server, so it takes no key and activates nothing: it says so
// in a message box and exits. The library stand-in beside it keeps answering "not activated".
using System;
using System.Windows.Forms;

namespace TurboActivateStandIn
{
    static class Program
    {
        [STAThread]
        static void Main()
        {
            MessageBox.Show("This build has no activation server and cannot be activated.",
                "TurboActivate", MessageBoxButtons.OK, MessageBoxIcon.Information);
        }
    }
}
