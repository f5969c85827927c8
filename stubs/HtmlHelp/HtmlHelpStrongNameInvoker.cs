// Stand-in for the maker's help viewer (BelneLia.HtmlHelp), which can't be had here:
// it shows each topic it is asked to display as a line on standard output.
using System;

namespace BelneLia.HtmlHelp.StrongNameInvoke
{
    public class HtmlHelpStrongNameInvoker
    {
        public void HtmlHelpInitWrap(string appName, string externalVersion, string internalVersion, string helpFile,
                                     string title, string iconLocation, bool showIcon)
        {
            Console.WriteLine("Help: init " + helpFile);
        }

        public void HtmlHelpDisplayTopicWrap(string topic)
        {
            Console.WriteLine("Help: " + topic);
        }

        public void HtmlHelpCloseWrap()
        {
            Console.WriteLine("Help: close");
        }
    }
}
