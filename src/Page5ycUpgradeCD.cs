/*
 * Shows the result of a firmware upload that was not confirmed: lines sent, retries on the last
 * line, percent uploaded, and the file path, all read from the shared context. Finish ends the
 * wizard, and Retry returns to Page5yUpgradeCD, which reopens the file and starts again from the
 * handshake.
 */
namespace UpgradeWizard;

using System.ComponentModel;
using System.Windows.Forms;
using Wizard.UI;

internal class Page5ycUpgradeCD : AbortableWizardPage
{
    public Page5ycUpgradeCD(UpgradeContext context)
        : base(context)
    {
        InitializeComponent();
    }

    /// <summary>
    /// Retries shows the attempts on the last line sent, which the upload page stores as 5 when it
    /// gave up on a line.
    /// </summary>
    private void Page5ycUpgradeCD_SetActive(object sender, CancelEventArgs e)
    {
        _linesSentLabel.Text = _context.LinesSent.ToString();
        _retriesLabel.Text = _context.Retries.ToString();
        _percentUploadedLabel.Text = string.Format(Properties.Resources.PercentUploadFormat, _context.UploadPercent);
        _firmwareFileLabel.Text = _context.FirmwareFileCD.FullName;

        SetWizardButtons(WizardButtons.Finish | WizardButtons.Retry);
    }

    /// <summary>
    /// Going back to the upload page starts a full new run, because its SetActive reopens the file
    /// and resets the counters.
    /// </summary>
    private void Page5ycUpgradeCD_WizardRetry(object sender, WizardPageEventArgs e)
    {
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
        ComponentResourceManager resources = new ComponentResourceManager(typeof(Page5ycUpgradeCD));
        label1 = new Label();
        _firmwareFileLabel = new Label();
        label3 = new Label();
        label4 = new Label();
        label5 = new Label();
        label6 = new Label();
        label2 = new Label();
        _linesSentLabel = new Label();
        _retriesLabel = new Label();
        _percentUploadedLabel = new Label();
        SuspendLayout();

        resources.ApplyResources(Banner, "Banner");
        //
        // label1
        //
        resources.ApplyResources(label1, "label1");
        label1.Name = "label1";
        //
        // _firmwareFileLabel
        //
        resources.ApplyResources(_firmwareFileLabel, "_firmwareFileLabel");
        _firmwareFileLabel.Name = "_firmwareFileLabel";
        //
        // label3
        //
        resources.ApplyResources(label3, "label3");
        label3.Name = "label3";
        //
        // label4
        //
        resources.ApplyResources(label4, "label4");
        label4.Name = "label4";
        //
        // label5
        //
        resources.ApplyResources(label5, "label5");
        label5.Name = "label5";
        //
        // label6
        //
        resources.ApplyResources(label6, "label6");
        label6.Name = "label6";
        //
        // label2
        //
        resources.ApplyResources(label2, "label2");
        label2.Name = "label2";
        //
        // _linesSentLabel
        //
        resources.ApplyResources(_linesSentLabel, "_linesSentLabel");
        _linesSentLabel.Name = "_linesSentLabel";
        //
        // _retriesLabel
        //
        resources.ApplyResources(_retriesLabel, "_retriesLabel");
        _retriesLabel.Name = "_retriesLabel";
        //
        // _percentUploadedLabel
        //
        resources.ApplyResources(_percentUploadedLabel, "_percentUploadedLabel");
        _percentUploadedLabel.Name = "_percentUploadedLabel";
        //
        // Page5ycUpgradeCD
        //
        Controls.Add(_percentUploadedLabel);
        Controls.Add(_retriesLabel);
        Controls.Add(_linesSentLabel);
        Controls.Add(label2);
        Controls.Add(label6);
        Controls.Add(label5);
        Controls.Add(label4);
        Controls.Add(label3);
        Controls.Add(_firmwareFileLabel);
        Controls.Add(label1);
        Name = "Page5ycUpgradeCD";
        resources.ApplyResources(this, "$this");
        SetActive += new CancelEventHandler(Page5ycUpgradeCD_SetActive);
        WizardRetry += new WizardPageEventHandler(Page5ycUpgradeCD_WizardRetry);
        Controls.SetChildIndex(label1, 0);
        Controls.SetChildIndex(Banner, 0);
        Controls.SetChildIndex(_firmwareFileLabel, 0);
        Controls.SetChildIndex(label3, 0);
        Controls.SetChildIndex(label4, 0);
        Controls.SetChildIndex(label5, 0);
        Controls.SetChildIndex(label6, 0);
        Controls.SetChildIndex(label2, 0);
        Controls.SetChildIndex(_linesSentLabel, 0);
        Controls.SetChildIndex(_retriesLabel, 0);
        Controls.SetChildIndex(_percentUploadedLabel, 0);
        ResumeLayout(false);
        PerformLayout();
    }

    private Page5ycUpgradeCD()
    {
        InitializeComponent();
    }

    private Label label1;
    private Label _firmwareFileLabel;
    private IContainer components;
    private Label label3;
    private Label label4;
    private Label label5;
    private Label label6;
    private Label label2;
    private Label _linesSentLabel;
    private Label _retriesLabel;
    private Label _percentUploadedLabel;
}
