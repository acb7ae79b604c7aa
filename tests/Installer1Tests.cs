using System.Collections;
using System.Configuration.Install;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace InstallHelper.Tests
{
    /// <summary>
    /// Tests of <see cref="Installer1"/> run as Mono's installutil runs it; both use the DLL's folder.
    /// </summary>
    public class Installer1Tests
    {
        private static readonly string Folder = Path.GetDirectoryName(typeof(Installer1).Assembly.Location);

        private static readonly string SetupFile = Path.Combine(Folder, "AccessDatabaseEngine.exe");

        /// <summary>
        /// After install the engine setup is started quietly and deleted once it exits.
        /// </summary>
        [Fact]
        public void AfterInstallStartsTheEngineSetupAndDeletesIt()
        {
            var log = Path.Combine(Folder, "AccessDatabaseEngine.log");
            File.Delete(log);
            File.Copy(Path.Combine(Folder, "..", "..", "..", "..", "stubs", "AccessDatabaseEngine.exe"), SetupFile, true);

            var shown = RunAsInstallUtil();

            for (var i = 0; i < 50 && File.Exists(SetupFile); i++)
            {
                Thread.Sleep(100);
            }

            Assert.Null(shown);
            Assert.Equal("AccessDatabaseEngine /quiet", File.ReadAllText(log).Trim());
            Assert.False(File.Exists(SetupFile));
        }

        /// <summary>
        /// A missing engine setup shows an error box and does not stop the setup.
        /// </summary>
        [Fact]
        public void AfterInstallWithoutTheEngineSetupShowsAnErrorBox()
        {
            File.Delete(SetupFile);

            var shown = RunAsInstallUtil();

            Assert.EndsWith("Access dirver Installer", shown);
        }

        /// <summary>
        /// Calls Install, then the protected OnAfterInstall on the same state, as Mono's installutil does,
        /// closing any box that comes up meanwhile.
        /// </summary>
        /// <returns>The title of the box closed, or null.</returns>
        private static string RunAsInstallUtil()
        {
            string shown = null;
            var timer = new System.Windows.Forms.Timer { Interval = 200 };
            timer.Tick += (sender, e) =>
            {
                var box = Application.OpenForms.Cast<Form>().FirstOrDefault(f => !string.IsNullOrEmpty(f.Text));
                if (box != null)
                {
                    shown = box.Text;
                    box.Close();
                }
            };
            timer.Start();

            using (var installer = new Installer1())
            {
                var state = new Hashtable();
                installer.Install(state);
                typeof(Installer).GetMethod("OnAfterInstall", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(installer, new object[] { state });
            }

            timer.Dispose();
            return shown;
        }
    }
}
