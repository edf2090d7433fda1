/*
 * Each time it is shown, SetActive copies the ARM firmware file's full path from the shared
 * context into a label and asks for Finish and Retry. Retry names the ARM upload page by its type
 * name so the wizard returns there.
 */
namespace UpgradeWizard;

using System.ComponentModel;
using System.Windows.Forms;
using Wizard.UI;

/// <summary>
/// Error page for the ARM step: the ARM firmware file could not be opened. It shows the file and
/// offers only Finish or Retry.
/// </summary>
internal class Page5aUpgradeARM : AbortableWizardPage
{
    public Page5aUpgradeARM(UpgradeContext context)
        : base(context)
    {
        InitializeComponent();
    }

    private void Page5aUpgradeARM_SetActive(object sender, CancelEventArgs e)
    {
        // With no ARM file set, the null-conditional gives null and the label shows no text
        // instead of throwing.
        _firmwareFileLabel.Text = _context.FirmwareFileARM?.FullName;

        SetWizardButtons(WizardButtons.Finish | WizardButtons.Retry);
    }

    private void Page5aUpgradeARM_WizardRetry(object sender, WizardPageEventArgs e)
    {
        // Retry goes back to the ARM upload page, which tries to open the file again.
        e.NewPage = typeof(Page5UpgradeARM).Name;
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
        ComponentResourceManager resources = new ComponentResourceManager(typeof(Page5aUpgradeARM));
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
        // Page5aUpgradeARM
        //
        Controls.Add(_firmwareFileLabel);
        Controls.Add(label2);
        Controls.Add(label1);
        Name = "Page5aUpgradeARM";
        resources.ApplyResources(this, "$this");
        SetActive += new CancelEventHandler(Page5aUpgradeARM_SetActive);
        WizardRetry += new WizardPageEventHandler(Page5aUpgradeARM_WizardRetry);
        Controls.SetChildIndex(label1, 0);
        Controls.SetChildIndex(Banner, 0);
        Controls.SetChildIndex(label2, 0);
        Controls.SetChildIndex(_firmwareFileLabel, 0);
        ResumeLayout(false);
    }

    /// <summary>
    /// Builds the controls without a context; being private, only this class can call it.
    /// </summary>
    private Page5aUpgradeARM()
    {
        InitializeComponent();
    }

    private Label label1;
    private Label label2;
    private Label _firmwareFileLabel;
    private IContainer components;
}
