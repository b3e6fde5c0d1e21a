/*
 * Start of the test application: reads the settings from the application's own config file and runs
 * the main window.
 */
using System;
using System.Windows.Forms;

namespace Testovaci_aplikace_diplomka
{
    static class Program
    {
        [STAThread]
        static void Main()
        {
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new MainForm(new Tools.Settings(Application.ExecutablePath + ".config")));
        }
    }
}
