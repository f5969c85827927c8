// Stands in for FlexCel.Core of TMS FlexCel: the ranges, addresses, formats, colours,
// validations, links and anchors that CWriterFC and CReader hand to an XlsFile, and the
// ExcelFile base class.  Only the members those two files use are here.
// Rows, columns and sheets count from 1.
using System;

namespace FlexCel.Core
{
    public enum TExcelFileFormat { v2010 }

    public enum TReferenceStyle { A1, R1C1 }

    public enum TXlsSheetVisible { Visible, Hidden }

    public enum TBuiltInStyle { Normal, Hyperlink, Heading2, Heading4 }

    [Flags]
    public enum TFlxFontStyles { None = 0, Bold = 1 }

    public enum TFlxBorderStyle { None, Thin }

    public enum TFlxPatternStyle { None, Solid }

    public enum THFlxAlignment { general, left }

    public enum TVFlxAlignment { bottom, top }

    public enum TDataValidationDataType { AnyValue, List, Decimal, TextLength }

    public enum TDataValidationConditionType { Between, GreaterThanOrEqualTo, LessThanOrEqualTo }

    public enum TDataValidationIcon { Stop }

    public enum THyperLinkType { CurrentWorkbook }

    public enum TFlxAnchorType { DontMoveAndDontResize }

    public enum TFlxInsertMode { NoneDown }

    public enum TRangeCopyMode { All }

    /// <summary>
    /// A block of cells: Top, Left, Bottom, Right.
    /// </summary>
    public class TXlsCellRange
    {
        public TXlsCellRange(int top, int left, int bottom, int right)
        {
            Top = top;
            Left = left;
            Bottom = bottom;
            Right = right;
        }

        /// <summary>
        /// From an A1 address such as "A5:A10" or "B3".
        /// </summary>
        public TXlsCellRange(string address)
        {
            string[] parts = address.Split(':');
            ParseCell(parts[0], out int top, out int left);
            int bottom = top, right = left;
            if (parts.Length > 1)
                ParseCell(parts[1], out bottom, out right);
            Top = top;
            Left = left;
            Bottom = bottom;
            Right = right;
        }

        public int Top { get; set; }
        public int Left { get; set; }
        public int Bottom { get; set; }
        public int Right { get; set; }

        public int RowCount { get { return Bottom - Top + 1; } }
        public int ColCount { get { return Right - Left + 1; } }

        private static void ParseCell(string cell, out int row, out int col)
        {
            row = 0;
            col = 0;
            foreach (char ch in cell.Trim().ToUpperInvariant())
            {
                if (ch >= 'A' && ch <= 'Z')
                    col = col * 26 + (ch - 'A' + 1);
                else
                    row = row * 10 + (ch - '0');
            }
        }
    }

    /// <summary>
    /// A defined name.  NameSheetIndex is 0 for a workbook-wide name, else the sheet the
    /// name belongs to; SheetIndex is the sheet the cells are on.
    /// </summary>
    public class TXlsNamedRange : TXlsCellRange
    {
        public TXlsNamedRange(string name, int nameSheetIndex, int sheetIndex,
                              int top, int left, int bottom, int right, int options)
            : base(top, left, bottom, right)
        {
            Name = name;
            NameSheetIndex = nameSheetIndex;
            SheetIndex = sheetIndex;
        }

        public string Name { get; set; }
        public int NameSheetIndex { get; set; }
        public int SheetIndex { get; set; }
    }

    public class TCellAddress
    {
        public TCellAddress(int row, int col)
        {
            Row = row;
            Col = col;
        }

        public int Row { get; set; }
        public int Col { get; set; }
    }

    /// <summary>
    /// Text of a cell or a comment (plain: no runs of formatting).
    /// </summary>
    public class TRichString
    {
        public TRichString(string value)
        {
            Value = value ?? string.Empty;
        }

        public string Value { get; private set; }
    }

    /// <summary>
    /// A colour as 0xRRGGBB.
    /// </summary>
    public struct TExcelColor
    {
        // The 56 colours of the spreadsheet palette, numbered from 1.
        private static readonly int[] Palette = new int[]
        {
            0x000000, 0xFFFFFF, 0xFF0000, 0x00FF00, 0x0000FF, 0xFFFF00, 0xFF00FF, 0x00FFFF,
            0x800000, 0x008000, 0x000080, 0x808000, 0x800080, 0x008080, 0xC0C0C0, 0x808080,
            0x9999FF, 0x993366, 0xFFFFCC, 0xCCFFFF, 0x660066, 0xFF8080, 0x0066CC, 0xCCCCFF,
            0x000080, 0xFF00FF, 0xFFFF00, 0x00FFFF, 0x800080, 0x800000, 0x008080, 0x0000FF,
            0x00CCFF, 0xCCFFFF, 0xCCFFCC, 0xFFFF99, 0x99CCFF, 0xFF99CC, 0xCC99FF, 0xFFCC99,
            0x3366FF, 0x33CCCC, 0x99CC00, 0xFFCC00, 0xFF9900, 0xFF6600, 0x666699, 0x969696,
            0x003366, 0x339966, 0x003300, 0x333300, 0x993300, 0x993366, 0x333399, 0x333333
        };

