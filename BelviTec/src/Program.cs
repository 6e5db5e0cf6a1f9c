using System;
using System.Windows.Forms;

namespace BelviTec
{
    /// <summary>
    /// Starts the Windows Forms processing window on an STA thread.
    /// </summary>
    static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new BimProcessForm());
        }
    }
}
