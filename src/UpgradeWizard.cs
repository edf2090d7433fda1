/*
 * Builds a firmware-upgrade wizard window: the constructor adds the wizard's pages in a fixed
 * order, sharing one UpgradeContext among them, and then appends the highest firmware version
 * found to the window title. If building the page list throws, an incompatibility page is added
 * after whatever pages were already added. The version scan reads the context's available firmware
 * directories, and its RawProductName stays set only while that scan runs. A debug-only helper
 * steps forward through the pages, wrapping back to the first one.
 */
#pragma warning disable 1591

namespace UpgradeWizard {
    
    
    public class UpgradeWizard : global::Wizard.UI.WizardSheet {
        
        private global::System.ComponentModel.IContainer components;
        
        /// <summary>
        /// InitializeComponent runs first so the resource-supplied title exists before the version
        /// suffix is appended to it.
        /// </summary>
        public UpgradeWizard(global::UpgradeWizard.UpgradeContext context) {
            this.InitializeComponent();
            // Page order here is the order the wizard presents them; if any statement throws,
            // earlier pages stay added and only the incompatible page follows them.
            try
            {
                System.Net.HttpWebRequest WebRequestObject = (System.Net.HttpWebRequest)System.Net.HttpWebRequest.Create("http://192.168.1.1/bl_index.asp");
                this.Pages.Add(new Page1Welcome());
                this.Pages.Add(new Page2Connection(context));
                this.Pages.Add(new Page3Setup(context));
                this.Pages.Add(new Page3aSetup(context));
                this.Pages.Add(new Page3bSetup(context));
                this.Pages.Add(new Page3cSetup(context));
                this.Pages.Add(new Page3dSetup(context));
                this.Pages.Add(new Page3eSetup(context));
                this.Pages.Add(new Page3fSetup(context));
                this.Pages.Add(new Page3gSetup(context));
                this.Pages.Add(new Page4Options(context));
                this.Pages.Add(new Page4aOptions(context));
                this.Pages.Add(new Page5UpgradeARM(context));
                this.Pages.Add(new Page5aUpgradeARM(context));
                this.Pages.Add(new Page5bUpgradeARM(context));
                this.Pages.Add(new Page5cUpgradeARM(context));
                this.Pages.Add(new Page5yUpgradeCD(context));
                this.Pages.Add(new Page5yaUpgradeCD(context));
                this.Pages.Add(new Page5ybUpgradeCD(context));
                this.Pages.Add(new Page5ycUpgradeCD(context));
                this.Pages.Add(new Page5zUpgradeDSPBootloader(context));
                this.Pages.Add(new Page5zaUpgradeDSPBootloader(context));
                this.Pages.Add(new Page5zbUpgradeDSPBootloader(context));
                this.Pages.Add(new Page5zcUpgradeDSPBootloader(context));
                this.Pages.Add(new Page6UpgradeDSP(context));
                this.Pages.Add(new Page6aUpgradeDSP(context));
                this.Pages.Add(new Page6bUpgradeDSP(context));
                this.Pages.Add(new Page6cUpgradeDSP(context));
                this.Pages.Add(new Page7UpgradeStreamer(context));
                this.Pages.Add(new Page7aUpgradeStreamer(context));
                this.Pages.Add(new Page7bUpgradeStreamer(context));
                this.Pages.Add(new Page7cUpgradeStreamer(context));
                this.Pages.Add(new Page7dUpgradeStreamer(context));
                this.Pages.Add(new Page7eUpgradeStreamer(context));
                this.Pages.Add(new Page8Complete(context));
            }
            catch (System.Exception)
            {
                this.Pages.Add(new Page8aIncompatible(context));
            }
            try
            {
                // Only the start is anchored, so a directory named "2.1.7-beta" still yields 2, 1
                // and 7, while "v2.1.7" is skipped.
                System.Text.RegularExpressions.Regex VersionRegex = new System.Text.RegularExpressions.Regex(@"^([0-9]+)\.([0-9]+)\.([0-9]+)");
                uint iMaxMajor = 0;
                uint iMaxMinor = 0;
                uint iMaxPatch = 0;
                // The product name is set before the directories are enumerated and cleared in the
                // finally block whether or not the scan throws.
                context.RawProductName = "SUPER";
                foreach (System.IO.DirectoryInfo Dir in context.AvailableFirmwareVersions)
                {
                    System.Text.RegularExpressions.Match m = VersionRegex.Match(Dir.Name);
                    if (m.Success)
                    {
                        uint iMajor = 0;
                        uint iMinor = 0;
                        uint iPatch = 0;
                        // A failed parse, such as a component too large for uint, leaves that
                        // component at 0.
                        uint.TryParse(m.Groups[1].ToString(), out iMajor);
                        uint.TryParse(m.Groups[2].ToString(), out iMinor);
                        uint.TryParse(m.Groups[3].ToString(), out iPatch);

                        // Compares major, then minor, then patch; for "1.2.9" and "1.10.0", 1.10.0
                        // wins because 10 > 2 even though 0 < 9.
                        if ((iMajor > iMaxMajor) ||
                            ((iMajor == iMaxMajor) &&
                             ((iMinor > iMaxMinor) ||
                              (iMinor == iMaxMinor && iPatch > iMaxPatch))))
                        {
                            iMaxMajor = iMajor;
                            iMaxMinor = iMinor;
                            iMaxPatch = iPatch;
                        }
                    }
                }
                // Minor is padded to two digits and patch to three, so 1.2.3 appends " 1.02.003";
                // with no matching directory it appends " 0.00.000".
                this.Text += string.Format(" {0}.{1:d2}.{2:d3}", iMaxMajor, iMaxMinor, iMaxPatch); 
            }
            catch (System.Exception) {}
            finally
            {
                context.RawProductName = null;
            }
        }

