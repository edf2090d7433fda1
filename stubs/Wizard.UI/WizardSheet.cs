// Replacement for the Wizard.UI library's sheet (no registry serves it): a form that shows one page
// of Pages at a time above a row of buttons. Written from the project's own calls.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Wizard.UI
{
    public class WizardSheet : Form
    {
        private readonly Panel _pagePanel = new Panel();
        private readonly FlowLayoutPanel _buttonPanel = new FlowLayoutPanel();
        private readonly Dictionary<WizardButtons, Button> _buttons = new Dictionary<WizardButtons, Button>();
        private WizardPage _activePage;

        public WizardSheet()
        {
            ClientSize = new Size(497, 360);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            StartPosition = FormStartPosition.CenterScreen;
            _pagePanel.Dock = DockStyle.Fill;
            _buttonPanel.Dock = DockStyle.Bottom;
            _buttonPanel.Height = 40;
            _buttonPanel.FlowDirection = FlowDirection.RightToLeft;
            _buttonPanel.Padding = new Padding(4, 6, 4, 4);
            // Added right to left, so the row reads Back, Next, Finish, Retry, Refresh, Abort, Cancel.
            AddButton(WizardButtons.Cancel, "Cancel");
            AddButton(WizardButtons.Abort, "Abort");
            AddButton(WizardButtons.Refresh, "Refresh");
            AddButton(WizardButtons.Retry, "Retry");
            AddButton(WizardButtons.Finish, "Finish");
            AddButton(WizardButtons.Next, "Next >");
            AddButton(WizardButtons.Back, "< Back");
            Controls.Add(_pagePanel);
            Controls.Add(new Wizard.Controls.EtchedLine { Dock = DockStyle.Bottom, Height = 2 });
            Controls.Add(_buttonPanel);
            CancelButton = _buttons[WizardButtons.Cancel];
            // Cancel asks the page first, so the button must not close the form by itself.
            _buttons[WizardButtons.Cancel].DialogResult = DialogResult.None;
        }

        public List<WizardPage> Pages { get; } = new List<WizardPage>();

        public int GetActiveIndex()
        {
            return Pages.IndexOf(_activePage);
        }

        public void SetActivePage(int index)
        {
            WizardPage page = Pages[index];
            if (_activePage != null)
            {
                _pagePanel.Controls.Remove(_activePage);
            }
            _activePage = page;
            page.Sheet = this;
            page.Dock = DockStyle.Fill;
            _pagePanel.Controls.Add(page);
            page.OnSetActive(new CancelEventArgs());
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            if (Pages.Count > 0)
            {
                SetActivePage(0);
            }
        }

        internal void SetWizardButtons(WizardButtons buttons)
        {
            foreach (KeyValuePair<WizardButtons, Button> pair in _buttons)
            {
                pair.Value.Visible = (buttons & pair.Key) != 0;
                pair.Value.Enabled = true;
            }
        }

        internal void EnableWizardButtons(WizardButtons buttons, bool enable)
        {
            foreach (KeyValuePair<WizardButtons, Button> pair in _buttons)
            {
                if ((buttons & pair.Key) != 0)
                {
                    pair.Value.Enabled = enable;
                }
            }
        }

        internal void PressButton(WizardButtons button)
        {
            BeginInvoke((MethodInvoker)(() => Press(button)));
        }

        private void AddButton(WizardButtons kind, string text)
        {
            Button button = new Button { Text = text, Name = kind + "Button", Width = 75, Visible = false };
            button.Click += (sender, e) => Press(kind);
            _buttons[kind] = button;
            _buttonPanel.Controls.Add(button);
        }

        private void Press(WizardButtons button)
        {
            WizardPage page = _activePage;
            int index = GetActiveIndex();
            switch (button)
            {
                case WizardButtons.Back:
                    Move(page.OnWizardBack, index - 1);
                    break;
                case WizardButtons.Next:
                    Move(page.OnWizardNext, index + 1);
                    break;
                case WizardButtons.Retry:
                case WizardButtons.Refresh:
                    Move(page.OnWizardRetry, index);
                    break;
                case WizardButtons.Finish:
                    Close();
                    break;
                case WizardButtons.Cancel:
                case WizardButtons.Abort:
                    CancelEventArgs e = new CancelEventArgs();
                    page.OnQueryCancel(e);
                    if (!e.Cancel)
                    {
                        Close();
                    }
                    break;
            }
        }

        /// <summary>Raises a page event with NewPage preset to the page at index, then goes where it says.</summary>
        private void Move(Action<WizardPageEventArgs> raise, int index)
        {
            WizardPageEventArgs e = new WizardPageEventArgs();
            if (index >= 0 && index < Pages.Count)
            {
                e.NewPage = Pages[index].Name;
            }
            raise(e);
            int next = Pages.FindIndex(p => p.Name == e.NewPage);
            if (!e.Cancel && next >= 0)
            {
                SetActivePage(next);
            }
        }
    }
}
