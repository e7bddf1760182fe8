/*
 * Starts the watermark app: a first argument containing '1' turns on Helper's user temp mode,
 * other running instances with the same process name in this session are killed, and then Form1
 * runs; failures are logged through Helper.WriteException rather than thrown.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Windows.Forms;
using WatermarkHelper;

namespace WatermarkInRDP
{
    static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            try
            {
                // Any '1' anywhere in the first argument matches, so "1" and "10" both switch the
                // mode on.
                if (args != null && args.Any() && args[0].Contains('1'))
                {
                    Helper.IsUserTempMode = true;
                }
            }
            catch
            {

            }

            try
            {
                var currentProcess = Process.GetCurrentProcess();
                if (Process.GetProcessesByName(currentProcess.ProcessName).Count() > 1)
                {
                    foreach (var p in Process.GetProcessesByName(currentProcess.ProcessName))
                    {
                        try
                        {
                            // Skipping its own Id keeps the process from killing itself, and
                            // instances in other sessions keep running, so each session keeps one
                            // copy.
                            if (p.Id != currentProcess.Id && currentProcess.SessionId == p.SessionId)
                            {
                                p.Kill();
                            }
                        }
                        catch (Exception ex)
                        {
                            // A failed kill is logged and the loop goes on to the next process.
                            var helper = new Helper();
                            helper.WriteException("Exception in closing existing application", ex);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                var helper = new Helper();
                helper.WriteException("Exception in main program", ex);
            }

            try
            {
                Application.EnableVisualStyles();
                Application.SetCompatibleTextRenderingDefault(false);
                Application.Run(new Form1());
            }
            catch (Exception ex)
            {
                var helper = new Helper();
                helper.WriteException("Exception in main program", ex);
            }
        }
    }
}
