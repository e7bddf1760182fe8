/*
 * Checks Helper against the real program folder and the temporary folder from ProgramFolderTest:
 * settings written encrypted and read back in either form, default settings with the logo, the
 * per-user copy, the stored password, the ciphers, the log's stamping and rotation, start at
 * logon, the service status and the expansion of image paths. Each test starts with no settings
 * file, so reads create defaults unless the test writes its own first.
 */
using System;
using System.IO;
using System.Linq;
using System.ServiceProcess;
using System.Text.RegularExpressions;
using Microsoft.Win32;
using WatermarkHelper;
using Xunit;

namespace WatermarkTests
{
    public class HelperTests : ProgramFolderTest
    {
        private Helper helper = new Helper();

        [Fact]
        public void SettingsAreWrittenEncryptedAndReadBackEncryptedOrPlain()
        {
            // Values that differ from the defaults, so the read-back proves the fields were
            // stored, not rebuilt.
            WatermarkSettings settings = new WatermarkSettings() { Width = 321, ContentAlignment = ContentAlignment.MiddleCenter, TextInfo = new TextProperties() { WatermarkText = "Secret" } };
            this.helper.WriteSettingInFile(settings);

            // The text must not appear in plain form in the file.
            Assert.DoesNotContain("Secret", File.ReadAllText(Helper.GetConfigFilePath));
            WatermarkSettings read = this.helper.ReadSettingFromFile();
            Assert.Equal(321, read.Width);
            Assert.Equal(ContentAlignment.MiddleCenter, read.ContentAlignment);
            Assert.Equal("Secret", read.TextInfo.WatermarkText);

            // Overwrites the file with plain serialized settings; reading must still accept them.
            File.WriteAllText(Helper.GetConfigFilePath, this.helper.SerializeObject(settings));
            Assert.Equal("Secret", this.helper.ReadSettingFromFile().TextInfo.WatermarkText);
        }

        [Fact]
        public void MissingSettingsAreWrittenAsDefaultsWithTheLogo()
        {
            // No settings file exists here, so this read creates the defaults.
            WatermarkSettings settings = this.helper.ReadSettingFromFile();

            Assert.Equal(ContentAlignment.BottomRight, settings.ContentAlignment);
            Assert.Equal("Welnetor Confidential", settings.TextInfo.WatermarkText);
            Assert.Equal(Path.Combine(Helper.AppliactionDirectory, "Logo.png"), settings.WatermarkImagePath);
            Assert.True(File.Exists(settings.WatermarkImagePath));
            // A second read returns the same token, so an existing file is read, not rewritten
            // with fresh defaults.
            Assert.Equal(settings.LastUpdatedToken, this.helper.ReadSettingFromFile().LastUpdatedToken);
        }

        [Fact]
        public void PerUserModeCopiesTheProgramSettingsToTheUsersFolder()
        {
            // Written to the program folder, since per-user mode is off.
            this.helper.WriteSettingInFile(new WatermarkSettings() { Width = 123 });

            // In per-user mode the settings come from the user's folder under XDG_CONFIG_HOME;
            // with none there, the program folder's file is copied over.
            Helper.IsUserTempMode = true;
            Assert.Equal(123, this.helper.ReadSettingFromFile().Width);
            Assert.True(File.Exists(Path.Combine(this.TempFolder, "config", Helper.ApplicationName, Helper.ConfigFileName)));
        }

        [Fact]
        public void PasswordIsReadAndChangedInTheSettings()
        {
            // A new Helper reads the changed value, so the change is stored, not kept in memory.
            Assert.Equal(Helper.DefaultPassword, this.helper.Password);
            this.helper.Password = "changed";
            Assert.Equal("changed", new Helper().Password);
        }

        [Fact]
        public void CipherRoundTripsAndHashes()
        {
            Assert.Equal("Watermark", CipherEncryptionHelper.Decrypt(CipherEncryptionHelper.Encrypt("Watermark")));
#pragma warning disable CS0618 // the legacy cipher is still a job
            Assert.Equal("Watermark", CipherEncryptionHelper.OldDecrypt(CipherEncryptionHelper.OldEncrypt("Watermark")));
#pragma warning restore CS0618
            // A fixed expected digest, in upper-case hex.
            Assert.Equal("BA7816BF8F01CFEA414140DE5DAE2223B00361A396177A9CB410FF61F20015AD", CipherEncryptionHelper.GetHash("abc"));
            // Decrypt takes hex input, so text that is not hex throws.
            Assert.ThrowsAny<Exception>(() => CipherEncryptionHelper.Decrypt("not hex!"));
        }

