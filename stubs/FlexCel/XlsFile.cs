// Stands in for FlexCel.XlsAdapter.XlsFile of TMS FlexCel: an .xlsx workbook that
// CWriterFC builds and CReader reads back.  Only the members those two files use are
// here; the work is handed on to ClosedXML.  Rows, columns and sheets count from 1.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using ClosedXML.Excel;
using FlexCel.Core;

namespace FlexCel.XlsAdapter
{
    public class XlsFile : ExcelFile
    {
        // An R1C1 cell reference: RC[-2], R[1]C, R5C3 ...
        private static readonly Regex R1C1Ref = new Regex(@"\G[Rr](\[-?\d+\]|\d+)?[Cc](\[-?\d+\]|\d+)?");

        private XLWorkbook m_Book;
        private IXLWorksheet m_Sheet;                       // the active sheet
        private string m_FileName = string.Empty;
        private TFlxFont m_DefaultFont = new TFlxFont();
        private readonly List<TFlxFormat> m_Formats = new List<TFlxFormat>();

        public XlsFile() : this(false)
        {
        }

        public XlsFile(bool allowOverwritingFiles)
        {
            AllowOverwritingFiles = allowOverwritingFiles;
            FormulaReferenceStyle = TReferenceStyle.A1;
        }

        #region File

        /// <summary>Save may replace a file already there.</summary>
        public bool AllowOverwritingFiles { get; set; }

        /// <summary>Kept for the callers; nothing is checked.</summary>
        public bool OptionsCheckCompatibility { get; set; }

        /// <summary>How the formulas handed in (data validations) write references.</summary>
        public TReferenceStyle FormulaReferenceStyle { get; set; }

        /// <summary>The saved file opens showing R1C1 references.</summary>
        public bool OptionsR1C1 { get; set; }

        /// <summary>The file last opened or saved; "" for a new workbook.</summary>
        public string ActiveFileName { get { return m_FileName; } }

        public void NewFile(int sheetCount, TExcelFileFormat fileFormat)
        {
            m_Book = new XLWorkbook();
            for (int i = 1; i <= Math.Max(1, sheetCount); i++)
                m_Book.Worksheets.Add("Sheet" + i);
            Started(string.Empty);
        }

        public void Open(string fileName)
        {
            using (FileStream file = File.OpenRead(fileName))
                m_Book = Load(file);
            Started(fileName);
        }

        public void Open(Stream stream)
        {
            if (stream == null)
                throw new ArgumentNullException("stream");
            m_Book = Load(stream);
            Started(string.Empty);
        }

        private static XLWorkbook Load(Stream stream)
        {
            MemoryStream copy = new MemoryStream();
            stream.CopyTo(copy);
            copy.Position = 0;
            return new XLWorkbook(copy);
        }

        public void Save(string fileName)
        {
            if (!AllowOverwritingFiles && File.Exists(fileName))
                throw new IOException("File " + fileName + " already exists.");

            m_Book.ReferenceStyle = OptionsR1C1 ? XLReferenceStyle.R1C1 : XLReferenceStyle.A1;

            // The active sheet is the one the file opens on, if a spreadsheet program may show it.
            IXLWorksheet shown = m_Sheet;
            if (shown.Visibility != XLWorksheetVisibility.Visible)
                shown = m_Book.Worksheets.FirstOrDefault(ws => ws.Visibility == XLWorksheetVisibility.Visible) ?? m_Sheet;
            foreach (IXLWorksheet ws in m_Book.Worksheets)
            {
                ws.TabActive = ws == shown;
                ws.TabSelected = ws == shown;
            }

            m_Book.SaveAs(fileName);
            m_FileName = fileName;
        }

