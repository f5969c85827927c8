// Stand-in for Microsoft Excel's pivot table automation objects PivotCaches, PivotCache, PivotTable, PivotFields
// and PivotField (Microsoft.Office.Interop.Excel): ClosedXML's pivot tables do the work.
using System;
using System.Linq;
using ClosedXML.Excel;

namespace Microsoft.Office.Interop.Excel
{
    public enum XlPivotTableSourceType { xlDatabase }
    public enum XlPivotFieldOrientation { xlRowField }

    public class PivotCaches
    {
        private readonly Workbook m_Wbk;

        internal PivotCaches(Workbook wbk) { m_Wbk = wbk; }

        /// <summary>A pivot cache of a list of cells: sourceData is a workbook name of one range (e.g. "INS_PIVOT_DATA").</summary>
        public PivotCache Create(XlPivotTableSourceType sourceType, object sourceData, object version = null)
        {
            IXLRange cells = m_Wbk.Book.DefinedName(Convert.ToString(sourceData)).Ranges.First();
            return new PivotCache(m_Wbk.Book.PivotCaches.Add(cells));
        }
    }

    public class PivotCache
    {
        private readonly IXLPivotCache m_Cache;

        internal PivotCache(IXLPivotCache cache) { m_Cache = cache; }

        /// <summary>A pivot table tableName of this cache whose top left cell is tableDestination (a Range).</summary>
        public PivotTable CreatePivotTable(object tableDestination, object tableName = null, object readData = null, object defaultVersion = null)
        {
            Range target = (Range)tableDestination;
            return new PivotTable(target.Worksheet.Sheet.PivotTables.Add(tableName.ToString(), target.Cells.FirstCell(), m_Cache));
        }
    }

    public class PivotTable
    {
        private readonly IXLPivotTable m_Table;

        internal PivotTable(IXLPivotTable table) { m_Table = table; }

        /// <summary>With no index (Type.Missing), the PivotFields; else the PivotField of that 1-based number.</summary>
        public object PivotFields(object index = null)
        {
            if (index == null || index == Type.Missing)
                return new PivotFields(m_Table);
            return new PivotField(m_Table, m_Table.PivotCache.FieldNames.ElementAt((int)index - 1));
        }
    }

    public class PivotFields
    {
        private readonly IXLPivotTable m_Table;

        internal PivotFields(IXLPivotTable table) { m_Table = table; }

        public int Count { get { return m_Table.PivotCache.FieldNames.Count; } }
    }

    public class PivotField
    {
        private readonly IXLPivotTable m_Table;

        internal PivotField(IXLPivotTable table, string name)
        {
            m_Table = table;
            Name = name;
        }

        public string Name { get; private set; }

        /// <summary>Set to xlRowField: puts the field on the rows, after the row fields it has already.</summary>
        public XlPivotFieldOrientation Orientation
        {
            set { m_Table.RowLabels.Add(Name); }
        }
    }
}
