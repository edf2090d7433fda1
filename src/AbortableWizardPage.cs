using System.ComponentModel;
using System.IO;
using System.Windows.Forms;
using UpgradeWizard.Properties;

namespace UpgradeWizard
{
    /// <summary>
    /// A page of the upgrade itself: Cancel or Abort asks before it stops the upgrade and closes
    /// the wizard.
    /// </summary>
    public class AbortableWizardPage : BaseWizardPage
    {
        /// <summary>
        /// The firmware file the page uploads, while it is open.
        /// </summary>
        protected FileStream _firmwareFile;

        protected AbortableWizardPage()
        {
        }

        public AbortableWizardPage(UpgradeContext context)
            : base(context)
        {
        }

        protected override void OnQueryCancel(CancelEventArgs e)
        {
            if (MessageBox.Show(this, Resources.AbortUpgradeMessage, Resources.AbortUpgradeTitle,
                MessageBoxButtons.YesNo, MessageBoxIcon.Warning) != DialogResult.Yes)
            {
                e.Cancel = true;
                return;
            }
            _context.Cancelled = true;
            if (_worker != null)
            {
                _worker.CancelAsync();
            }
        }
    }
}
