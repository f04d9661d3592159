using System;
using System.Windows.Forms;

namespace SZ_alerts
{
    static class Program
    {
        /// <summary>
        /// Entry point: creates the main form and runs it.
        /// </summary>
        [STAThread]
        static void Main()
        {
            Application.Run(new Form1());
        }
    }
}
