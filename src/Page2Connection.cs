/*
 * Lets the user pick or type the serial port of the unit and keeps its name in the shared upgrade
 * context. Each activation refills the list from the ports present now and restores the earlier
 * choice; Next writes the combo box text back to the context and names the setup page as the next
 * step.
 */
using System.ComponentModel;
using System.IO.Ports;
using System.Windows.Forms;
using Wizard.UI;

// Choosing the serial port

namespace UpgradeWizard
{
    public class Page2Connection : BaseWizardPage
    {
        /// <summary>
        /// This constructor leaves _context null, while both page handlers read it, so a working
        /// page needs the constructor that takes the context.
        /// </summary>
        private Page2Connection()
        {
            InitializeComponent();
        }

        public Page2Connection(UpgradeContext context)
        :
            base (context)
        {
            InitializeComponent();
        }

        private void Page2Connection_SetActive(object sender, CancelEventArgs e)
        {
            SetWizardButtons(WizardButtons.Back | WizardButtons.Next | WizardButtons.Cancel);

            // The list is read again on each visit, so a port plugged in meanwhile shows up.
            _portComboBox.Items.Clear();
            _portComboBox.Items.AddRange(SerialPort.GetPortNames());

            if (!string.IsNullOrEmpty(_context.ComPortName))
            {
                // Selects the port in the list if it is there, otherwise keeps the typed name.
                _portComboBox.Text = _context.ComPortName;
            }
            else if (_portComboBox.Items.Count > 0)
            {
                _portComboBox.SelectedIndex = 0;
            }
        }

        private void Page2Connection_WizardNext(object sender, WizardPageEventArgs e)
        {
            // The text is stored as it stands, so a typed name that is not in the list is kept;
            // with nothing typed an empty string is stored, which SetActive then treats as no
            // earlier choice.
            _context.ComPortName = _portComboBox.Text;
            e.NewPage = typeof(Page3Setup).Name;
        }

        #region Component Designer generated code

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Page2Connection));
            this.label1 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this._portComboBox = new System.Windows.Forms.ComboBox();
            this.SuspendLayout();
            // 
            // Banner
            // 
            resources.ApplyResources(this.Banner, "Banner");
            // 
            // label1
            // 
            resources.ApplyResources(this.label1, "label1");
            this.label1.Name = "label1";
            // 
            // label2
            // 
            resources.ApplyResources(this.label2, "label2");
            this.label2.Name = "label2";
            // 
            // _portComboBox
            // 
            resources.ApplyResources(this._portComboBox, "_portComboBox");
            this._portComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDown;
            this._portComboBox.Name = "_portComboBox";
            // 
            // Page2Connection
            // 
            this.Controls.Add(this._portComboBox);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.label1);
            this.Name = "Page2Connection";
            resources.ApplyResources(this, "$this");
            this.SetActive += new System.ComponentModel.CancelEventHandler(this.Page2Connection_SetActive);
            this.WizardNext += new Wizard.UI.WizardPageEventHandler(this.Page2Connection_WizardNext);
            this.Controls.SetChildIndex(this.Banner, 0);
            this.Controls.SetChildIndex(this.label1, 0);
            this.Controls.SetChildIndex(this.label2, 0);
            this.Controls.SetChildIndex(this._portComboBox, 0);
            this.ResumeLayout(false);
        }

        #endregion

        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Label label2;
        private ComboBox _portComboBox;
    }
}
