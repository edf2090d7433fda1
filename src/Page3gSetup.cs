/*
 * Shows the page for a unit that has no usable network address, with only Back and Retry enabled.
 * Back leads to the port choice and Retry names the setup page by its type name; the page neither
 * reads from the context nor writes to it.
 */
using System.ComponentModel;
using Wizard.UI;

namespace UpgradeWizard
{
  /// <summary>
  /// Setup failure page: the unit has no usable network address. Retry searches again.
  /// </summary>
  class Page3gSetup : BaseWizardPage
  {
    Page3gSetup() : base()
    {
      InitializeComponent();
    }

    public Page3gSetup(UpgradeContext context) : base(context)
    {
      InitializeComponent();
    }

    void Page3gSetup_SetActive(object sender, CancelEventArgs e)
    {
      SetWizardButtons(WizardButtons.Back | WizardButtons.Retry);
    }

    void Page3gSetup_WizardBack(object sender, WizardPageEventArgs e)
    {
      // The page before this one in the sheet's list is not the port page, so Back names it.
      e.NewPage = typeof(Page2Connection).Name;
    }

    /// <summary>
    /// Naming the target with typeof(...).Name keeps it in step if the setup class is renamed.
    /// </summary>
    void Page3gSetup_WizardRetry(object sender, WizardPageEventArgs e)
    {
      e.NewPage = typeof(Page3Setup).Name;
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
      System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Page3gSetup));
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
      // Page3gSetup
      // 
      Controls.Add(label1);
      Name = "Page3gSetup";
      resources.ApplyResources(this, "$this");
      SetActive += new System.ComponentModel.CancelEventHandler(Page3gSetup_SetActive);
      WizardBack += new WizardPageEventHandler(Page3gSetup_WizardBack);
      WizardRetry += new WizardPageEventHandler(Page3gSetup_WizardRetry);
      Controls.SetChildIndex(this.Banner, 0);
      Controls.SetChildIndex(this.label1, 0);
      ResumeLayout(false);

    }

    #endregion
  }
}
