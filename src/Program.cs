using System;
using System.Windows.Forms;
using MyNRDesigner.Forms;

namespace MyNRDesigner
{
    public class Program
    {
        [STAThread]
        public static void Main(string[] args)
        {
            Application.ThreadException += new System.Threading.ThreadExceptionEventHandler(ThreadException);
			//----- Load xp visual styles
			try
			{
				// Visual styles are only switched on for NT-family Windows, major version 5 or
				// later. Any failure is ignored so that start-up continues.
				if (Environment.OSVersion.Platform == PlatformID.Win32NT && Environment.OSVersion.Version.Major >= 5)
				{
					Application.EnableVisualStyles();
					Application.DoEvents();
				}
			}
			catch{}
   
            MainForm formMain = new MainForm();

            if (args.Length > 0)
            {
                formMain.FileName = args[0];
            }

            // The handler attached earlier shows UI-thread exceptions to the user,
            // and the loop keeps running after such an error.
            Application.Run(formMain);
        }

        private static void ThreadException (object sender, System.Threading.ThreadExceptionEventArgs e)
        {
            MessageBox.Show(e.Exception.Message, "Unattended Error!", MessageBoxButtons.OK, MessageBoxIcon.Error);
        }
    }
}