        private void Started(string fileName)
        {
            m_FileName = fileName;
            m_Sheet = m_Book.Worksheets.FirstOrDefault(ws => ws.TabActive) ?? m_Book.Worksheet(1);
            OptionsR1C1 = m_Book.ReferenceStyle == XLReferenceStyle.R1C1;
            m_DefaultFont = new TFlxFont();
            m_Formats.Clear();
            m_Formats.Add(GetStyle(GetBuiltInStyleName(TBuiltInStyle.Normal, 0), true));
        }

        #endregion

        #region Sheets

        public int SheetCount { get { return m_Book.Worksheets.Count; } }

        public override int ActiveSheet
        {
            get { return m_Sheet.Position; }
            set { m_Sheet = m_Book.Worksheet(value); }
        }

        public override string ActiveSheetByName
        {
            get { return m_Sheet.Name; }
            set
            {
                // a workbook without that sheet keeps its active sheet: CReader learns from
                // GetSheetIndex("AREAS", true) that it did not make the workbook
                int index = GetSheetIndex(value, false);
                if (index > 0)
                    m_Sheet = m_Book.Worksheet(index);
            }
        }

        /// <summary>Name of the active sheet.</summary>
        public string SheetName
        {
            get { return m_Sheet.Name; }
            set { m_Sheet.Name = value; }
        }

        /// <summary>Shows or hides the active sheet.</summary>
        public TXlsSheetVisible SheetVisible
        {
            set { m_Sheet.Visibility = value == TXlsSheetVisible.Visible ? XLWorksheetVisibility.Visible : XLWorksheetVisibility.Hidden; }
        }

        public int GetSheetIndex(string sheetName)
        {
            return GetSheetIndex(sheetName, true);
        }

        /// <summary>Index of a sheet; a missing one throws, or gives -1 without throwOnMissing.</summary>
        public int GetSheetIndex(string sheetName, bool throwOnMissing)
        {
            IXLWorksheet ws;
            if (m_Book.Worksheets.TryGetWorksheet(sheetName, out ws))
                return ws.Position;
            if (throwOnMissing)
                throw new ArgumentException("There is no sheet named \"" + sheetName + "\".");
            return -1;
        }

        public string GetSheetName(int sheetIndex)
        {
            return m_Book.Worksheet(sheetIndex).Name;
        }

        /// <summary>
        /// Inserts count empty sheets before the sheet beforeSheet (SheetCount + 1 appends).
        /// sourceSheet is 0 (copying from nothing) and is not used.
        /// </summary>
        public void InsertAndCopySheets(int sourceSheet, int beforeSheet, int count)
        {
            for (int i = 0; i < count; i++)
            {
                int n = 1;
                while (m_Book.Worksheets.Contains("Sheet" + n))
                    n++;
                m_Book.Worksheets.Add("Sheet" + n, beforeSheet + i);
            }
        }

        #endregion

        #region Cells

        /// <summary>Stores the text (callers give a string) as it is: it stays text, also where it reads as a number.</summary>
        public override void SetCellValue(int row, int col, object value)
        {
            IXLCell cell = m_Sheet.Cell(row, col);
            if (value == null || ((string)value).Length == 0)
                cell.Value = Blank.Value;
            else
                cell.Value = (string)value;
        }

        /// <summary>
        /// Stores text as a spreadsheet program would when it is typed in: a number where
        /// the text is one (unless the cell is formatted as text, "@"), else the text.
        /// </summary>
        public override void SetCellFromString(int row, int col, string text)
        {
            IXLCell cell = m_Sheet.Cell(row, col);
            double number;
            if (string.IsNullOrEmpty(text))
                cell.Value = Blank.Value;
            else if (double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out number)
                     && cell.Style.NumberFormat.NumberFormatId != 49 && cell.Style.NumberFormat.Format != "@")
                cell.Value = number;
            else
                cell.Value = text;
        }

        /// <summary>A double for a number, a string for text, a bool, or null where empty.</summary>
        public override object GetCellValue(int row, int col)
        {
            return ValueOf(m_Sheet, row, col);
        }

