/*
 * Each time it is shown, SetActive copies the CD firmware file's full path from the shared context
 * into a label and asks for Finish and Retry. Retry names the CD upload page by its type name so
 * the wizard returns there.
 */
namespace UpgradeWizard;

using System.ComponentModel;
using System.Windows.Forms;
using Wizard.UI;

/// <summary>
/// Error page for the CD step: the CD firmware file could not be opened. It shows the file and
/// offers only Finish or Retry.
/// </summary>
internal class Page5yaUpgradeCD : AbortableWizardPage
{
    public Page5yaUpgradeCD(UpgradeContext context)
        : base(context)
    {
        InitializeComponent();
    }

    private void Page5yaUpgradeCD_SetActive(object sender, CancelEventArgs e)
    {
        // With no CD file set, the null-conditional gives null and the label shows no text instead
        // of throwing.
        _firmwareFileLabel.Text = _context.FirmwareFileCD?.FullName;

        SetWizardButtons(WizardButtons.Finish | WizardButtons.Retry);
    }

    private void Page5yaUpgradeCD_WizardRetry(object sender, WizardPageEventArgs e)
    {
        // Retry goes back to the CD upload page, which tries to open the file again.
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
        ComponentResourceManager resources = new ComponentResourceManager(typeof(Page5yaUpgradeCD));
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
        // Page5yaUpgradeCD
        //
        Controls.Add(_firmwareFileLabel);
        Controls.Add(label2);
        Controls.Add(label1);
        Name = "Page5yaUpgradeCD";
        resources.ApplyResources(this, "$this");
        SetActive += new CancelEventHandler(Page5yaUpgradeCD_SetActive);
        WizardRetry += new WizardPageEventHandler(Page5yaUpgradeCD_WizardRetry);
        Controls.SetChildIndex(label1, 0);
        Controls.SetChildIndex(Banner, 0);
        Controls.SetChildIndex(label2, 0);
        Controls.SetChildIndex(_firmwareFileLabel, 0);
        ResumeLayout(false);
    }

    /// <summary>
    /// Builds the controls without a context; being private, only this class can call it.
    /// </summary>
    private Page5yaUpgradeCD()
    {
        InitializeComponent();
    }

    private Label label1;
    private Label label2;
    private Label _firmwareFileLabel;
    private IContainer components;
}
