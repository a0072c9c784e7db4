using System;
using System.Windows.Forms;

namespace CustomPaperSize
{
    static class Program
    {
        /// <summary>
        /// Starts the form for the default printer, or for the printer named by the one argument.
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            Application.Run(args.Length == 0 ? new Frm_PaperSizeControl() : new Frm_PaperSizeControl(args[0]));
        }
    }
}
