/*
 * Shows upload progress for the main DSP firmware, using the same UpgradeDSP base class as the
 * bootloader page. It passes the context's FirmwareFileDSP when the page becomes active. On Next
 * it passes the names of the three DSP follow-up pages and the streamer upload page, and the base
 * helper picks among them. updateUI copies the context's progress counters into the five value
 * labels.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using UpgradeWizard.Properties;
using Wizard.UI;

namespace UpgradeWizard
{
  class Page6UpgradeDSP : UpgradeDSP
  {
    Page6UpgradeDSP() : base()
    {
      InitializeComponent();
    }

    public Page6UpgradeDSP(UpgradeContext context) : base(context)
    {
      InitializeComponent();
    }

    void Page6UpgradeDSP_SetActive(object sender, CancelEventArgs e)
    {
      // This page and the bootloader page differ only in this file and in the page names passed on
      // Next.
      UpgradeDSP_SetActive(sender, e, _context.FirmwareFileDSP);
    }

    void Page6UpgradeDSP_WizardNext(object sender, WizardPageEventArgs e)
    {
      // The fourth name points onward to the streamer upload stage, while the bootloader page
      // passes this DSP page in that position.
      UpgradeDSP_WizardNext(e, typeof(Page6aUpgradeDSP).Name,
                               typeof(Page6bUpgradeDSP).Name,
                               typeof(Page6cUpgradeDSP).Name,
                               typeof(Page7UpgradeStreamer).Name);
    }

    protected override void updateUI()
    {
      // The reprogramming and restarting states are shown through LocalisedEnumName, and the
      // counters through plain ToString.
      _reprogrammingLabel.Text = LocalisedEnumName.NameForEnum(_context.Reprogramming);
      _uploadingLabel.Text = String.Format(Resources.PercentUploadFormat, _context.UploadPercent);
      _restartingLabel.Text = LocalisedEnumName.NameForEnum(_context.Restarting);
      _linesSentLabel.Text = _context.LinesSent.ToString();
      _retriesLabel.Text = _context.Retries.ToString();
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
    private System.Windows.Forms.Label _uploadingLabel;
    private System.Windows.Forms.Label _reprogrammingLabel;
    private System.Windows.Forms.Label label3;
    private System.Windows.Forms.Label label2;
    private Wizard.Controls.EtchedLine etchedLine1;
    private System.Windows.Forms.Label label1;
    private System.Windows.Forms.Label _restartingLabel;
    private System.Windows.Forms.Label label5;
    private System.Windows.Forms.Label _retriesLabel;
    private System.Windows.Forms.Label _linesSentLabel;
    private System.Windows.Forms.Label label7;
    private System.Windows.Forms.Label label8;

    /// <summary>
    /// Controls take their layout from resources by name, and SetChildIndex(…, 0) calls stack them
    /// so that the last one called is on top.
    /// </summary>
    private void InitializeComponent()
    {
      System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Page6UpgradeDSP));
      this._uploadingLabel = new System.Windows.Forms.Label();
      this._reprogrammingLabel = new System.Windows.Forms.Label();
      this.label3 = new System.Windows.Forms.Label();
      this.label2 = new System.Windows.Forms.Label();
      this.etchedLine1 = new Wizard.Controls.EtchedLine();
      this.label1 = new System.Windows.Forms.Label();
      _restartingLabel = new System.Windows.Forms.Label();
      label5 = new System.Windows.Forms.Label();
      _retriesLabel = new System.Windows.Forms.Label();
      _linesSentLabel = new System.Windows.Forms.Label();
      label7 = new System.Windows.Forms.Label();
      label8 = new System.Windows.Forms.Label();
      SuspendLayout();
      // Banner
      resources.ApplyResources(Banner, "Banner");
      // 
      // _uploadingLabel
      // 
      resources.ApplyResources(_uploadingLabel, "_uploadingLabel");
      _uploadingLabel.Name = "_uploadingLabel";
      // 
      // _reprogrammingLabel
      // 
      resources.ApplyResources(_reprogrammingLabel, "_reprogrammingLabel");
      _reprogrammingLabel.Name = "_reprogrammingLabel";
      // 
      // label3
      // 
      resources.ApplyResources(label3, "label3");
      label3.Name = "label3";
      // 
      // label2
      // 
      resources.ApplyResources(label2, "label2");
      label2.Name = "label2";
      // 
      // etchedLine1
      // 
      this.etchedLine1.Edge = Wizard.Controls.EtchEdge.Bottom;
      resources.ApplyResources(etchedLine1, "etchedLine1");
      this.etchedLine1.Name = "etchedLine1";
      // 
      // label1
      // 
      resources.ApplyResources(label1, "label1");
      label1.Name = "label1";
      // 
      // _restartingLabel
      // 
      resources.ApplyResources(_restartingLabel, "_restartingLabel");
      _restartingLabel.Name = "_restartingLabel";
      // 
      // label5
      // 
      resources.ApplyResources(label5, "label5");
      label5.Name = "label5";
      // 
      // _retriesLabel
      // 
      resources.ApplyResources(_retriesLabel, "_retriesLabel");
      _retriesLabel.Name = "_retriesLabel";
      // 
      // _linesSentLabel
      // 
      resources.ApplyResources(_linesSentLabel, "_linesSentLabel");
      _linesSentLabel.Name = "_linesSentLabel";
      // 
      // label7
      // 
      resources.ApplyResources(label7, "label7");
      label7.Name = "label7";
      // 
      // label8
      // 
      resources.ApplyResources(label8, "label8");
      label8.Name = "label8";
      // 
      // Page6UpgradeDSP
      // 
      Controls.Add(_retriesLabel);
      Controls.Add(_linesSentLabel);
      Controls.Add(label7);
      Controls.Add(label8);
      Controls.Add(_restartingLabel);
      Controls.Add(label5);
      Controls.Add(label1);
      Controls.Add(etchedLine1);
      Controls.Add(_uploadingLabel);
      Controls.Add(_reprogrammingLabel);
      Controls.Add(label3);
      Controls.Add(label2);
      Name = "Page6UpgradeDSP";
      resources.ApplyResources(this, "$this");
      SetActive += new System.ComponentModel.CancelEventHandler(Page6UpgradeDSP_SetActive);
      WizardNext += new WizardPageEventHandler(Page6UpgradeDSP_WizardNext);
      Controls.SetChildIndex(this.Banner, 0);
      Controls.SetChildIndex(this.label2, 0);
      Controls.SetChildIndex(this.label3, 0);
      Controls.SetChildIndex(this._reprogrammingLabel, 0);
      Controls.SetChildIndex(this._uploadingLabel, 0);
      Controls.SetChildIndex(this.etchedLine1, 0);
      Controls.SetChildIndex(this.label1, 0);
      Controls.SetChildIndex(this.label5, 0);
      Controls.SetChildIndex(this._restartingLabel, 0);
      Controls.SetChildIndex(this.label8, 0);
      Controls.SetChildIndex(this.label7, 0);
      Controls.SetChildIndex(this._linesSentLabel, 0);
      Controls.SetChildIndex(this._retriesLabel, 0);
      ResumeLayout(false);
      PerformLayout();

    }

    #endregion
  }
}
