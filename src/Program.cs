/*
 * Runs the upgrade wizard as the application's main form, giving it a new UpgradeContext.
 */
using System;
using System.Windows.Forms;

namespace UpgradeWizard
{
    static class Program
    {
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.Run(new UpgradeWizard(new UpgradeContext()));
        }
    }
}
