// Stand-in for Excel's automation interface (Microsoft.Office.Interop.Excel): Excel is a host
// program that can't be had here. It keeps the cells the exports write and, on SaveCopyAs, writes
// them as tab-separated text at the given path. Formatting calls are accepted and ignored.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace Microsoft.Office.Interop.Excel
{
    public enum XlWBATemplate { xlWBATWorksheet = -4167 }
    public enum XlHAlign { xlHAlignLeft = -4131, xlHAlignCenter = -4108, xlHAlignRight = -4152 }
    public enum XlLineStyle { xlContinuous = 1 }

    public class Application
    {
        public bool Visible { get; set; }
        public bool DisplayAlerts { get; set; }
        public Workbooks Workbooks { get; } = new Workbooks();
        public Workbook ActiveWorkbook => Workbooks.Active;
        /// <summary>
        /// Quit does nothing in this stub, unlike Excel, whose Application.Quit closes the Excel
        /// process.
        /// </summary>
        public void Quit() { }
    }

    public class Workbooks
    {
        internal Workbook Active;
        public Workbook Add(object template) => Active = new Workbook();
    }

    public class Workbook
    {
        public Sheets Worksheets { get; } = new Sheets();
        public bool Saved { get; set; }

        /// <summary>
        /// SaveCopyAs writes each sheet's name and then its cells as tab-separated UTF-8 text,
        /// unlike Excel, which saves a workbook file at the path.
        /// </summary>
        public void SaveCopyAs(string path)
        {
            var text = new StringBuilder();
            foreach (var sheet in Worksheets.All)
            {
                text.AppendLine(sheet.Name);
                text.Append(sheet.ToText());
            }
            File.WriteAllText(path, text.ToString(), Encoding.UTF8);
        }
    }

    public class Sheets
    {
        internal readonly List<Worksheet> All = new List<Worksheet> { new Worksheet() };
        /// <summary>1-based, as in Excel.</summary>
        public dynamic this[int index] => All[index - 1];
    }

    public class Worksheet
    {
        internal readonly Dictionary<(int Row, int Col), object> Values = new Dictionary<(int, int), object>();

        public Worksheet()
        {
            Cells = new Range(this, 1, 1, int.MaxValue, int.MaxValue);
            Range = new RangeIndexer(this);
            Columns = new ColumnIndexer(this);
        }

        public string Name { get; set; } = "Sheet1";
        public Range Cells { get; }
        public RangeIndexer Range { get; }
        public ColumnIndexer Columns { get; }

        internal string ToText()
        {
            if (Values.Count == 0) return string.Empty;
            var text = new StringBuilder();
            int rows = Values.Keys.Max(k => k.Row), cols = Values.Keys.Max(k => k.Col);
            for (int r = 1; r <= rows; r++)
            {
                var cells = Enumerable.Range(1, cols).Select(c => Values.TryGetValue((r, c), out var v) ? v?.ToString() : "");
                text.AppendLine(string.Join("\t", cells).TrimEnd('\t'));
            }
            return text.ToString();
        }
    }

    public class RangeIndexer
    {
        readonly Worksheet _sheet;
        internal RangeIndexer(Worksheet sheet) { _sheet = sheet; }

        public Range this[object cell1, object cell2]
        {
            get
            {
                Range a = (Range)cell1, b = (Range)cell2;
                return new Range(_sheet, a.Row, a.Column, b.Row, b.Column);
            }
        }
    }

    public class ColumnIndexer
    {
        readonly Worksheet _sheet;
        internal ColumnIndexer(Worksheet sheet) { _sheet = sheet; }
        public dynamic this[int column] => new Range(_sheet, 1, column, int.MaxValue, column);
        public dynamic this[int column, object missing] => this[column];
    }

    public class Range
    {
        readonly Worksheet _sheet;
        readonly int _lastRow, _lastColumn;

        internal Range(Worksheet sheet, int row, int column, int lastRow, int lastColumn)
        {
            _sheet = sheet;
            Row = row;
            Column = column;
            _lastRow = lastRow;
            _lastColumn = lastColumn;
        }

        public int Row { get; }
        public int Column { get; }
        public Range Cells => this;
        public Borders Borders { get; } = new Borders();
        /// <summary>
        /// HorizontalAlignment, NumberFormat, ColumnWidth and Borders are only stored here and
        /// never reach the saved text, unlike Excel, where they format the cells.
        /// </summary>
        public object HorizontalAlignment { get; set; }
        public object NumberFormat { get; set; }
        public double ColumnWidth { get; set; }

        /// <summary>The cell at row and column, counted from this range's first cell.</summary>
        public dynamic this[int row, int column]
        {
            get => new Range(_sheet, Row + row - 1, Column + column - 1, Row + row - 1, Column + column - 1);
            set => _sheet.Values[(Row + row - 1, Column + column - 1)] = value;
        }

        public object Value
        {
            get => _sheet.Values.TryGetValue((Row, Column), out var v) ? v : null;
            set => _sheet.Values[(Row, Column)] = value;
        }

        /// <summary>
        /// Merge leaves the cells as they are in this stub, unlike Excel, which merges the range
        /// into one cell.
        /// </summary>
        public void Merge() { }
    }

    public class Borders
    {
        public object LineStyle { get; set; }
    }
}
