using System.ComponentModel;
using Wizard.UI;

namespace UpgradeWizard
{
  /// <summary>
  /// Setup warning page: the unit did not give its network address, so it may be an older unit. Next
  /// carries on to the version choice.
  /// </summary>
  class Page3dSetup : BaseWizardPage
  {
    Page3dSetup() : base()
    {
      InitializeComponent();
    }

    public Page3dSetup(UpgradeContext context) : base(context)
    {
      InitializeComponent();
    }

    void Page3dSetup_SetActive(object sender, CancelEventArgs e)
    {
      SetWizardButtons(WizardButtons.Back | WizardButtons.Next);
    }

    void Page3dSetup_WizardBack(object sender, WizardPageEventArgs e)
    {
      // The page before this one in the sheet's list is not the port page, so Back names it.
      e.NewPage = typeof(Page2Connection).Name;
    }

    void Page3dSetup_WizardNext(object sender, WizardPageEventArgs e)
    {
      // The same choice as Page3Setup makes when the unit is reachable.
      e.NewPage = _context.AvailableFirmwareVersions.Length == 1 ?
        typeof(Page4aOptions).Name :
        typeof(Page4Options).Name;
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
      System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Page3dSetup));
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
      // Page3dSetup
      // 
      Controls.Add(label1);
      Name = "Page3dSetup";
      resources.ApplyResources(this, "$this");
      SetActive += new System.ComponentModel.CancelEventHandler(Page3dSetup_SetActive);
      WizardBack += new WizardPageEventHandler(Page3dSetup_WizardBack);
      WizardNext += new WizardPageEventHandler(Page3dSetup_WizardNext);
      Controls.SetChildIndex(this.Banner, 0);
      Controls.SetChildIndex(this.label1, 0);
      ResumeLayout(false);

    }

    #endregion
  }
}
