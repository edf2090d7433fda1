/*
 * A DSP follow-up page that shows how far the upload got: lines sent, retries, percent uploaded
 * and the firmware file. It reads these from the shared context when it becomes active. Abort and
 * Retry are the only buttons offered, and Retry returns to the DSP upload page.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using UpgradeWizard.Properties;
using Wizard.UI;

namespace UpgradeWizard
{
  class Page6cUpgradeDSP : AbortableWizardPage
  {
    Page6cUpgradeDSP() : base()
    {
      InitializeComponent();
    }

    public Page6cUpgradeDSP(UpgradeContext context) : base(context)
    {
      InitializeComponent();
    }

    void Page6cUpgradeDSP_SetActive(object sender, CancelEventArgs e)
    {
      // The values are read once on activation and are not refreshed while the page stays open.
      _linesSentLabel.Text = _context.LinesSent.ToString();
      _retriesLabel.Text = _context.Retries.ToString();
      // Uses the same PercentUploadFormat resource as the progress page, so both show the
      // percentage the same way.
      _percentUploadedLabel.Text = String.Format(Resources.PercentUploadFormat, _context.UploadPercent);
      // Reads FullName directly, so FirmwareFileDSP has to be set before this page opens.
      _firmwareFileLabel.Text = _context.FirmwareFileDSP.FullName;
      SetWizardButtons(WizardButtons.Abort | WizardButtons.Retry);
    }

    void Page6cUpgradeDSP_WizardRetry(object sender, WizardPageEventArgs e)
    {
      e.NewPage = typeof(Page6UpgradeDSP).Name;
    }

    #region Generated Code

    protected override void Dispose( bool disposing )
    {
      if (disposing)
      {
        if(components != null)
          components.Dispose();          
      }
      base.Dispose(disposing);
    }

    private IContainer components;
    private System.Windows.Forms.Label label1;
    private System.Windows.Forms.Label _firmwareFileLabel;
    private System.Windows.Forms.Label label3;
    private System.Windows.Forms.Label label4;
    private System.Windows.Forms.Label label5;
    private System.Windows.Forms.Label label6;
    private System.Windows.Forms.Label label2;
    private System.Windows.Forms.Label _linesSentLabel;
    private System.Windows.Forms.Label _retriesLabel;
    private System.Windows.Forms.Label _percentUploadedLabel;

    /// <summary>
    /// Every control takes its text and position from resources by name, and the SetChildIndex(…,
    /// 0) calls leave the last one on top.
    /// </summary>
    private void InitializeComponent()
    {
      System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Page6cUpgradeDSP));
      this.label1 = new System.Windows.Forms.Label();
      this._firmwareFileLabel = new System.Windows.Forms.Label();
      this.label3 = new System.Windows.Forms.Label();
      this.label4 = new System.Windows.Forms.Label();
      this.label5 = new System.Windows.Forms.Label();
      this.label6 = new System.Windows.Forms.Label();
      this.label2 = new System.Windows.Forms.Label();
      this._linesSentLabel = new System.Windows.Forms.Label();
      this._retriesLabel = new System.Windows.Forms.Label();
      this._percentUploadedLabel = new System.Windows.Forms.Label();
      SuspendLayout();
      // Banner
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
      // Page6cUpgradeDSP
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
      Name = "Page6cUpgradeDSP";
      resources.ApplyResources(this, "$this");
      SetActive += new System.ComponentModel.CancelEventHandler(Page6cUpgradeDSP_SetActive);
      WizardRetry += new WizardPageEventHandler(Page6cUpgradeDSP_WizardRetry);
      Controls.SetChildIndex(this.label1, 0);
      Controls.SetChildIndex(this.Banner, 0);
      Controls.SetChildIndex(this._firmwareFileLabel, 0);
      Controls.SetChildIndex(this.label3, 0);
      Controls.SetChildIndex(this.label4, 0);
      Controls.SetChildIndex(this.label5, 0);
      Controls.SetChildIndex(this.label6, 0);
      Controls.SetChildIndex(this.label2, 0);
      Controls.SetChildIndex(this._linesSentLabel, 0);
      Controls.SetChildIndex(this._retriesLabel, 0);
      Controls.SetChildIndex(this._percentUploadedLabel, 0);
      ResumeLayout(false);
      PerformLayout();

    }

    #endregion
  }
}