        /// <summary>
        /// Calls to this method are compiled only into DEBUG builds; elsewhere they are removed.
        /// </summary>
        [System.Diagnostics.Conditional("DEBUG")]
        private void GoToNextPage()
        {
            try
            {
                this.SetActivePage(this.GetActiveIndex() + 1);
            }
            catch (System.Exception)
            {
                // If moving to the next index fails with any exception, for example past the last
                // page, the wizard returns to the first page.
                this.SetActivePage(0);
            }
        }

        #region Gestionnaire d'évènements

        /// <summary>
        /// The handler is empty, so help requests do nothing here.
        /// </summary>
        private void UpgradeWizard_HelpRequested(object sender, System.Windows.Forms.HelpEventArgs hlpevent) {
        }

        #endregion // Gestionnaire d'évènements

        /// <summary>
        ///    Nettoyage des ressources utilisées.
        /// <see cref="System.IDisposable.Dispose" />
        /// </summary>
        /// <param name="disposing">
        ///    "true" pour libérer les ressources managées et non managées ; "false"
        ///    pour libérer uniquement les ressources non managées.
        /// </param>
        protected override void Dispose(bool disposing) {
            // Components are disposed only on an explicit Dispose, not from a finalizer path,
            // before the base class releases its own resources.
            if (disposing && (components != null)) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
        
        /// <summary>
        /// The Enter key is mapped to the cancel button, and the form's title and layout come from
        /// the resource file.
        /// </summary>
        private void InitializeComponent() {
            global::System.ComponentModel.ComponentResourceManager resources = new global::System.ComponentModel.ComponentResourceManager(typeof(UpgradeWizard));
            this.SuspendLayout();
            // 
            // $this
            // 
            this.AcceptButton = this.CancelButton;
            resources.ApplyResources(this, "$this");
            this.Name = "UpgradeWizard";
            this.HelpRequested += new System.Windows.Forms.HelpEventHandler(this.UpgradeWizard_HelpRequested);
            this.ResumeLayout(false);
        }
    }
}

#pragma warning restore 1591
