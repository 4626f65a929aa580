/*
 * Turns on visual styles and runs the MUJALGOS window on the single-threaded apartment main
 * thread.
 */
using System;
using System.Windows.Forms;

namespace DiplomkaSelberix
{
    static class Program
    {
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.Run(new MUJALGOS());
        }
    }
}
