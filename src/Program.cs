using System;
using System.Windows.Forms;

namespace LDSymbolic
{
    static class Program
    {
        /// <summary>
        /// Opens the window. "sN ab" on the command line runs batch job a of b in Form1_Load.
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new Form1(args));
        }
    }
}
