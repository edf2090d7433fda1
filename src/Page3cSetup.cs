using System.ComponentModel;
using Wizard.UI;

namespace UpgradeWizard
{
  /// <summary>
  /// Setup end page: the wizard holds no firmware for the unit's product. Finish closes the wizard.
  /// </summary>
  class Page3cSetup : BaseWizardPage
  {
    Page3cSetup() : base()
    {
      InitializeComponent();
    }

    public Page3cSetup(UpgradeContext context) : base(context)
    {
      InitializeComponent();
    }

    void Page3cSetup_SetActive(object sender, CancelEventArgs e)
    {
      SetWizardButtons(WizardButtons.Back | WizardButtons.Finish);
    }

    void Page3cSetup_WizardBack(object sender, WizardPageEventArgs e)
    {
      // The page before this one in the sheet's list is not the port page, so Back names it.
      e.NewPage = typeof(Page2Connection).Name;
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

    private void InitializeComponent()
    {
      System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Page3cSetup));
      this.label1 = new System.Windows.Forms.Label();
      SuspendLayout();
      // Banner
      resources.ApplyResources(Banner, "Banner");
      // 
      // label1
      // 
      resources.ApplyResources(label1, "label1");
      label1.Name = "label1";
      // 
      // Page3cSetup
      // 
      Controls.Add(label1);
      Name = "Page3cSetup";
      resources.ApplyResources(this, "$this");
      SetActive += new System.ComponentModel.CancelEventHandler(Page3cSetup_SetActive);
      WizardBack += new WizardPageEventHandler(Page3cSetup_WizardBack);
      Controls.SetChildIndex(this.Banner, 0);
      Controls.SetChildIndex(this.label1, 0);
      ResumeLayout(false);

    }

    #endregion
  }
}
