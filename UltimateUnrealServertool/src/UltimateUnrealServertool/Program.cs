using System;
using System.Windows.Forms;

namespace UltimateUnrealServertool
{
    static class Program
    {
        /// <summary>
        /// Opens the Redirect window, or the Dependency window when the first argument is
        /// "dependency"; config.ini in the working folder is read before and written after.
        /// </summary>
        [STAThread]
        static void Main(String[] args)
        {
            IniConfiguration.Init();
            if (args.Length > 0 && args[0] == "dependency")
                Application.Run(new Dependency());
            else
                Application.Run(new RedirectForm());
            IniConfiguration.Destroy();
        }
    }
}
