/*
 * Wraps a help invoker whose lifetime runs as init, then any number of topic displays, then close.
 * The icon location is read from the current user's registry under a path built from the internal
 * version string, and the versioning constants supply the product name and versions passed at
 * init.
 */
using System;
using System.Windows.Forms;
using BelneLia.Interop.AspenIcarus.ICAPICOM;
using Microsoft.Win32;
using BelneLia.HtmlHelp.StrongNameInvoke;



namespace EEHTMLHelp
{

    internal class HelpVersioning
    {
        public const string EE_APP_EXTERNAL_VERSION = "V12.0";
        public const string EE_APP_INTERNAL_VERSION = "40.0";

        public const string EE_ACCE_APP_NAME = "Aspen Capital Cost Estimator";
        public const string EE_AICE_APP_NAME = "Aspen In-Plant Cost Estimator";
        public const string EE_APEA_APP_NAME = "Aspen Process Economic Analyzer";

    }

    internal class EEHelp
    {
        /// <summary>
        /// Closing sets this to null, after which every method returns at once, so an instance
        /// cannot be initialised again.
        /// </summary>
        HtmlHelpStrongNameInvoker htmlHelpMan = new HtmlHelpStrongNameInvoker();

        public void InitHTMLHelp(string strFileName)
        {
            if (htmlHelpMan == null)
                return;

            string strHelpIconLoc = String.Empty;
             
            string strAppCompListRegKey;
            // Both {0} placeholders take the internal version, giving Software\BelneLia\Aspen
            // Icarus Products\40.0\Kbase 40.0\InstallDir.
            strAppCompListRegKey = String.Format(@"Software\BelneLia\Aspen Icarus Products\{0}\Kbase {0}\InstallDir",
                              HelpVersioning.EE_APP_INTERNAL_VERSION);

            Microsoft.Win32.RegistryKey appCompKey = Registry.CurrentUser.OpenSubKey(strAppCompListRegKey, true);

            // If the key is absent the invoker is never initialised, while a missing
            // HtmlHelpExtractor value leaves the icon location null rather than empty.
            if (appCompKey != null)
            {
                try
                {
                    strHelpIconLoc = (String)appCompKey.GetValue("HtmlHelpExtractor");
                    appCompKey.Close();
                    appCompKey = null;
                }
                catch (Exception)
                {
                }

                htmlHelpMan.HtmlHelpInitWrap(HelpVersioning.EE_ACCE_APP_NAME, HelpVersioning.EE_APP_EXTERNAL_VERSION, 
                    HelpVersioning.EE_APP_INTERNAL_VERSION, strFileName, HelpVersioning.EE_ACCE_APP_NAME, 
                    strHelpIconLoc, false);
            }
        }

        public void CloseHTMLHelp()
        {
            if (htmlHelpMan == null)
                return;

            htmlHelpMan.HtmlHelpCloseWrap();            
            htmlHelpMan = null;

        }

        public void DisplayHTMLHelp(string strHelpTopic)
        {
            if (htmlHelpMan == null)
                return;

            htmlHelpMan.HtmlHelpDisplayTopicWrap(strHelpTopic);
        }


    }
}
