// Replacement for the Wizard.UI library that the wizard's pages derive from (no registry serves it).
// Written from the project's own calls: only the members the pages and the sheet use.
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Wizard.UI
{
    /// <summary>The buttons of the sheet's button row.</summary>
    [Flags]
    public enum WizardButtons
    {
        None = 0,
        Back = 1,
        Next = 2,
        Finish = 4,
        Cancel = 8,
        Retry = 16,
        Refresh = 32,
        Abort = 64
    }

    /// <summary>Carries the name of the page to go to; a handler may change it.</summary>
    public class WizardPageEventArgs : CancelEventArgs
    {
        public string NewPage { get; set; }
    }

    public delegate void WizardPageEventHandler(object sender, WizardPageEventArgs e);

    /// <summary>The white strip at the top of a page with its title and subtitle.</summary>
    public class WizardBanner : Panel
    {
        private readonly Label _title = new Label();
        private readonly Label _subtitle = new Label();

        public WizardBanner()
        {
            Dock = DockStyle.Top;
            Height = 64;
            BackColor = Color.White;
            _title.Font = new Font(Font, FontStyle.Bold);
            _title.SetBounds(16, 10, 460, 20);
            _subtitle.SetBounds(32, 32, 444, 28);
            Controls.Add(_title);
            Controls.Add(_subtitle);
        }

        public string Title
        {
            get { return _title.Text; }
            set { _title.Text = value; }
        }

        public string Subtitle
        {
            get { return _subtitle.Text; }
            set { _subtitle.Text = value; }
        }
    }

    /// <summary>One page of a <see cref="WizardSheet"/>.</summary>
    public class WizardPage : UserControl
    {
        public WizardPage()
        {
            Banner = new WizardBanner();
            Controls.Add(Banner);
            Size = new Size(497, 313);
        }

        public WizardBanner Banner { get; }

        /// <summary>The sheet showing this page, set when the page is activated.</summary>
        internal WizardSheet Sheet { get; set; }

        public event CancelEventHandler SetActive;
        public event WizardPageEventHandler WizardNext;
        public event WizardPageEventHandler WizardBack;
        public event WizardPageEventHandler WizardRetry;

        public void SetWizardButtons(WizardButtons buttons)
        {
            Sheet?.SetWizardButtons(buttons);
        }

        public void EnableWizardButtons(WizardButtons buttons, bool enable)
        {
            Sheet?.EnableWizardButtons(buttons, enable);
        }

        /// <summary>Presses a button once the current event has returned, so it is safe in SetActive.</summary>
        public void PressButton(WizardButtons button)
        {
            Sheet?.PressButton(button);
        }

        /// <summary>Asked before Cancel or Abort closes the sheet; set Cancel to stay.</summary>
        protected internal virtual void OnQueryCancel(CancelEventArgs e)
        {
        }

        internal void OnSetActive(CancelEventArgs e) => SetActive?.Invoke(this, e);
        internal void OnWizardNext(WizardPageEventArgs e) => WizardNext?.Invoke(this, e);
        internal void OnWizardBack(WizardPageEventArgs e) => WizardBack?.Invoke(this, e);
        internal void OnWizardRetry(WizardPageEventArgs e) => WizardRetry?.Invoke(this, e);
    }
}