        [Fact]
        public void LogIsStampedAndMovedAsideWhenFull()
        {
            // The log goes under PUBLIC, which ProgramFolderTest points at the temporary folder.
            string logFolder = Path.Combine(this.TempFolder, Helper.ApplicationName);
            this.helper.WriteLog("first line");
            string line = File.ReadAllLines(Path.Combine(logFolder, "Log.txt")).Single();
            // Each line is a bracketed stamp, the user name in brackets, then the message.
            Assert.Matches(@"^\[.+\] \[" + Regex.Escape(Helper.GetCurrentUserName()) + @"\] first line$", line);

            // Six old logs and a full one: the full one is moved aside and the two oldest go.
            for (int i = 0; i < 6; i++)
            {
                // The names differ only in their last digit, so sorting puts the oldest first.
                File.WriteAllText(Path.Combine(logFolder, "Log2000010100000" + i + ".txt"), string.Empty);
            }
            // Enough characters for the log to count as full.
            File.WriteAllText(Path.Combine(logFolder, "Log.txt"), new string('x', 524380));
            this.helper.WriteLog("last line");

            string[] logs = Directory.GetFiles(logFolder).Select(Path.GetFileName).OrderBy(x => x).ToArray();
            // Five files remain: the four newest old logs and one more that ends with the new
            // line.
            Assert.Equal(new[] { "Log20000101000002.txt", "Log20000101000003.txt", "Log20000101000004.txt", "Log20000101000005.txt" }, logs.Take(4));
            Assert.Equal(5, logs.Length);
            Assert.EndsWith("last line" + Environment.NewLine, File.ReadAllText(Path.Combine(logFolder, logs[4])));
        }

        [Fact]
        public void StartAtLogonIsAddedAndTakenOut()
        {
            const string runKey = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Run";
            // Windows always has the Run key; Mono's registry has it only once something creates it.
            bool created = Registry.CurrentUser.OpenSubKey(runKey) == null;
            if (created)
            {
                // Without the Run key, setting the start at logon throws.
                Assert.ThrowsAny<Exception>(() => this.helper.SetStartupForCurrentUsers(true, true));
                Registry.CurrentUser.CreateSubKey(runKey).Close();
            }
            try
            {
                this.helper.SetStartupForCurrentUsers(true, true);
                using (RegistryKey key = Registry.CurrentUser.OpenSubKey(runKey))
                {
                    // The value is named after the program file and holds its path.
                    Assert.Equal(this.helper.GetEXEPath, key.GetValue(Helper.ApplicationEXEName));
                }
                this.helper.SetStartupForCurrentUsers(false, true);
                using (RegistryKey key = Registry.CurrentUser.OpenSubKey(runKey))
                {
                    // Taking it out deletes the value.
                    Assert.Null(key.GetValue(Helper.ApplicationEXEName));
                }
            }
            finally
            {
                if (created)
                    Registry.CurrentUser.DeleteSubKey(runKey);
            }
        }

        [Fact]
        public void ServiceIsStoppedAndFailsToStartWhenItCannotBeReached()
        {
            // A service that cannot be reached reports Stopped instead of throwing, while starting
            // it throws.
            Assert.Equal(ServiceControllerStatus.Stopped, new ServiceManager().GetServiceStatus());
            Assert.ThrowsAny<Exception>(() => new ServiceManager().StartService());
        }

        [Fact]
        public void ImagePathExpandsTempAndEnvironmentVariables()
        {
            string appData = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
            // %temp% maps to the application-data folder, and the backslash is kept as written.
            Assert.Equal(appData + "\\Logo.png", Helper.GetImagePath("%temp%\\Logo.png"));
            // Any environment variable in the path is expanded, not only %temp%.
            Environment.SetEnvironmentVariable("WATERMARK_IMAGES", this.TempFolder);
            Assert.Equal(Path.Combine(this.TempFolder, "Logo.png"), Helper.GetImagePath(Path.Combine("%WATERMARK_IMAGES%", "Logo.png")));
        }
    }
}
