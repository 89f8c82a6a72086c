using System;
using System.Windows.Forms;

namespace Fingerprint_Maintenance_Tool
{
	static class Program
    {
        public static FMTWorker FMTContext = null;

        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
		static void Main(string [] args)
		{
            // Makes resource lookups follow the regional culture rather than the installed UI
            // language.
            System.Threading.Thread.CurrentThread.CurrentUICulture = System.Threading.Thread.CurrentThread.CurrentCulture;
            Application.EnableVisualStyles();
			Application.SetCompatibleTextRenderingDefault(false);

            // default to interface window
            string RunType = "/INTERFACE";
            if (args.Length > 0)
            {
                // The first argument, upper-cased, picks the run type; other arguments are
                // ignored.
                RunType = args[0].ToUpperInvariant();
            }

            // create FMT context
            FMTContext = new FMTWorker();

            // open Splash screen first
            Application.Run(new Form2(RunType));
            // open Main once the Splash screen has closed
            Application.Run(new Form1(RunType));
		}
	}
}
