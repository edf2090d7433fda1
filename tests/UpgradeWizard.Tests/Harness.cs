using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using UpgradeWizard;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace UpgradeWizard.Tests
{
    /// <summary>
    /// Runs the wizard on one UI thread for the whole test run and drives it as a user would:
    /// clicking its buttons and reading its pages.
    /// </summary>
    public sealed class WizardRun : IDisposable
    {
        private static Control _ui;

        public readonly UpgradeContext Context = new UpgradeContext();
        public readonly global::UpgradeWizard.UpgradeWizard Wizard;

        public WizardRun()
        {
            Wizard = Ui(() => new global::UpgradeWizard.UpgradeWizard(Context));
        }

        /// <summary>Runs f on the UI thread, starting that thread the first time.</summary>
        public static T Ui<T>(Func<T> f)
        {
            if (_ui == null)
            {
                ManualResetEvent ready = new ManualResetEvent(false);
                Thread thread = new Thread(() =>
                {
                    _ui = new Control();
                    _ui.CreateControl();
                    ready.Set();
                    Application.Run();
                });
                thread.IsBackground = true;
                thread.Start();
                ready.WaitOne();
            }
            return (T)_ui.Invoke(f);
        }

        public void Show()
        {
            Ui(() => { Wizard.Show(); return 0; });
        }

        public string Page => Ui(() => Wizard.Pages[Wizard.GetActiveIndex()].Name);

        /// <summary>Waits until the wizard shows the page, or the time is up; returns the page shown.</summary>
        public string WaitFor(string page, int seconds = 60)
        {
            DateTime end = DateTime.Now.AddSeconds(seconds);
            while (Page != page && DateTime.Now < end)
            {
                Thread.Sleep(200);
            }
            return Page;
        }

        /// <summary>Clicks a button of the sheet without waiting, as it may open a dialog.</summary>
        public void Click(string button)
        {
            Ui(() => _ui.BeginInvoke((MethodInvoker)(() => ((Button)Wizard.Controls.Find(button + "Button", true)[0]).PerformClick())));
        }

        /// <summary>Waits for a message box and answers it.</summary>
        public void Answer(DialogResult answer)
        {
            Form box = null;
            for (int i = 0; i < 50 && box == null; i++)
            {
                Thread.Sleep(200);
                box = Ui(() => Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Modal));
            }
            Ui(() => box.DialogResult = answer);
            Thread.Sleep(500);
        }

        /// <summary>A control of a page, by the page's name and the control's name.</summary>
        public Control Find(string page, string control)
        {
            return Ui(() => Wizard.Pages.First(p => p.Name == page).Controls.Find(control, true)[0]);
        }

        public string Text(string page, string control)
        {
            return Ui(() => Find(page, control).Text);
        }

        public void Type(string page, string control, string text)
        {
            Ui(() => Find(page, control).Text = text);
        }

        /// <summary>Shows a page of the sheet straight away, as if the steps before it were done.</summary>
        public void Jump(string page)
        {
            Ui(() => { Wizard.SetActivePage(Wizard.Pages.FindIndex(p => p.Name == page)); return 0; });
        }

        /// <summary>From the welcome page to the page after the unit was looked for on the port.</summary>
        public string Connect(string port = Unit.Port)
        {
            Show();
            Click("Next");
            WaitFor("Page2Connection", 5);
            Type("Page2Connection", "_portComboBox", port);
            Click("Next");
            DateTime end = DateTime.Now.AddSeconds(60);
            while ((Page == "Page2Connection" || Page == "Page3Setup") && DateTime.Now < end)
            {
                Thread.Sleep(200);
            }
            return Page;
        }

        public void Dispose()
        {
            Ui(() =>
            {
                if (Context.ComPort != null && Context.ComPort.IsOpen)
                {
                    Context.ComPort.Close();
                }
                Wizard.Dispose();
                return 0;
            });
        }
    }

    /// <summary>A firmware folder beside the running program, as the wizard looks for it.</summary>
    public sealed class FirmwareFolder : IDisposable
    {
        public static readonly string Root = Path.Combine(Path.GetDirectoryName(Application.ExecutablePath), "Firmware");

        public FirmwareFolder()
        {
            Dispose();
        }

        /// <summary>Makes Firmware/product/version/folder/file with the given content; returns its path.</summary>
        public string Add(string product, string version, string folder, string file, byte[] content)
        {
            string dir = Path.Combine(Root, product, version, folder);
            Directory.CreateDirectory(dir);
            string path = Path.Combine(dir, file);
            File.WriteAllBytes(path, content);
            return path;
        }

        /// <summary>
        /// A version that the wizard accepts: an ARM file and a SeDMP1 streamer file, with a CD file
        /// and DSP files (firmware, bootloader) as asked.
        /// </summary>
        public void AddVersion(string product, string version, bool cd = false, bool dsp = false, bool bootloader = false, int badArmRecord = -1)
        {
            Add(product, version, "ARM", "arm.srec", Srec(version, 20, badArmRecord));
            Add(product, version, "SeDMP1-1", "streamer.bcd", Bytes(5000, 3));
            if (cd)
            {
                Add(product, version, "CD", "cd.srec", Srec(version, 12, -1));
            }
            if (dsp)
            {
                Add(product, version, "DSP", "dsp.ldr", Bytes(1500, 1));
            }
            if (bootloader)
            {
                byte[] boot = Bytes(900, 2);
                Encoding.ASCII.GetBytes("BoOt").CopyTo(boot, 0);
                Add(product, version, "DSP", "boot.ldr", boot);
            }
        }

        /// <summary>An S-record file: an S0 header holding the version, 16-byte S1 records, an S9 end.</summary>
        public static byte[] Srec(string version, int records, int badRecord)
        {
            StringBuilder text = new StringBuilder(Record(0, 0, Encoding.ASCII.GetBytes(version), false));
            for (int i = 0; i < records; i++)
            {
                text.Append(Record(1, i * 16, Bytes(16, i), i == badRecord));
            }
            text.Append(Record(9, 0, new byte[0], false));
            return Encoding.ASCII.GetBytes(text.ToString());
        }

        private static string Record(int type, int address, byte[] data, bool badChecksum)
        {
            byte[] bytes = new byte[] { (byte)(data.Length + 3), (byte)(address >> 8), (byte)address }.Concat(data).ToArray();
            int checksum = ~bytes.Sum(b => b) & 0xff ^ (badChecksum ? 0x55 : 0);
            return "S" + type + BitConverter.ToString(bytes).Replace("-", "") + checksum.ToString("X2") + "\n";
        }

        private static byte[] Bytes(int length, int seed)
        {
            return Enumerable.Range(0, length).Select(i => (byte)(i * 7 + seed)).ToArray();
        }

        public void Dispose()
        {
            if (Directory.Exists(Root))
            {
                Directory.Delete(Root, true);
            }
        }
    }

    /// <summary>The device stand-in (stubs/device/unit.py) on Port, writing what it receives to Out.</summary>
    public sealed class Unit : IDisposable
    {
        public const string Port = "/dev/ttyUSB9";
        public readonly string Out = Path.Combine(Path.GetTempPath(), "unit-" + Guid.NewGuid().ToString("N"));
        private readonly Process _process;

        public Unit(params string[] args)
        {
            string dir = AppDomain.CurrentDomain.BaseDirectory;
            while (!File.Exists(Path.Combine(dir, "stubs", "device", "unit.py")))
            {
                dir = Path.GetDirectoryName(dir);
            }
            string script = Path.Combine(dir, "stubs", "device", "unit.py");
            ProcessStartInfo info = new ProcessStartInfo("python3", "\"" + script + "\" --port " + Port + " --out " + Out + " --restart-seconds 1 " + string.Join(" ", args));
            info.UseShellExecute = false;
            info.RedirectStandardOutput = true;
            _process = Process.Start(info);
            string line;
            while ((line = _process.StandardOutput.ReadLine()) != null && line != "ready")
            {
            }
        }

        public byte[] Received(string name)
        {
            return File.ReadAllBytes(Path.Combine(Out, name));
        }

        public void Dispose()
        {
            if (!_process.HasExited)
            {
                _process.Kill();
            }
            _process.WaitForExit();
            if (Directory.Exists(Out))
            {
                Directory.Delete(Out, true);
            }
        }
    }
}