        internal int Rgb;

        public static TExcelColor FromArgb(int rgb)
        {
            TExcelColor c;
            c.Rgb = rgb & 0xFFFFFF;
            return c;
        }

        public static TExcelColor FromIndex(int index)
        {
            return FromArgb(Palette[index - 1]);
        }
    }

    public class TFlxFont
    {
        public string Name = "Calibri";
        public int Size20 = 220;                 // twentieths of a point
        public TExcelColor Color;                // black
        public TFlxFontStyles Style = TFlxFontStyles.None;
        internal bool Underline;

        public TFlxFont Clone()
        {
            return (TFlxFont)MemberwiseClone();
        }
    }

    public class TFlxBorders
    {
        internal TFlxBorderStyle Style = TFlxBorderStyle.None;
        internal TExcelColor Color;

        public void SetAllBorders(TFlxBorderStyle style, TExcelColor color)
        {
            Style = style;
            Color = color;
        }
    }

    public class TFlxFillPattern
    {
        public TFlxPatternStyle Pattern = TFlxPatternStyle.None;
        public TExcelColor FgColor = TExcelColor.FromArgb(0xFFFFFF);
    }

    /// <summary>
    /// A cell format.  XlsFile.AddFormat keeps a copy, so one TFlxFormat can be changed
    /// and added again.
    /// </summary>
    public class TFlxFormat
    {
        public TFlxFont Font = new TFlxFont();
        public TFlxBorders Borders = new TFlxBorders();
        public TFlxFillPattern FillPattern = new TFlxFillPattern();
        public THFlxAlignment HAlignment = THFlxAlignment.general;
        public TVFlxAlignment VAlignment = TVFlxAlignment.bottom;
        public int Indent;
        public bool WrapText;
        public string Format = "";               // number format; "@" is text

        public TFlxFormat Clone()
        {
            TFlxFormat f = (TFlxFormat)MemberwiseClone();
            f.Font = Font.Clone();
            f.Borders = new TFlxBorders { Style = Borders.Style, Color = Borders.Color };
            f.FillPattern = new TFlxFillPattern { Pattern = FillPattern.Pattern, FgColor = FillPattern.FgColor };
            return f;
        }
    }

    /// <summary>
    /// A data validation.  The formulas start with "=" and follow the file's
    /// FormulaReferenceStyle; relative references count from the range's top-left cell.
    /// </summary>
    public class TDataValidationInfo
    {
        public TDataValidationDataType ValidationType { get; set; }
        public TDataValidationConditionType Condition { get; set; }
        public string FirstFormula { get; set; }
        public string SecondFormula { get; set; }
        public bool IgnoreEmptyCells { get; set; }
        public bool ShowErrorBox { get; set; }
        public bool ShowInputBox { get; set; }
        public bool InCellDropDown { get; set; }
        public TDataValidationIcon ErrorIcon { get; set; }
        public string ErrorBoxCaption { get; set; }
        public string ErrorBoxText { get; set; }
    }

    /// <summary>
    /// A link.  For CurrentWorkbook, TextMark is the place ("'SHEET'!A1") and Description
    /// the tip shown over the cell.
    /// </summary>
    public class THyperLink
    {
        public THyperLink(THyperLinkType linkType, string text, string description, string targetFrame, string textMark)
        {
            Description = description;
            TextMark = textMark;
        }

        public string Description { get; set; }
        public string TextMark { get; set; }
    }

    /// <summary>
    /// Where a comment box sits: from (Row1, Col1) to (Row2, Col2); the offsets inside
    /// those cells are not used.
    /// </summary>
    public class TClientAnchor
    {
        public TClientAnchor(TFlxAnchorType anchorType, int row1, int dy1, int col1, int dx1,
                             int row2, int dy2, int col2, int dx2)
        {
            Row1 = row1;
            Col1 = col1;
            Row2 = row2;
            Col2 = col2;
        }

        public int Row1 { get; set; }
        public int Col1 { get; set; }
        public int Row2 { get; set; }
        public int Col2 { get; set; }
    }

    public class TImageProperties
    {
        public TClientAnchor Anchor { get; set; }
    }

    /// <summary>
    /// What CWriterFC reaches through the base class; XlsFile does the work.
    /// </summary>
    public abstract class ExcelFile
    {
        public abstract int ActiveSheet { get; set; }
        public abstract string ActiveSheetByName { get; set; }
        public abstract object GetCellValue(int row, int col);
        public abstract void SetCellValue(int row, int col, object value);
        public abstract void SetCellFromString(int row, int col, string text);
    }
}