        /// <summary>As GetCellValue; formats are not kept by index, so xf is set to 0.</summary>
        public object GetCellValue(int row, int col, ref int xf)
        {
            xf = 0;
            return ValueOf(m_Sheet, row, col);
        }

        public object GetCellValue(int sheet, int row, int col, ref int xf)
        {
            xf = 0;
            return ValueOf(m_Book.Worksheet(sheet), row, col);
        }

        /// <summary>The cell as it shows ("" where empty).</summary>
        public TRichString GetStringFromCell(int row, int col)
        {
            object value = ValueOf(m_Sheet, row, col);
            if (value == null || value is string)
                return new TRichString((string)value);
            return new TRichString(m_Sheet.Cell(row, col).GetFormattedString(CultureInfo.CurrentCulture));
        }

        /// <summary>
        /// The first cell of the active sheet, row by row, whose whole value equals value,
        /// ignoring case; null if none does.  range and start (null) and the four options
        /// are accepted and not used.
        /// </summary>
        public TCellAddress Find(object value, TXlsCellRange range, TCellAddress start,
                                 bool option1, bool option2, bool option3, bool option4)
        {
            string wanted = Invariant(value);
            IEnumerable<IXLCell> cells = m_Sheet.CellsUsed(XLCellsUsedOptions.Contents)
                .OrderBy(c => c.Address.RowNumber).ThenBy(c => c.Address.ColumnNumber);
            foreach (IXLCell cell in cells)
            {
                int row = cell.Address.RowNumber, col = cell.Address.ColumnNumber;
                object found = ValueOf(m_Sheet, row, col);
                if (found != null && string.Equals(Invariant(found), wanted, StringComparison.OrdinalIgnoreCase))
                    return new TCellAddress(row, col);
            }
            return null;
        }

        /// <summary>The last row holding a value on a sheet (0 when it has none).</summary>
        public int GetRowCount(int sheet)
        {
            IXLRow row = m_Book.Worksheet(sheet).LastRowUsed(XLCellsUsedOptions.Contents);
            return row == null ? 0 : row.RowNumber();
        }

        /// <summary>The last column holding a value on a sheet (0 when it has none).</summary>
        public int GetColCount(int sheet)
        {
            IXLColumn col = m_Book.Worksheet(sheet).LastColumnUsed(XLCellsUsedOptions.Contents);
            return col == null ? 0 : col.ColumnNumber();
        }

        /// <summary>GetColCount of the active sheet.</summary>
        public int ColCount { get { return GetColCount(ActiveSheet); } }

        /// <summary>
        /// Copies the cells of source (sheet sourceSheet of sourceFile) count times, one
        /// copy under the other, onto the active sheet from (destRow, destCol), without
        /// moving cells already there.
        /// </summary>
        public void InsertAndCopyRange(TXlsCellRange source, int destRow, int destCol, int count,
                                       TFlxInsertMode insertMode, TRangeCopyMode copyMode,
                                       XlsFile sourceFile, int sourceSheet)
        {
            IXLRange from = Range(sourceFile.m_Book.Worksheet(sourceSheet), source.Top, source.Left, source.Bottom, source.Right);
            for (int i = 0; i < count; i++)
                m_Sheet.Cell(destRow + i * source.RowCount, destCol).CopyFrom(from);
        }

        private static object ValueOf(IXLWorksheet ws, int row, int col)
        {
            IXLCell cell = ws.Cell(row, col);
            XLCellValue value = cell.HasFormula ? cell.CachedValue : cell.Value;
            switch (value.Type)
            {
                case XLDataType.Blank:
                    return null;
                case XLDataType.Boolean:
                    return value.GetBoolean();
                case XLDataType.Number:
                    return value.GetNumber();
                case XLDataType.DateTime:
                    return value.GetDateTime().ToOADate();
                case XLDataType.TimeSpan:
                    return value.GetTimeSpan().TotalDays;
                case XLDataType.Text:
                    string text = value.GetText();
                    return text.Length == 0 ? null : text;
                default:
                    return value.ToString(CultureInfo.InvariantCulture);
            }
        }

