/*
 * Static helpers for the UI: running an action on the WPF dispatcher thread, opening a URL or file
 * through the shell, and logging errors with an optional message box and thrown exception.
 */
using Serilog;
using System;
using System.Diagnostics;
using System.Reflection;
using System.Windows;

namespace belsaLin
{
    internal class Utilities
    {
        public static void RunOnUIThread(Action action)
        {
            if (Application.Current == null)
            {
                throw new InvalidOperationException("No current application.");
            }
         
            var dispatcher = Application.Current.Dispatcher;

            // On the UI thread the action runs inline. Otherwise, Invoke blocks the calling thread
            // until the action has finished on the UI thread.
            if (dispatcher.CheckAccess())
            {
                action();
            }
            else
            {
                dispatcher.Invoke(action);
            }
        }

        

        public static void OpenLink(string url)
        {
            if (string.IsNullOrEmpty(url)) 
            {
                Log.Warning("can not open unset link (null or \"\")");
                return; 
            }
            try
            {
                // With UseShellExecute, the system's default handler opens the URL or file.
                Process.Start(new ProcessStartInfo { FileName = url, UseShellExecute = true });
            }
            catch (Exception)
            {
                ErrorReport("open link " + url + " has failed");
            }
        }

        #region error reports
        public static void ErrorReport(string msg, bool showMessage = false, bool throwException = false)
        {
            Log.Error(msg);
            if (showMessage)
            {
                string caption = Assembly.GetExecutingAssembly().GetName().Name + " Error!";
                MessageBox.Show(msg, caption);
            }
            // MessageBox.Show is modal, so the exception is thrown only after the user has closed
            // the box.
            if (throwException) throw new Exception(msg);
        }

        public static void ExceptionReport(string msg, Exception ex)
        {
            Log.Error("EXCEPTION: " + msg + ": " + ex.Message);
            // The first entry holds only the exception message. This second one adds the full
            // exception text with its stack trace.
            Log.Error($"EXCEPTION: {msg}: {ex}");
        }
        #endregion
    }
}
