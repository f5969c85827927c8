namespace SpreadsheetApp
{
    /// <summary>
    /// A component of the spreadsheet, found by its user tag.
    /// </summary>
    internal class CObject
    {
        public string Area { get; set; }
        public string ItemDesc { get; set; }
        public string ObjectName { get; set; }
        public string Model { get; set; }

        public void Clear()
        {
            Area = null;
            ItemDesc = null;
            ObjectName = null;
            Model = null;
        }
    }

    /// <summary>
    /// An area of the project.
    /// </summary>
    internal class CAreaObject
    {
        public string ObjectName { get; set; }
        public string DisplayName { get; set; }
        public string ReportGroupName { get; set; }
        public int ReportGroupNumber { get; set; }
        public string AreaType { get; set; }
    }
}
