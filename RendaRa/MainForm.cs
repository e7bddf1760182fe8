/*
 * Keeps an invisible, borderless, topmost host form whose job is to open and close a second form
 * of type WatermarkInRDP.Form1 as the session changes. The constructor records the primary screen
 * size, configures its own window, subscribes to session-switch notices and opens the second form.
 * Session connects reopen it, and console disconnect and logoff close it. Remote disconnect and
 * lock only stop display-change notices until an unlock restores them. ShowDialog is the one place
 * that replaces the second form, and it also switches display-change notices on or off to match.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Microsoft.Win32;

namespace RendaRa
{
    public partial class MainForm : Form
    {
        /// <summary>
        /// The current second form; it is null until the first ShowDialog(true), and the field
        /// still holds the form after a close because ShowDialog only closes it.
        /// </summary>
        WatermarkInRDP.Form1 form;
        private WatermarkHelper.Helper helper = new WatermarkHelper.Helper();
        /// <summary>
        /// The last primary screen size seen; DisplaySettingsChanged compares the new bounds
        /// against it and then updates it.
        /// </summary>
        int screenWidth;
        int screenHeight;
        private bool mSubscribed;

        public MainForm()
        {
            screenWidth = Screen.PrimaryScreen.Bounds.Width;
            screenHeight = Screen.PrimaryScreen.Bounds.Height;
            InitializeComponent();
            this.Opacity = 0;
            this.SuspendLayout();
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            /* Subscribet session status changed notification */
            SystemEvents.SessionSwitch += new SessionSwitchEventHandler(SystemEvents_SessionSwitch);
            // Reading Handle here creates the window handle early, so the screen lookup and the
            // transparency call below have a window to work on.
            Rectangle r = Screen.FromHandle(this.Handle).WorkingArea;
            r.Location = new Point(0, 0);
            this.MaximizedBounds = r;
            this.ControlBox = false;
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Opacity = 0;
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.TopMost = true;
            WatermarkInRDP.WindowsServices.SetWindowExTransparent(this.Handle);
            this.TopMost = true;
            this.TransparencyKey = this.BackColor;
            this.AllowTransparency = true;
            this.ResumeLayout(false);
            // This overload of ShowDialog takes a bool, so it is not the modal Form method; it
            // returns as soon as the second form is opened.
            this.ShowDialog(true);
        }
        /*Tangkap event change session log*/
        void SystemEvents_SessionSwitch(object sender, SessionSwitchEventArgs e)
        {
            if (e.Reason == SessionSwitchReason.ConsoleConnect)
            {
                this.helper.WriteLog("Session changed:" + e.Reason.ToString());
                this.ShowDialog(true);
            }
            else if(e.Reason == SessionSwitchReason.ConsoleDisconnect)
            {
                this.ShowDialog(false);
            }
            else if (e.Reason == SessionSwitchReason.RemoteConnect)
            {
                this.helper.WriteLog("Session changed:" + e.Reason.ToString());
                this.ShowDialog(true);
            }
            else if (e.Reason == SessionSwitchReason.RemoteDisconnect)
            {
                // Remote disconnect and lock leave the second form open and only stop
                // display-change notices.
                Subscribe(false);
            }
            else if (e.Reason == SessionSwitchReason.SessionLock)
            {
                Subscribe(false);
            }
            else if (e.Reason == SessionSwitchReason.SessionLogoff)
            {
                Subscribe(false);
                this.ShowDialog(false);
            }
            else if (e.Reason == SessionSwitchReason.SessionLogon)
            {
            }
            else if (e.Reason == SessionSwitchReason.SessionRemoteControl)
            {
            }
            else if (e.Reason == SessionSwitchReason.SessionUnlock)
            {
                //Subscribt event display change when this session is active
                Subscribe(true);
            }
        }

        /// <summary>
        /// mSubscribed guards the add, so repeated enables attach the handler only once. Removal
        /// builds a new delegate, which still matches the one that was added because delegates
        /// compare by target and method.
        /// </summary>
        void Subscribe(bool enabled)
        {
            if (!enabled)
            {
                SystemEvents.DisplaySettingsChanged -= new EventHandler(SystemEvents_DisplaySettingsChanged);
            }
            else
            {
                if(!mSubscribed)
                    SystemEvents.DisplaySettingsChanged += new EventHandler(SystemEvents_DisplaySettingsChanged);
            }
            mSubscribed = enabled;
        }

        private void SystemEvents_DisplaySettingsChanged(object sender, EventArgs e)
        {
            // Only a new screen size needs a new overlay; it covers the screen as it was built.
            Rectangle bounds = Screen.PrimaryScreen.Bounds;
            // For example, a change from 1920x1080 to 2560x1440 reopens the second form, while a
            // change that keeps the size, such as colour depth, does nothing.
            if (bounds.Width != screenWidth || bounds.Height != screenHeight)
            {
                screenWidth = bounds.Width;
                screenHeight = bounds.Height;
                this.ShowDialog(true);
            }
        }
        /*Method berguna untuk manage apakah menampikan watermark formlain disaat citrix session yg tidak active */
        public void ShowDialog(bool isShow)
        {
            this.helper.WriteLog("ShowDialog");
            // Display-change notices follow the overlay: a call that only closes it stops them.
            this.Subscribe(isShow);
            // Closing first means that repeated ShowDialog(true) calls leave only the newest
            // second form open.
            if (form != null)
            {
                form.Close();
            }
            if (isShow == true)
            {
                form = new WatermarkInRDP.Form1();
                this.form.Show();
            }
        }
    }
}
