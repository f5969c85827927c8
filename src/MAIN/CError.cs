/*
 * Keeps three in-memory DataTables: errors and warnings share the five columns built by
 * CreateTable, and exceptions have two. Each Add method appends a row and then bumps that table's
 * public counter. DataSource builds a fresh DataSet from copies of the three tables, so rows added
 * later do not reach a set already handed out.
 */
using System.Data;

namespace SpreadsheetApp
{
    /// <summary>
    /// The errors, warnings and exceptions of an export or import, shown on the Errors/Exceptions tab.
    /// </summary>
    internal class CError
    {
        private DataTable m_Errors;
        private DataTable m_Warnings;
        private DataTable m_Exceptions;

        /// <summary>
        /// These public fields match the row counts only while rows are added through the Add
        /// methods; writing to them directly lets them drift.
        /// </summary>
        public int ErrorCount;
        public int WarningCount;
        public int ExceptionCount;

        public CError()
        {
            m_Errors = CreateTable("Errors", "Error Message");
            m_Warnings = CreateTable("Warnings", "Warning Message");
            m_Exceptions = new DataTable("Exceptions");
            m_Exceptions.Columns.Add("Source");
            m_Exceptions.Columns.Add("Exception");
        }

        private static DataTable CreateTable(string strName, string strMessageCol)
        {
            DataTable table = new DataTable(strName);
            table.Columns.Add("Item Description");
            table.Columns.Add("Model");
            table.Columns.Add("Area");
            table.Columns.Add("User Tag");
            table.Columns.Add(strMessageCol);
            return table;
        }

        public void AddError(string strItemDesc, string strModel, string strArea, string strUserTag, string strMessage)
        {
            // Rows.Add fills columns by position, so the arguments must keep CreateTable's column
            // order, with the message going last.
            m_Errors.Rows.Add(strItemDesc, strModel, strArea, strUserTag, strMessage);
            ErrorCount++;
        }

        public void AddWarning(string strItemDesc, string strModel, string strArea, string strUserTag, string strMessage)
        {
            m_Warnings.Rows.Add(strItemDesc, strModel, strArea, strUserTag, strMessage);
            WarningCount++;
        }

        public void AddException(string strSource, string strMessage)
        {
            m_Exceptions.Rows.Add(strSource, strMessage);
            ExceptionCount++;
        }

        // hands the errors, warnings and exceptions, in this order, to the Errors/Exceptions tab
        public void DataSource(ref DataSet ds)
        {
            // ds is replaced rather than filled, so any DataSet the caller held in it is dropped.
            ds = new DataSet();
            ds.Tables.Add(m_Errors.Copy());
            ds.Tables.Add(m_Warnings.Copy());
            ds.Tables.Add(m_Exceptions.Copy());
        }
    }
}
