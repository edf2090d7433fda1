using System;
using System.ComponentModel;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;
using UpgradeWizard.Properties;
using Wizard.UI;

namespace UpgradeWizard
{
    /// <summary>
    /// A page of the upgrade wizard: holds the upgrade context and the page's worker, and reads the
    /// unit's console for the pages.
    /// </summary>
    public class BaseWizardPage : WizardPage
    {
        /// <summary>
        /// Maps the loop count of <see cref="pingForVersion"/> onto a progress value.
        /// </summary>
        public delegate int PingProgressValue(int loopCount);

        protected UpgradeContext _context;
        protected BackgroundWorker _worker;

        protected BaseWizardPage()
        {
        }

        public BaseWizardPage(UpgradeContext context)
        {
            _context = context;
        }

        /// <summary>
        /// Reads lines from the console until one matches a pattern and returns it; null on
        /// timeout, cancellation or a closed port.
        /// </summary>
        protected string readComPortUntil(BackgroundWorker worker, Regex[] patterns, int timeoutMs)
        {
            DateTime end = DateTime.Now.AddMilliseconds(timeoutMs);
            while (!worker.CancellationPending)
            {
                int left = (int)(end - DateTime.Now).TotalMilliseconds;
                if (left <= 0)
                {
                    return null;
                }
                string line;
                int readTimeout = _context.ComPort.ReadTimeout;
                try
                {
                    // A read is started only once data is there: a signal that interrupts a
                    // waiting read restarts its full timeout under Mono.
                    if (_context.ComPort.BytesToRead == 0)
                    {
                        Thread.Sleep(20);
                        continue;
                    }
                    _context.ComPort.ReadTimeout = left;
                    line = _context.ComPort.ReadLine().TrimEnd('\r');
                }
                catch (TimeoutException)
                {
                    return null;
                }
                catch (Exception ex)
                {
                    Console.WriteLine("Console read failed: " + ex.Message);
                    return null;
                }
                finally
                {
                    _context.ComPort.ReadTimeout = readTimeout;
                }
                Console.WriteLine("<< " + line);
                foreach (Regex pattern in patterns)
                {
                    if (pattern.IsMatch(line))
                    {
                        return line;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Asks the unit for its version up to loops times, reporting progress(loop) after each
        /// try. Fills product and version from the reply and returns it, or null.
        /// </summary>
        protected string pingForVersion(BackgroundWorker worker, PingProgressValue progress, int loops, ref string product, ref string version)
        {
            Regex[] versionReply = { new Regex(@"^#NVM VERSION ([^ ]+) +([^ ]+)") };
            for (int loop = 1; loop <= loops && !worker.CancellationPending; loop++)
            {
                _context.ComPort.MyWriteLine("*NVM VERSION\r");
                string response = readComPortUntil(worker, versionReply, 1000);
                worker.ReportProgress(progress(loop));
                if (response != null)
                {
                    Match match = versionReply[0].Match(response);
                    version = match.Groups[1].Value;
                    product = match.Groups[2].Value;
                    return response;
                }
            }
            return null;
        }

        /// <summary>
        /// Turns on the unit's console replies that the wizard reads; returns the reply or null.
        /// </summary>
        protected string configureRequiredMessages(BackgroundWorker worker)
        {
            _context.ComPort.MyWriteLine("*NVM RS232PORT ON\r");
            return readComPortUntil(worker, new Regex[] { new Regex("^#NVM RS232PORT ") }, 1000);
        }

        /// <summary>
        /// Greater than zero when the box holds a dotted IPv4 address.
        /// </summary>
        protected int validateIPAddressTextBox(TextBox textBox)
        {
            Match match = Regex.Match(textBox.Text, @"^([0-9]{1,3})\.([0-9]{1,3})\.([0-9]{1,3})\.([0-9]{1,3})$");
            if (!match.Success)
            {
                return 0;
            }
            for (int i = 1; i <= 4; i++)
            {
                if (int.Parse(match.Groups[i].Value) > 255)
                {
                    return 0;
                }
            }
            return 1;
        }

        /// <summary>
        /// Cancel asks before the wizard closes.
        /// </summary>
        protected override void OnQueryCancel(CancelEventArgs e)
        {
            e.Cancel = MessageBox.Show(this, Resources.QuitMessage, Resources.QuitTitle,
                MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes;
        }
    }
}
