// Stand-in for Microsoft Excel's pivot table automation objects PivotCaches, PivotCache, PivotTable, PivotFields
// and PivotField (Microsoft.Office.Interop.Excel): ClosedXML's pivot tables do the work.
using System;
using System.Linq;
using ClosedXML.Excel;

namespace Microsoft.Office.Interop.Excel
{
    public enum XlPivotTableSourceType { xlDatabase }
    public enum XlPivotFieldOrientation { xlHidden, xlRowField }

    public class PivotCaches
    {
        private readonly Workbook m_Wbk;

        internal PivotCaches(Workbook wbk) { m_Wbk = wbk; }

        /// <summary>A pivot cache of a list of cells: sourceData is a workbook name (e.g. "INS_PIVOT_DATA"),
        /// an address such as "Sheet1!A1:C10", or a Range.</summary>
        public PivotCache Create(XlPivotTableSourceType sourceType, object sourceData, object version = null)
        {
            IXLRange cells;
            if (sourceData is Range)
                cells = ((Range)sourceData).Cells;
            else
            {
                string source = Convert.ToString(sourceData);
                IXLDefinedName name;
                if (m_Wbk.Book.DefinedNames.TryGetValue(source, out name) && name.Ranges.Count == 1)
                    cells = name.Ranges.First();
                else
                    cells = m_Wbk.Book.Range(source);
                if (cells == null)
                    throw new ArgumentException("No cells named " + source + " in the workbook.");
            }
            return new PivotCache(m_Wbk.Book.PivotCaches.Add(cells));
        }
    }

    public class PivotCache
    {
        private readonly IXLPivotCache m_Cache;

        internal PivotCache(IXLPivotCache cache) { m_Cache = cache; }

        /// <summary>A pivot table of this cache whose top left cell is tableDestination (a Range).</summary>
        public PivotTable CreatePivotTable(object tableDestination, object tableName = null, object readData = null, object defaultVersion = null)
        {
            Range target = (Range)tableDestination;
            string name = (tableName == null || tableName == Type.Missing) ? "PivotTable" + (target.Worksheet.Sheet.PivotTables.Count() + 1)
                                                                         : tableName.ToString();
            return new PivotTable(target.Worksheet.Sheet.PivotTables.Add(name, target.Cells.FirstCell(), m_Cache));
        }
    }

    public class PivotTable
    {
        private readonly IXLPivotTable m_Table;

        internal PivotTable(IXLPivotTable table) { m_Table = table; }

        /// <summary>With no index (Type.Missing), the PivotFields; else the PivotField of that name or 1-based number.</summary>
        public object PivotFields(object index = null)
        {
            if (index == null || index == Type.Missing)
                return new PivotFields(m_Table);
            string[] names = m_Table.PivotCache.FieldNames.ToArray();
            string field = index is int ? ((int)index >= 1 && (int)index <= names.Length ? names[(int)index - 1] : null)
                                        : names.FirstOrDefault(n => string.Equals(n, Convert.ToString(index), StringComparison.OrdinalIgnoreCase));
            if (field == null)
                throw new ArgumentException("No pivot field " + index + ".");
            return new PivotField(m_Table, field);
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

        /// <summary>xlRowField puts the field on the rows, after the row fields it has already.</summary>
        public XlPivotFieldOrientation Orientation
        {
            get { return m_Table.RowLabels.Contains(Name) ? XlPivotFieldOrientation.xlRowField : XlPivotFieldOrientation.xlHidden; }
            set
            {
                if (value == Orientation)
                    return;
                if (value == XlPivotFieldOrientation.xlRowField)
                    m_Table.RowLabels.Add(Name);
                else
                    m_Table.RowLabels.Remove(Name);
            }
        }
    }
}