        private static string Invariant(object value)
        {
            return Convert.ToString(value, CultureInfo.InvariantCulture);
        }

        #endregion

        #region Names

        /// <summary>Defines a name, replacing one of the same name and scope.</summary>
        public void SetNamedRange(TXlsNamedRange range)
        {
            string name = range.Name;
            string refersTo = "'" + GetSheetName(range.SheetIndex).Replace("'", "''") + "'!"
                              + Range(m_Book.Worksheet(range.SheetIndex), range.Top, range.Left, range.Bottom, range.Right)
                                  .RangeAddress.ToStringFixed(XLReferenceStyle.A1);
            IXLDefinedNames names = range.NameSheetIndex == 0 ? m_Book.DefinedNames : m_Book.Worksheet(range.NameSheetIndex).DefinedNames;
            if (names.Contains(name))
                names.Delete(name);
            names.Add(name, refersTo);
        }

        /// <summary>
        /// The name as defined for sheet (or, failing that, workbook-wide), with the cells
        /// it covers now; null where it is not defined or covers no cells.
        /// </summary>
        public TXlsNamedRange GetNamedRange(string name, int sheet)
        {
            int scope;
            IXLDefinedName defined = LookUpName(name, sheet, out scope);
            IXLRange range = defined == null ? null : defined.Ranges.FirstOrDefault();
            if (range == null)
                return null;
            IXLRangeAddress a = range.RangeAddress;
            return new TXlsNamedRange(name, scope, range.Worksheet.Position,
                                      a.FirstAddress.RowNumber, a.FirstAddress.ColumnNumber,
                                      a.LastAddress.RowNumber, a.LastAddress.ColumnNumber, 0);
        }

        /// <summary>A number (from 1) for the name, as GetNamedRange finds it; -1 where undefined.</summary>
        public int FindNamedRange(string name, int sheet)
        {
            int scope;
            IXLDefinedName defined = LookUpName(name, sheet, out scope);
            if (defined == null)
                return -1;
            IXLDefinedNames names = scope == 0 ? m_Book.DefinedNames : m_Book.Worksheet(scope).DefinedNames;
            return names.TakeWhile(n => n != defined).Count() + 1;
        }

        private IXLDefinedName LookUpName(string name, int sheet, out int scope)
        {
            IXLDefinedName defined;
            scope = sheet;
            if (sheet > 0 && sheet <= SheetCount && m_Book.Worksheet(sheet).DefinedNames.TryGetValue(name, out defined))
                return defined;
            scope = 0;
            if (m_Book.DefinedNames.TryGetValue(name, out defined))
                return defined;
            return null;
        }

        #endregion

        #region Data validation, comments, links

        public void AddDataValidation(TXlsCellRange range, TDataValidationInfo info)
        {
            IXLRange cells = Range(m_Sheet, range.Top, range.Left, range.Bottom, range.Right);
            int top = cells.RangeAddress.FirstAddress.RowNumber, left = cells.RangeAddress.FirstAddress.ColumnNumber;
            string first = FormulaInFile(info.FirstFormula, top, left);
            string second = FormulaInFile(info.SecondFormula, top, left);

            IXLDataValidation dv = cells.CreateDataValidation();
            switch (info.ValidationType)
            {
                case TDataValidationDataType.List:
                    dv.List(first, info.InCellDropDown);
                    break;
                case TDataValidationDataType.Decimal:
                    SetCondition(dv.Decimal, info.Condition, first, second);
                    break;
                case TDataValidationDataType.TextLength:
                    SetCondition(dv.TextLength, info.Condition, first, second);
                    break;
            }
            dv.IgnoreBlanks = info.IgnoreEmptyCells;
            dv.ShowErrorMessage = info.ShowErrorBox;
            dv.ShowInputMessage = info.ShowInputBox;
            dv.ErrorStyle = XLErrorStyle.Stop;
            dv.ErrorTitle = info.ErrorBoxCaption ?? string.Empty;
            dv.ErrorMessage = info.ErrorBoxText ?? string.Empty;
        }

