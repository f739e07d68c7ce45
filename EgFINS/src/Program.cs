/*
 * Starts the Windows Forms application with a Form1 window as its main form; Main returns when
 * that window closes.
 */
namespace EgFINS
{
    using System;
    using System.Windows.Forms;

    static class Program
    {
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new Form1());
        }
    }
}
