/*
 * Offers only Finish or Retry, with a fixed message from the page resources. Retry returns to
 * Page5zUpgradeDSPBootloader.
 */
namespace UpgradeWizard;

using System.ComponentModel;
using System.Windows.Forms;
using Wizard.UI;

internal class Page5zbUpgradeDSPBootloader : AbortableWizardPage
{
    public Page5zbUpgradeDSPBootloader(UpgradeContext context)
        : base(context)
    {
        InitializeComponent();
    }

    private void Page5zbUpgradeDSPBootloader_SetActive(object sender, CancelEventArgs e)
    {
        // Nothing from the context is shown here, so the buttons are the page's only setup.
        SetWizardButtons(WizardButtons.Finish | WizardButtons.Retry);
    }

    private void Page5zbUpgradeDSPBootloader_WizardRetry(object sender, WizardPageEventArgs e)
    {
        e.NewPage = typeof(Page5zUpgradeDSPBootloader).Name;
    }

    protected override void Dispose(bool disposing)
    {
        if (disposing && components != null)
        {
            components.Dispose();
        }
        base.Dispose(disposing);
    }

    private void InitializeComponent()
    {
        ComponentResourceManager resources = new ComponentResourceManager(typeof(Page5zbUpgradeDSPBootloader));
        label1 = new Label();
        SuspendLayout();

        resources.ApplyResources(Banner, "Banner");
        //
        // label1
        //
        resources.ApplyResources(label1, "label1");
        label1.Name = "label1";
        //
        // Page5zbUpgradeDSPBootloader
        //
        Controls.Add(label1);
        Name = "Page5zbUpgradeDSPBootloader";
        resources.ApplyResources(this, "$this");
        SetActive += new CancelEventHandler(Page5zbUpgradeDSPBootloader_SetActive);
        WizardRetry += new WizardPageEventHandler(Page5zbUpgradeDSPBootloader_WizardRetry);
        Controls.SetChildIndex(label1, 0);
        Controls.SetChildIndex(Banner, 0);
        ResumeLayout(false);
    }

    private Page5zbUpgradeDSPBootloader()
    {
        InitializeComponent();
    }

    private Label label1;
    private IContainer components;
}
