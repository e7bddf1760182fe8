using System;
using System.IO;
using WatermarkHelper;
using Xunit;

// The tests share the program's folder, the environment and the screen.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace WatermarkTests
{
    /// <summary>
    /// Starts and ends each test with no settings file and no logo in the program's folder, and
    /// gives it a temporary folder of its own for the log and the user's folder.
    /// </summary>
    public abstract class ProgramFolderTest : IDisposable
    {
        protected readonly string TempFolder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());

        protected ProgramFolderTest()
        {
            this.Clean();
            Directory.CreateDirectory(this.TempFolder);
            Environment.SetEnvironmentVariable("PUBLIC", this.TempFolder);
            // Mono's application-data folder follows XDG_CONFIG_HOME.
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(this.TempFolder, "config"));
        }

        public virtual void Dispose()
        {
            this.Clean();
            Directory.Delete(this.TempFolder, true);
        }

        private void Clean()
        {
            Helper.IsUserTempMode = false;
            File.Delete(Path.Combine(Helper.AppliactionDirectory, Helper.ConfigFileName));
            File.Delete(Path.Combine(Helper.AppliactionDirectory, "Logo.png"));
        }
    }
}
