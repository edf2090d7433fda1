namespace UpgradeWizard;

using System.ComponentModel;
using System.Windows.Forms;
using Wizard.UI;

/// <summary>
/// Error page for the CD step: the unit did not enter upgrade mode. It has a single message label
/// and offers Finish or Retry.
/// </summary>
internal class Page5ybUpgradeCD : AbortableWizardPage
{
    public Page5ybUpgradeCD(UpgradeContext context)
        : base(context)
    {
        InitializeComponent();
    }

    private void Page5ybUpgradeCD_SetActive(object sender, CancelEventArgs e)
    {
        SetWizardButtons(WizardButtons.Finish | WizardButtons.Retry);
    }

    private void Page5ybUpgradeCD_WizardRetry(object sender, WizardPageEventArgs e)
    {
        // Retry goes back to the CD upload page, which asks the unit for upgrade mode again.
        e.NewPage = typeof(Page5yUpgradeCD).Name;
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
        ComponentResourceManager resources = new ComponentResourceManager(typeof(Page5ybUpgradeCD));
        label1 = new Label();
        SuspendLayout();

        resources.ApplyResources(Banner, "Banner");
        //
        // label1
        //
        resources.ApplyResources(label1, "label1");
        label1.Name = "label1";
        //
        // Page5ybUpgradeCD
        //
        Controls.Add(label1);
        Name = "Page5ybUpgradeCD";
        resources.ApplyResources(this, "$this");
        SetActive += new CancelEventHandler(Page5ybUpgradeCD_SetActive);
        WizardRetry += new WizardPageEventHandler(Page5ybUpgradeCD_WizardRetry);
        Controls.SetChildIndex(label1, 0);
        Controls.SetChildIndex(Banner, 0);
        ResumeLayout(false);
    }

    private Page5ybUpgradeCD()
    {
        InitializeComponent();
    }

    private Label label1;
    private IContainer components;
}
