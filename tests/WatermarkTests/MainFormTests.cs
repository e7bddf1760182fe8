/*
 * Drives MainForm's system-event handlers through reflection and follows the overlay windows it
 * opens and closes through Application.OpenForms. The host is built per test, and Dispose closes
 * any overlays left before disposing it and cleaning the program folder.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Microsoft.Win32;
using RendaRa;
using WatermarkInRDP;
using Xunit;

namespace WatermarkTests
{
    public class MainFormTests : ProgramFolderTest
    {
        private MainForm host;

        public MainFormTests()
        {
            this.host = new MainForm();
        }

        public override void Dispose()
        {
            foreach (Form1 overlay in Overlays())
            {
                overlay.Close();
            }
            this.host.Dispose();
            base.Dispose();
        }

        private static Form1[] Overlays()
        {
            // A snapshot, so closing the forms does not change the collection being walked.
            return Application.OpenForms.OfType<Form1>().ToArray();
        }

        /// <summary>
        /// Calls the handler that MainForm subscribed, as SystemEvents would; under Mono it raises neither event.
        /// </summary>
        private void Raise(string handler, EventArgs e)
        {
            // The handler is a private instance method found by name, called with a null sender.
            typeof(MainForm).GetMethod(handler, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(this.host, new object[] { null, e });
        }

        private void SwitchSession(SessionSwitchReason reason)
        {
            this.Raise("SystemEvents_SessionSwitch", new SessionSwitchEventArgs(reason));
        }

        [Fact]
        public void SessionChangesOpenAndCloseTheOverlay()
        {
            // Building MainForm already shows one overlay.
            Form1 overlay = Overlays().Single();
            Assert.True(overlay.Visible);

            this.SwitchSession(SessionSwitchReason.RemoteConnect);
            // A remote connect replaces the overlay with a new window.
            Assert.NotSame(overlay, Overlays().Single());
            // A console disconnect closes it, a console connect opens one again and a logoff
            // closes it.
            this.SwitchSession(SessionSwitchReason.ConsoleDisconnect);
            Assert.Empty(Overlays());
            this.SwitchSession(SessionSwitchReason.ConsoleConnect);
            Assert.Single(Overlays());
            this.SwitchSession(SessionSwitchReason.SessionLogoff);
            Assert.Empty(Overlays());
        }

        [Fact]
        public void DisplayChangeRebuildsTheOverlayOnlyForAnotherScreenSize()
        {
            Form1 overlay = Overlays().Single();
            this.Raise("SystemEvents_DisplaySettingsChanged", EventArgs.Empty);
            // The same screen size keeps the existing overlay.
            Assert.Same(overlay, Overlays().Single());

            FieldInfo screenWidth = typeof(MainForm).GetField("screenWidth", BindingFlags.NonPublic | BindingFlags.Instance);
            // A stored width of 640 makes the next change look like a new screen size, so the
            // handler rebuilds the overlay and stores the real width.
            screenWidth.SetValue(this.host, 640);
            this.Raise("SystemEvents_DisplaySettingsChanged", EventArgs.Empty);
            Assert.NotSame(overlay, Overlays().Single());
            Assert.Equal(Screen.PrimaryScreen.Bounds.Width, screenWidth.GetValue(this.host));
        }
    }
}
