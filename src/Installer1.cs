using System;
using System.Collections;
using System.ComponentModel;
using System.Configuration.Install;
using System.Security.AccessControl;
using System.Security.Permissions;
using System.Security.Principal;
using InstallHelper.Helper;

namespace InstallHelper
{
    /// <summary>
    /// Setup Helper Class
    /// </summary>
    [RunInstaller(true)]
    public class Installer1 : Installer
    {
        /// <summary>
        /// Expected in the same folder as this assembly; it runs after install and is deleted once
        /// it exits.
        /// </summary>
        private const string AccessComponentFile = "AccessDatabaseEngine.exe";

        /// <summary>
        /// Container of the installer components.
        /// </summary>
        private IContainer components;

        /// <summary>
        /// Initializes a new instance of the <see cref="Installer1"/> class.
        /// </summary>
        public Installer1()
        {
            InitializeComponent();
            AfterInstall += Installer1AfterInstall;
        }

        /// <summary>
        /// Releases the used resources.
        /// </summary>
        /// <param name="disposing">true to release managed resources.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// Initializes the components.
        /// </summary>
        private void InitializeComponent()
        {
            components = new Container();
        }

        /// <summary>
        /// Afters the install.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="InstallEventArgs"/> instance containing the event data.</param>
        private void Installer1AfterInstall(object sender, InstallEventArgs e)
        {
            // Not disposed here; the Exited handler disposes it.
            var sProcess = new System.Diagnostics.Process();
            try
            {
                sProcess.StartInfo.FileName = GetAccessEnginePathAndName();
                // Runs the engine setup without UI.
                sProcess.StartInfo.Arguments = "/quiet";
                sProcess.Exited += InstallerProcessExited;
                sProcess.Start();
                // Exited is raised only while EnableRaisingEvents is true; that handler then
                // deletes the setup file.
                sProcess.EnableRaisingEvents = true;
            }
            catch (Exception ex)
            {
                // Launch failures are shown but not rethrown, so the installation itself still
                // succeeds.
                TopMostMessage.Show(ex.Message, "IRSoft Access dirver Installer", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Handles the Exited event of the Installer control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
        private void InstallerProcessExited(object sender, EventArgs e)
        {
            ((System.Diagnostics.Process)sender).Dispose();
            // Recomputed because the handler only receives the process; it resolves to the same
            // path that was launched.
            var componentFile = GetAccessEnginePathAndName();

            // A failed delete is only reported and does not affect the installation.
            if (System.IO.File.Exists(componentFile))
            {
                try
                {
                    System.IO.File.Delete(componentFile);
                }
                catch (Exception ex)
                {
                    TopMostMessage.Show(ex.Message, "IRSoft Access dirver Installer", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
                }
             }
        }

        /// <summary>
        /// Gets the access engine path and name.
        /// </summary>
        /// <returns>Full name acces engine file</returns>
        private string GetAccessEnginePathAndName()
        {
            // Location is the full file path of this assembly; cutting at the last separator
            // leaves its folder, e.g. C:\App\InstallHelper.dll gives
            // C:\App\AccessDatabaseEngine.exe. With no separator the index is -1 and Substring
            // throws.
            var directory = System.Reflection.Assembly.GetExecutingAssembly().Location;
            var index = directory.LastIndexOf(System.IO.Path.DirectorySeparatorChar);
            directory = directory.Substring(0, index);

            return directory + System.IO.Path.DirectorySeparatorChar + AccessComponentFile;
        }

        /// <summary>
        /// When overridden in a derived class, performs the installation.
        /// </summary>
        /// <param name="stateSaver">An <see cref="T:System.Collections.IDictionary"/> that is used to save information needed to perform a commit, rollback, or uninstall operation.</param>
        /// <exception cref="T:System.ArgumentException">Context has not been set.-or-An error occurred when running the installer, but the installation is not rolled back because the Rollback property was set to false in the context parameters.</exception>
        /// <exception cref="T:System.InvalidOperationException">The child install is being uninstalled, and its IsUninstalling property is set to true from an earlier uninstall operation.-or-Neither the Install method nor the Uninstall method of this Installer has been overridden.</exception>
        /// <exception cref="T:System.Exception">An error occurred while attempting to install, commit, or roll back all installers in the <see cref="P:System.Configuration.Install.Installer.Installers"/> collection.-or-An exception occurred in the Install method that did not get handled by the <see cref="M:System.Configuration.Install.Installer.OnBeforeInstall(System.Collections.IDictionary)"/> method.</exception>
        /// <exception cref="T:System.Configuration.Install.InstallException">The assembly that executes this method is a 64bit version, but a 32bit Office package is installed on the machine.</exception>
        [SecurityPermission(SecurityAction.Demand)]
        public override void Install(IDictionary stateSaver)
        {
            // If this Installer is used for 64 bit Version of our Application, it need to be checked that 
            // no 32 bit Office package is installed on the machine- 
            // because it is conflicting with the current Access driver version!!!
            // Source: http://social.msdn.microsoft.com/Forums/en-US/05d02c84-e556-4dd0-b922-dcd6fb62ceb0/office-2010-x64-64-bit-machine-64-bit-office-64-bit-access-driver?forum=accessdev
            var setupType = string.Empty;
            try
            {
                // A missing key yields null and becomes empty, so the Office check below is
                // skipped.
                setupType = Context.Parameters["setuptype"] ?? string.Empty;
            }
            catch (Exception)
            {
                // Parameter not exist
            }

            // Blocked only for 64-bit setups on 64-bit Windows; the registry is read only when
            // both earlier conditions hold.
            if (setupType.Contains("64") && OsChecker.Is64BitOs() && OsChecker.Is32BitOfficeInstalled())
            {
                var msg = "It is not possible to install a 64-bit version of IRSoft when a 32-bit MS Office package is installed on the machine. The setup will be canceled.";
                var caption = "Setup aborted due to MS office version conflict.";

                // Any uppercase "D" in the setup type switches to German text.
                if (setupType.Contains("D"))
                {
                    msg = "Es ist nicht möglich eine 64-Bit Version von IRSoft zu installieren wenn ein 32-Bit MS Office-Paket auf dem Rechner installiert ist. Das Setup wird abgebrochen.";
                    caption = "Setup Abbruch wegen MS Office Versionenkonflikt.";
                }

                // The caption becomes the exception message; the box itself uses a fixed title.
                TopMostMessage.Show(msg, "IRSoft Installer", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);

                // Thrown before base.Install, so the base class and its child installers never run
                // and the install fails.
                throw new InstallException(caption);
            }

            base.Install(stateSaver);
        }

        /// <summary>
        /// When overridden in a derived class, completes the install transaction.
        /// </summary>
        /// <param name="savedState">An <see cref="T:System.Collections.IDictionary"/> that contains the state of the computer after the installation was complete.</param>
        /// <exception cref="T:System.ArgumentException">The saved state <see cref="T:System.Collections.IDictionary"/> may have been corrupted.-or-The state saved in the <paramref name="savedState"/> parameter is not equal to the state saved by the <see cref="Overload:System.Configuration.Install.Installer.Install"/> method.</exception>
        [SecurityPermission(SecurityAction.Demand)]
        public override void Commit(IDictionary savedState)
        {
            // If the base commit throws, permissions are never granted.
            base.Commit(savedState);
            // The result is discarded; failing to grant access does not fail the commit.
            GrantFullAccess();
        }

        /// <summary>
        /// Grants the full access.
        /// </summary>
        private bool GrantFullAccess()
        {
            // Vendor folder under common application data; it is not created here if absent.
            var sFolder = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "\\PRIDANEX GmbH";

            // Well-known SIDs avoid localized group names, so this works on any OS language.
            var securityIdentifier = new SecurityIdentifier(WellKnownSidType.BuiltinUsersSid, null);
            var securityIdentifier2 = new SecurityIdentifier(WellKnownSidType.BuiltinPowerUsersSid, null);

            var bResult1 = GrantFullAccessToFolder(sFolder, securityIdentifier);
            var bResult2 = GrantFullAccessToFolder(sFolder, securityIdentifier2);

            // Non-short-circuit & makes sure both groups are attempted even if the first one
            // fails.
            return bResult1 & bResult2;
        }

        /// <summary>
        /// Grants the full access to folder.
        /// </summary>
        /// <param name="sFolder">The folder.</param>
        /// <param name="securityIdentifier">The STD security identifier.</param>
        /// <returns>true if set full access successfull or false if nor</returns>
        private bool GrantFullAccessToFolder(string sFolder, SecurityIdentifier securityIdentifier)
        {
            if (string.IsNullOrEmpty(sFolder))
            {
                return false;
            }

            // A folder that does not exist yields false without any change.
            if (!System.IO.Directory.Exists(sFolder))
            {
                return false;
            }

            try
            {
                var dInfo = new System.IO.DirectoryInfo(sFolder);
                var dSecurity = dInfo.GetAccessControl();

                // Applies to the folder itself and is inherited by all files and subfolders.
                var fsAccessRule = new FileSystemAccessRule(securityIdentifier, FileSystemRights.FullControl, InheritanceFlags.ObjectInherit | InheritanceFlags.ContainerInherit, PropagationFlags.None, AccessControlType.Allow);

                // SetAccessRule replaces existing allow rules for the same SID instead of adding a
                // second rule.
                dSecurity.SetAccessRule(fsAccessRule);
                // The modified descriptor takes effect only once it is written back to the folder.
                dInfo.SetAccessControl(dSecurity);
            }
            catch (Exception)
            {
            }

            return true;
        }
    }
}
