/*
 * Shows the path of the DSP bootloader file and offers Finish or Retry, where Retry returns to
 * Page5zUpgradeDSPBootloader.
 */
namespace UpgradeWizard;

using System.ComponentModel;
using System.Windows.Forms;
using Wizard.UI;

internal class Page5zaUpgradeDSPBootloader : AbortableWizardPage
{
    public Page5zaUpgradeDSPBootloader(UpgradeContext context)
        : base(context)
    {
        InitializeComponent();
    }

    private void Page5zaUpgradeDSPBootloader_SetActive(object sender, CancelEventArgs e)
    {
        // The null-conditional operator leaves the label empty when no bootloader file is set,
        // instead of throwing.
        _firmwareFileLabel.Text = _context.FirmwareFileDSPBootloader?.FullName;
        SetWizardButtons(WizardButtons.Finish | WizardButtons.Retry);
    }

    private void Page5zaUpgradeDSPBootloader_WizardRetry(object sender, WizardPageEventArgs e)
    {
        // Retry names the bootloader upload page, so the wizard runs that step again.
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
        ComponentResourceManager resources = new ComponentResourceManager(typeof(Page5zaUpgradeDSPBootloader));
        label1 = new Label();
        label2 = new Label();
        _firmwareFileLabel = new Label();
        SuspendLayout();

        resources.ApplyResources(Banner, "Banner");
        //
        // label1
        //
        resources.ApplyResources(label1, "label1");
        label1.Name = "label1";
        //
        // label2
        //
        resources.ApplyResources(label2, "label2");
        label2.Name = "label2";
        //
        // _firmwareFileLabel
        //
        resources.ApplyResources(_firmwareFileLabel, "_firmwareFileLabel");
        _firmwareFileLabel.Name = "_firmwareFileLabel";
        //
        // Page5zaUpgradeDSPBootloader
        //
        Controls.Add(_firmwareFileLabel);
        Controls.Add(label2);
        Controls.Add(label1);
        Name = "Page5zaUpgradeDSPBootloader";
        resources.ApplyResources(this, "$this");
        SetActive += new CancelEventHandler(Page5zaUpgradeDSPBootloader_SetActive);
        WizardRetry += new WizardPageEventHandler(Page5zaUpgradeDSPBootloader_WizardRetry);
        Controls.SetChildIndex(label1, 0);
        Controls.SetChildIndex(Banner, 0);
        Controls.SetChildIndex(label2, 0);
        Controls.SetChildIndex(_firmwareFileLabel, 0);
        ResumeLayout(false);
    }

    private Page5zaUpgradeDSPBootloader()
    {
        InitializeComponent();
    }

    private Label label1;
    private Label label2;
    private Label _firmwareFileLabel;
    private IContainer components;
}
