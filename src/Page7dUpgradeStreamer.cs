/*
 * Wizard page for entering an IP address. Showing it copies the shared context's address into the
 * text box, each edit that validates is parsed back into the context and enables Next, and both
 * Next and Retry send the wizard to Page7UpgradeStreamer.
 */
using System;
using System.ComponentModel;
using System.Net;
using System.Windows.Forms;
using Wizard.UI;

namespace UpgradeWizard
{
  internal partial class Page7dUpgradeStreamer : AbortableWizardPage
  {
    #region Constructors

    private Page7dUpgradeStreamer()
    {
      InitializeComponent();
    }

    public Page7dUpgradeStreamer( UpgradeContext context ) : base( context )
    {
      InitializeComponent();
    }

    #endregion

    private void Page7dUpgradeStreamer_SetActive( object sender, CancelEventArgs e )
    {
      SetWizardButtons( WizardButtons.Back | WizardButtons.Next );
      string ip="";
      if( _context.UnitiIP != null )
      {
        ip = _context.UnitiIP.ToString();
        // The all-zero address counts as no address, so the box is left empty.
        if( ip == "0.0.0.0" )
        {
          ip = "";
        }
      }
      _ipAddressTextBox.Text = ip;
    }

    private void Page7dUpgradeStreamer_WizardRetry( object sender, WizardPageEventArgs e )
    {
      // The designer also wires WizardNext to this handler, so Next and Retry go to the same page,
      // named by its type.
      e.NewPage = typeof( Page7UpgradeStreamer ).Name;
    }

    private void _ipAddressTextBox_TextChanged( object sender, EventArgs e )
    {
      // Parsing happens only on a positive validation result; a parse exception is swallowed,
      // leaving the context, Tag and Next button unchanged.
      if( validateIPAddressTextBox( _ipAddressTextBox ) > 0 )
      {
        try
        {
          _context.UnitiIP = IPAddress.Parse( _ipAddressTextBox.Text );
          _ipAddressTextBox.Tag = _ipAddressTextBox.Text;
          EnableWizardButtons( WizardButtons.Next, true );
        }
        catch (Exception ) { 
        }
      }
    }
  }
}
