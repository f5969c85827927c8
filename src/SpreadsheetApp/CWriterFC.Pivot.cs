using System;

using Range = Microsoft.Office.Interop.Excel.Range;
using Workbook = Microsoft.Office.Interop.Excel.Workbook;
using Worksheet = Microsoft.Office.Interop.Excel.Worksheet;
using PivotCache = Microsoft.Office.Interop.Excel.PivotCache;
using PivotTable = Microsoft.Office.Interop.Excel.PivotTable;
using PivotFields = Microsoft.Office.Interop.Excel.PivotFields;
using PivotField = Microsoft.Office.Interop.Excel.PivotField;

namespace SpreadsheetApp
{
    /// <summary>
    /// This part of the WRITER builds, through Excel, the pivot table of the instrument data
    /// on the 'Instrumentation bulk items' worksheet.
    /// </summary>
    internal partial class CWriterFC
    {
        private const string INS_PIVOT_TABLE = "INS_PIVOT_TABLE";

        /// <summary>
        /// Opens the saved workbook in Excel and, on the 'Instrumentation bulk items' worksheet at row m_nPivotRow,
        /// column m_nPivotCol, builds a pivot table of the INS_PIVOT_DATA cells (the hidden Instrument_Scroll_Data sheet)
        /// with each of their columns as a row field. The workbook stays open: xl_Exit saves it and lets Excel go.
        /// </summary>
        private void CreatePivotTable(string strFile)
        {
            try
            {
                if (!IsExcelPresent() || !xl_Initialize())
                    return;

                Workbook xlWork = (Workbook)m_Wbk;
                Worksheet xlSheet = (Worksheet)xlWork.Worksheets["Instrumentation bulk items"];
                m_DefWSh = xlSheet;

                Range rgDest = (Range)xlSheet.Cells[m_nPivotRow, m_nPivotCol];
                PivotCache xlCache = xlWork.PivotCaches().Create(Microsoft.Office.Interop.Excel.XlPivotTableSourceType.xlDatabase,
                                                                 "INS_PIVOT_DATA", Type.Missing);
                PivotTable xlPivot = xlCache.CreatePivotTable(rgDest, INS_PIVOT_TABLE, Type.Missing, Type.Missing);

                PivotFields xlFields = (PivotFields)xlPivot.PivotFields(Type.Missing);
                for (int iField = 1; iField <= xlFields.Count; iField++)
                {
                    PivotField xlField = (PivotField)xlPivot.PivotFields(iField);
                    xlField.Orientation = Microsoft.Office.Interop.Excel.XlPivotFieldOrientation.xlRowField;
                }
            }
            catch (Exception eX)
            {
                m_Err.AddException(eX.Source, eX.Message);
            }
        }
    }
}
