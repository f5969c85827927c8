// Stand-in for Microsoft Excel's automation objects Application and Workbooks (Microsoft.Office.Interop.Excel),
// which need Excel itself and can't be had here: an "Excel" that opens workbooks with ClosedXML, never shows a window.
using System.Collections.Generic;
using ClosedXML.Excel;

namespace Microsoft.Office.Interop.Excel
{
    public class Application
    {
        public Application()
        {
            Workbooks = new Workbooks();
        }

        public Workbooks Workbooks { get; private set; }
        public bool Visible { get; set; }
        public bool DisplayAlerts { get; set; }

        /// <summary>Ends this "Excel": closes the workbooks still open, without saving them.</summary>
        public void Quit()
        {
            foreach (Workbook wbk in new List<Workbook>(Workbooks.m_Open))
                wbk.Close(false);
        }
    }

    public class Workbooks
    {
        internal readonly List<Workbook> m_Open = new List<Workbook>();

        public int Count { get { return m_Open.Count; } }

        /// <summary>Opens the .xlsx file at path; the other arguments (Type.Missing) are ignored.</summary>
        public Workbook Open(string path, params object[] ignored)
        {
            Workbook wbk = new Workbook(this, new XLWorkbook(path));
            m_Open.Add(wbk);
            return wbk;
        }
    }
}