        private static void SetCondition(IXLValidationCriteria criteria, TDataValidationConditionType condition, string first, string second)
        {
            switch (condition)
            {
                case TDataValidationConditionType.Between:
                    criteria.Between(first, second);
                    break;
                case TDataValidationConditionType.GreaterThanOrEqualTo:
                    criteria.EqualOrGreaterThan(first);
                    break;
                case TDataValidationConditionType.LessThanOrEqualTo:
                    criteria.EqualOrLessThan(first);
                    break;
            }
        }

        /// <summary>
        /// A formula as the file holds it: without its "=", and in A1 style.  While
        /// FormulaReferenceStyle is R1C1, each R1C1 cell reference (outside quotes) is
        /// turned into A1 counting from (row, col): RC[-2] at D11 is B11, R5C3 is $C$5.
        /// </summary>
        private string FormulaInFile(string formula, int row, int col)
        {
            if (string.IsNullOrEmpty(formula))
                return string.Empty;
            string text = formula.StartsWith("=") ? formula.Substring(1) : formula;
            if (FormulaReferenceStyle != TReferenceStyle.R1C1)
                return text;

            StringBuilder sb = new StringBuilder(text.Length);
            int i = 0;
            while (i < text.Length)
            {
                char ch = text[i];
                if (ch == '"' || ch == '\'')
                {
                    int end = text.IndexOf(ch, i + 1);
                    end = end < 0 ? text.Length : end + 1;
                    sb.Append(text, i, end - i);
                    i = end;
                    continue;
                }
                Match m = (i == 0 || !IsNameChar(text[i - 1])) ? R1C1Ref.Match(text, i) : null;
                int after = m != null && m.Success ? i + m.Length : -1;
                if (after > 0 && (after == text.Length || (!IsNameChar(text[after]) && text[after] != '(')))
                {
                    sb.Append(A1Part(m.Groups[2].Value, col, true)).Append(A1Part(m.Groups[1].Value, row, false));
                    i = after;
                    continue;
                }
                sb.Append(ch);
                i++;
            }
            return sb.ToString();
        }

        // One half of an R1C1 reference ("", "[-2]" or "5") as A1 ("D", "B" or "$E").
        private static string A1Part(string part, int origin, bool isColumn)
        {
            bool absolute = part.Length > 0 && part[0] != '[';
            int n = part.Length == 0 ? origin
                  : absolute ? int.Parse(part, CultureInfo.InvariantCulture)
                  : origin + int.Parse(part.Trim('[', ']'), CultureInfo.InvariantCulture);
            string s = isColumn ? XLHelper.GetColumnLetterFromNumber(n) : n.ToString(CultureInfo.InvariantCulture);
            return absolute ? "$" + s : s;
        }

        private static bool IsNameChar(char ch)
        {
            return char.IsLetterOrDigit(ch) || ch == '_' || ch == '.' || ch == '?' || ch == '\\' || ch == '$';
        }

        /// <summary>A hidden comment, its box placed and sized by the anchor.</summary>
        public void SetComment(int row, int col, TRichString text, string author, TImageProperties properties)
        {
            IXLCell cell = m_Sheet.Cell(row, col);
            IXLComment comment = cell.CreateComment();
            comment.AddText(text == null ? string.Empty : text.Value);
            comment.Author = author ?? string.Empty;
            comment.Visible = false;

            TClientAnchor a = properties == null ? null : properties.Anchor;
            if (a != null)
            {
                comment.Position.SetRow(a.Row1).SetColumn(a.Col1);
                comment.Position.RowOffset = 0;
                comment.Position.ColumnOffset = 0;
                // Widths count in 7.5 points, heights in points: a column of 48 and a row of 15 points.
                comment.Style.Size.Width = Math.Max(1, a.Col2 - a.Col1) * 48 / 7.5;
                comment.Style.Size.Height = Math.Max(1, a.Row2 - a.Row1) * 15;
                comment.Style.Properties.Positioning = XLDrawingAnchor.Absolute;
            }
        }

