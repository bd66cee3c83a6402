/*
 * Runs the main configuration window with visual styles on an STA thread until the window closes.
 */
using System;

namespace Intuit.Spc.Esd.WinClient.Application.ConfigUX
{
    static class Program
    {
        [STAThread]
        static void Main()
        {
            System.Windows.Forms.Application.EnableVisualStyles();
            System.Windows.Forms.Application.Run(new MainForm());
        }
    }
}
