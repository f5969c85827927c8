using System;
using System.Linq;

namespace SpreadsheetApp
{
    /// <summary>
    /// Indexes of frozen columns B-F of a component worksheet, in FRZ_COLS_NAMES.
    /// </summary>
    internal enum EAttribCols
    {
        /// <summary>
        /// Each value is an index into FRZ_COLS_NAMES: 2 is "ParentArea" and 4 is "ObjectName", so
        /// reordering that array shifts them.
        /// </summary>
        eArea = 2,
        eDescription = 4        // the Object Name column: the writer fills it with the object's own name
    }

    /// <summary>
    /// Index of frozen column C of an installation bulk worksheet, in FRZ_INST_COLS_NAMES.
    /// </summary>
    internal enum EInstAttribCols
    {
        /// <summary>
        /// 1 is "CpUserTag" in FRZ_INST_COLS_NAMES.
        /// </summary>
        eParentCompUsertag = 1
    }

    /// <summary>
    /// Names of the frozen columns of the worksheets and of the slots that hold text.
    /// </summary>
    internal static class CConstants
    {
        // component worksheets: "DO NOT DELETE COLUMNS A-F"
        public static readonly String[] FRZ_COLS = new String[] { "Action", "Item Description", "Area", "User Tag", "Object Name" };
        /// <summary>
        /// This runs parallel to FRZ_COLS: entry n is the slot of header n, so the two arrays must
        /// change together, as must the pairs below.
        /// </summary>
        public static readonly String[] FRZ_COLS_NAMES = new String[] { "Action", "CpItemDescription", "ParentArea", "CpUserTag", "ObjectName" };

        // AREAS worksheet
        public static readonly String[] FRZ_AREA_COLS = new String[] { "Action", "Area Title", "Report Group Title", "Object Name" };
        public static readonly String[] FRZ_AREA_COLS_NAMES = new String[] { "Action", "ArAreaSubAreaTitle", "ArReportGroupTitle", "ObjectName" };

        // installation bulk worksheets: "DO NOT DELETE COLUMNS A-C"
        public static readonly String[] FRZ_INST_COLS = new String[] { "Action", "User Tag" };
        public static readonly String[] FRZ_INST_COLS_NAMES = new String[] { "Action", "CpUserTag" };

        /// <summary>
        /// This holds every slot of the frozen-column name arrays except "Action".
        /// </summary>
        private static readonly String[] TEXT_SLOTS = new String[] { "CpItemDescription", "CpUserTag", "ParentArea",
                                                                     "ArAreaSubAreaTitle", "ArReportGroupTitle", "ObjectName" };

        // the text of these slots stays text, it never becomes a number
        public static bool IsTextSlot(String strSlotName)
        {
            // Case is ignored, and a null name matches nothing and gives false.
            return TEXT_SLOTS.Contains(strSlotName, StringComparer.OrdinalIgnoreCase);
        }
    }
}
