/*
 * Starts the main form only when the first nine command-line arguments exist and are not blank;
 * otherwise Main returns without showing a window.
 */
using System;
using System.Windows.Forms;

namespace SpreadsheetApp
{
    internal static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main(string[] args)       
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            if (ParseCommandLine(args) == true)
            {
                Application.Run(new MainForm(args));
            }
            else
            {
                Application.Exit();
            }
           
        }
        
        static bool ParseCommandLine(string[] args)
        {
            int expectedNumberArgs = 9;
            if (args.Length < expectedNumberArgs)
                return false;
            
            bool retvalue = true;
            // Only the first nine arguments are checked, so any extra ones pass through unchecked;
            // for example, a fifth argument of "  " trims to empty and fails the whole check.
            for (int nCount = 0; nCount < expectedNumberArgs; nCount++)                
            {
                if (args[nCount].Trim().Length > 0)
                    continue;
                else{
                    retvalue = false;
                    break;
                }
            }
            return retvalue;
        }
    }
}
