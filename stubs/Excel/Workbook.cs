// Stand-in for Microsoft Excel's automation objects Workbook, Sheets, Worksheet and Range (Microsoft.Office.Interop.Excel):
// a workbook held by ClosedXML, with the few members the program calls.
using System;
using ClosedXML.Excel;

namespace Microsoft.Office.Interop.Excel
{
    public enum XlFileFormat { xlOpenXMLWorkbook }
    public enum XlSaveAsAccessMode { xlNoChange }

    public class Workbook
    {
        private readonly Workbooks m_Owner;

        internal Workbook(Workbooks owner, XLWorkbook book)
        {
            m_Owner = owner;
            Book = book;
            Worksheets = new Sheets(this);
        }

        internal XLWorkbook Book { get; private set; }

        /// <summary>The worksheets, by name.</summary>
        public Sheets Worksheets { get; private set; }

        public PivotCaches PivotCaches()
        {
            return new PivotCaches(this);
        }

        /// <summary>Saves as .xlsx (format is xlOpenXMLWorkbook) at path; the other arguments are ignored.</summary>
        public void SaveAs(object path, object format, params object[] ignored)
        {
            Book.SaveAs(path.ToString());
        }

        /// <summary>Closes the workbook without saving it (saveChanges is false).</summary>
        public void Close(object saveChanges, params object[] ignored)
        {
            Book.Dispose();
            Book = null;
            m_Owner.m_Open.Remove(this);
        }
    }

    public class Sheets
    {
        private readonly Workbook m_Wbk;

        internal Sheets(Workbook wbk) { m_Wbk = wbk; }

        /// <summary>A Worksheet, by name.</summary>
        public object this[object index]
        {
            get
            {
                IXLWorksheet sheet;
                m_Wbk.Book.Worksheets.TryGetWorksheet(Convert.ToString(index), out sheet);
                if (sheet == null)
                    throw new ArgumentException("No worksheet " + index + " in the workbook.");
                return new Worksheet(sheet);
            }
        }
    }

    public class Worksheet
    {
        internal Worksheet(IXLWorksheet sheet)
        {
            Sheet = sheet;
        }

        internal IXLWorksheet Sheet { get; private set; }

        /// <summary>All cells of the sheet; Cells[row, column] is one of them.</summary>
        public Range Cells { get { return new Range(this, Sheet.Range(1, 1, XLHelper.MaxRowNumber, XLHelper.MaxColumnNumber)); } }
    }

    public class Range
    {
        internal Range(Worksheet sheet, IXLRange cells)
        {
            Worksheet = sheet;
            Cells = cells;
        }

        internal IXLRange Cells { get; private set; }
        public Worksheet Worksheet { get; private set; }

        /// <summary>The cell at 1-based row and column, relative to this range's top left: a Range.</summary>
        public object this[object row, object column]
        {
            get
            {
                IXLCell cell = Cells.Cell(Convert.ToInt32(row), Convert.ToInt32(column));
                return new Range(Worksheet, cell.AsRange());
            }
        }
    }
}