        /// <summary>Puts the link on each cell of range.</summary>
        public void AddHyperLink(TXlsCellRange range, THyperLink link)
        {
            foreach (IXLCell cell in Range(m_Sheet, range.Top, range.Left, range.Bottom, range.Right).Cells())
                cell.SetHyperlink(new XLHyperlink(link.TextMark, link.Description ?? string.Empty));
        }

        #endregion

        #region Formats

        /// <summary>The font of the Normal style.</summary>
        public TFlxFont GetDefaultFontNormalStyle { get { return m_DefaultFont.Clone(); } }

        /// <summary>Font 0 is the Normal style's: it is also given to every sheet.</summary>
        public void SetFont(int fontIndex, TFlxFont font)
        {
            if (fontIndex != 0)
                throw new NotSupportedException("Only font 0 is set.");
            m_DefaultFont = font.Clone();
            m_Book.Style.Font.FontName = font.Name;
            m_Book.Style.Font.FontSize = font.Size20 / 20.0;
            foreach (IXLWorksheet ws in m_Book.Worksheets)
            {
                ws.Style.Font.FontName = font.Name;
                ws.Style.Font.FontSize = font.Size20 / 20.0;
            }
        }

        public string GetBuiltInStyleName(TBuiltInStyle style, int level)
        {
            switch (style)
            {
                case TBuiltInStyle.Hyperlink: return "Hyperlink";
                case TBuiltInStyle.Heading2: return "Heading 2";
                case TBuiltInStyle.Heading4: return "Heading 4";
                default: return "Normal";
            }
        }

        /// <summary>A new copy of a built-in style, to change and AddFormat.</summary>
        public TFlxFormat GetStyle(string name, bool asFormat)
        {
            TFlxFormat f = new TFlxFormat();
            f.Font = m_DefaultFont.Clone();
            switch (name)
            {
                case "Normal":
                    break;
                case "Hyperlink":
                    f.Font.Color = TExcelColor.FromArgb(0x0563C1);
                    f.Font.Underline = true;
                    break;
                case "Heading 2":
                    f.Font.Size20 = 260;
                    f.Font.Style = TFlxFontStyles.Bold;
                    f.Font.Color = TExcelColor.FromArgb(0x44546A);
                    break;
                case "Heading 4":
                    f.Font.Style = TFlxFontStyles.Bold;
                    f.Font.Color = TExcelColor.FromArgb(0x44546A);
                    break;
                default:
                    throw new ArgumentException("There is no style named \"" + name + "\".");
            }
            return f;
        }

        /// <summary>Keeps a copy of the format and gives its index for SetCellFormat and SetRowFormat.</summary>
        public int AddFormat(TFlxFormat format)
        {
            m_Formats.Add(format.Clone());
            return m_Formats.Count - 1;
        }

        public void SetCellFormat(int row1, int col1, int row2, int col2, int xf)
        {
            ApplyFormat(Range(m_Sheet, row1, col1, row2, col2).Style, m_Formats[xf]);
        }

        public void SetRowFormat(int row, int xf)
        {
            ApplyFormat(m_Sheet.Row(row).Style, m_Formats[xf]);
        }

