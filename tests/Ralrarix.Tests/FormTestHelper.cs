using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;

namespace Ralrarix.Tests
{
    /// <summary>
    /// What the form drivers of the two programs share: an X display (Xvfb when DISPLAY is unset) and closing
    /// (and recording) the message boxes of the calling thread.
    /// </summary>
    internal static class FormTestHelper
    {
        static Process _xvfb;

        public static void EnsureDisplay()
        {
            if (!string.IsNullOrEmpty(Environment.GetEnvironmentVariable("DISPLAY")) || _xvfb != null)
            {
                return;
            }
            Random random = new Random();
            int no = 50 + random.Next(400);
            while (File.Exists("/tmp/.X11-unix/X" + no) || File.Exists("/tmp/.X" + no + "-lock"))
            {
                no = 50 + random.Next(400);
            }
            _xvfb = Process.Start(new ProcessStartInfo("Xvfb", ":" + no + " -nolisten tcp -terminate -screen 0 1280x800x24") { UseShellExecute = false });
            for (int i = 0; i < 100 && !File.Exists("/tmp/.X11-unix/X" + no); i++)
            {
                Thread.Sleep(100);
            }
            Environment.SetEnvironmentVariable("DISPLAY", ":" + no);
            AppDomain.CurrentDomain.ProcessExit += delegate { try { _xvfb.Kill(); } catch { } };
        }

        public static void CloseMessageBoxes(List<string> messages)
        {
            List<Form> forms = new List<Form>();
            foreach (Form f in Application.OpenForms)
            {
                forms.Add(f);
            }
            foreach (Form f in forms)
            {
                FieldInfo text = f.GetType().GetField("msgbox_text", BindingFlags.Instance | BindingFlags.NonPublic);
                // only the message boxes of this thread (other tests may run forms on other threads)
                if (text != null && f.Visible && !f.InvokeRequired)
                {
                    messages.Add((string)text.GetValue(f));
                    f.Close();
                }
            }
        }
    }
}
