namespace UpgradeWizard
{
  partial class Page7dUpgradeStreamer
  {
    /// <summary> 
    /// Required designer variable.
    /// </summary>
    private System.ComponentModel.IContainer components = null;
    #region Windows Form Designer generated code
    /// <summary> 
    /// Clean up any resources being used.
    /// </summary>
    /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
    override protected void Dispose(bool disposing )
    {
      if( disposing ) {
        if( components != null ) {
          components.Dispose();
        }
      }
      base.Dispose( disposing );
    }

    /// <summary> 
    /// Required method for Designer support - do not modify 
    /// the contents of this method with the code editor.
    /// </summary>
    private void InitializeComponent()
    {
      System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Page7dUpgradeStreamer));
      label1 = new System.Windows.Forms.Label();
      label3 = new System.Windows.Forms.Label();
      _ipAddressTextBox = new System.Windows.Forms.TextBox();
      SuspendLayout();
      // 
      // Banner
      // 
      resources.ApplyResources(Banner, "Banner");
      // 
      // label1
      // 
      resources.ApplyResources(label1, "label1");
      label1.Name = "label1";
      // 
      // label3
      // 
      resources.ApplyResources(label3, "label3");
      label3.Name = "label3";
      // 
      // _ipAddressTextBox
      // 
      resources.ApplyResources(_ipAddressTextBox, "_ipAddressTextBox");
      _ipAddressTextBox.Name = "_ipAddressTextBox";
      _ipAddressTextBox.TextChanged += _ipAddressTextBox_TextChanged;
      // 
      // Page7dUpgradeStreamer
      // 
      Controls.Add(_ipAddressTextBox);
      Controls.Add(label3);
      Controls.Add(label1);
      Name = "Page7dUpgradeStreamer";
      resources.ApplyResources(this, "$this");
      SetActive += Page7dUpgradeStreamer_SetActive;
      WizardRetry += Page7dUpgradeStreamer_WizardRetry;
      WizardNext += Page7dUpgradeStreamer_WizardRetry;
      Controls.SetChildIndex(label1, 0);
      Controls.SetChildIndex(Banner, 0);
      Controls.SetChildIndex(label3, 0);
      Controls.SetChildIndex(_ipAddressTextBox, 0);
      ResumeLayout(false);
      PerformLayout();
    }
    #endregion
    private System.Windows.Forms.Label label1;
    private System.Windows.Forms.Label label3;
    private System.Windows.Forms.TextBox _ipAddressTextBox;
  }
}