        // Sets every part of the style, so the format replaces what the cells had.
        private static void ApplyFormat(IXLStyle style, TFlxFormat f)
        {
            style.Font.FontName = f.Font.Name;
            style.Font.FontSize = f.Font.Size20 / 20.0;
            style.Font.Bold = (f.Font.Style & TFlxFontStyles.Bold) != 0;
            style.Font.Underline = f.Font.Underline ? XLFontUnderlineValues.Single : XLFontUnderlineValues.None;
            style.Font.FontColor = Color(f.Font.Color);

            XLBorderStyleValues border = f.Borders.Style == TFlxBorderStyle.Thin ? XLBorderStyleValues.Thin : XLBorderStyleValues.None;
            XLColor borderColor = Color(f.Borders.Color);
            style.Border.LeftBorder = border;
            style.Border.RightBorder = border;
            style.Border.TopBorder = border;
            style.Border.BottomBorder = border;
            style.Border.LeftBorderColor = borderColor;
            style.Border.RightBorderColor = borderColor;
            style.Border.TopBorderColor = borderColor;
            style.Border.BottomBorderColor = borderColor;

            if (f.FillPattern.Pattern == TFlxPatternStyle.Solid)
                style.Fill.BackgroundColor = Color(f.FillPattern.FgColor);
            else
                style.Fill.PatternType = XLFillPatternValues.None;

            style.Alignment.Horizontal = f.HAlignment == THFlxAlignment.left ? XLAlignmentHorizontalValues.Left : XLAlignmentHorizontalValues.General;
            style.Alignment.Vertical = f.VAlignment == TVFlxAlignment.top ? XLAlignmentVerticalValues.Top : XLAlignmentVerticalValues.Bottom;
            style.Alignment.Indent = f.Indent;
            style.Alignment.WrapText = f.WrapText;

            if (f.Format == "@")
                style.NumberFormat.NumberFormatId = 49;
            else
                style.NumberFormat.NumberFormatId = 0;
        }

        private static XLColor Color(TExcelColor c)
        {
            return XLColor.FromArgb(255, (c.Rgb >> 16) & 0xFF, (c.Rgb >> 8) & 0xFF, c.Rgb & 0xFF);
        }

        #endregion

        #region Layout

        /// <summary>Hides the row; hidden is true.</summary>
        public void SetRowHidden(int row, bool hidden)
        {
            m_Sheet.Row(row).Hide();
        }

        /// <summary>Hides the column; hidden is true.</summary>
        public void SetColHidden(int col, bool hidden)
        {
            m_Sheet.Column(col).Hide();
        }

        /// <summary>width in 1/256 of a character.</summary>
        public void SetColWidth(int col, int width)
        {
            m_Sheet.Column(col).Width = width / 256.0;
        }

        /// <summary>
        /// Fits the columns col1..col2 to what they hold, then widens them by adjustment
        /// (1.1 is 10% more).  The option is accepted and not used.
        /// </summary>
        public void AutofitCol(int col1, int col2, bool option, float adjustment)
        {
            for (int col = col1; col <= col2; col++)
            {
                IXLColumn column = m_Sheet.Column(col);
                column.AdjustToContents();
                column.Width = column.Width * adjustment;
            }
        }

        public void MergeCells(int row1, int col1, int row2, int col2)
        {
            Range(m_Sheet, row1, col1, row2, col2).Merge();
        }

        /// <summary>Freezes the rows above and the columns left of cell.</summary>
        public void FreezePanes(TCellAddress cell)
        {
            m_Sheet.SheetView.Freeze(Math.Max(0, cell.Row - 1), Math.Max(0, cell.Col - 1));
        }

        /// <summary>A filter on the header cells (row, col1..col2).</summary>
        public void SetAutoFilter(int row, int col1, int col2)
        {
            Range(m_Sheet, row, col1, row, col2).SetAutoFilter();
        }

        #endregion

        // A range given by two corners in any order; row or column 0 (as in an empty list's
        // rows 1..0) is taken as 1.
        private static IXLRange Range(IXLWorksheet ws, int row1, int col1, int row2, int col2)
        {
            return ws.Range(Math.Max(1, Math.Min(row1, row2)), Math.Max(1, Math.Min(col1, col2)),
                            Math.Max(1, Math.Max(row1, row2)), Math.Max(1, Math.Max(col1, col2)));
        }
    }
}
