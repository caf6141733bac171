// Stand-in for Excel/NetOffice: a worksheet is a dictionary of (row, column) -> value.
// Formatting calls only record what was set and have no effect.
using System;
using System.Collections.Generic;
using NetOffice.ExcelApi.Enums;

namespace NetOffice.ExcelApi
{
    public class Worksheet
    {
        internal const int MaxRow = 1048576, MaxCol = 16384;
        internal readonly Dictionary<Tuple<int, int>, object> Values = new Dictionary<Tuple<int, int>, object>();

        internal Worksheet(string name)
        {
            Name = name;
        }

        public string Name { get; private set; }
        public Range Cells { get { return new Range(this, 1, 1, MaxRow, MaxCol); } }
        public Range Columns { get { return Cells; } }

        /// <summary>The block from the first to the last filled row and column; A1 on an empty sheet.</summary>
        public Range UsedRange
        {
            get
            {
                int r1 = MaxRow, c1 = MaxCol, r2 = 1, c2 = 1;
                foreach (var key in Values.Keys)
                {
                    r1 = Math.Min(r1, key.Item1); c1 = Math.Min(c1, key.Item2);
                    r2 = Math.Max(r2, key.Item1); c2 = Math.Max(c2, key.Item2);
                }
                if (Values.Count == 0) r1 = c1 = 1;
                return new Range(this, r1, c1, r2, c2);
            }
        }

        /// <summary>An A1-style address: "A2" or "A2:K6".</summary>
        public Range Range(string address)
        {
            string[] parts = address.Replace("$", "").ToUpperInvariant().Split(':');
            int r1, c1, r2, c2;
            ParseCell(parts[0], out r1, out c1);
            if (parts.Length > 1) ParseCell(parts[1], out r2, out c2);
            else { r2 = r1; c2 = c1; }
            return new Range(this, Math.Min(r1, r2), Math.Min(c1, c2), Math.Max(r1, r2), Math.Max(c1, c2));
        }

        private static void ParseCell(string cell, out int row, out int col)
        {
            int i = 0;
            col = 0;
            while (i < cell.Length && cell[i] >= 'A' && cell[i] <= 'Z')
                col = col * 26 + (cell[i++] - 'A' + 1);
            if (col == 0 || !int.TryParse(cell.Substring(i), out row) || row < 1)
                throw new ArgumentException("Bad cell address: " + cell);
        }

        public void Activate() { }
    }

    public class Range
    {
        private readonly Worksheet sheet;
        private readonly int r1, c1, r2, c2;

        internal Range(Worksheet sheet, int r1, int c1, int r2, int c2)
        {
            this.sheet = sheet; this.r1 = r1; this.c1 = c1; this.r2 = r2; this.c2 = c2;
        }

        /// <summary>The cell at row, column counted from this range's top-left cell (1-based).</summary>
        public Range this[int row, int column]
        {
            get { return new Range(sheet, r1 + row - 1, c1 + column - 1, r1 + row - 1, c1 + column - 1); }
        }

        /// <summary>
        /// Setting a 2-D array fills the range from its top-left cell; setting any other value
        /// puts it in every cell. Null or "" empties a cell. Reading gives the top-left cell's value.
        /// </summary>
        public object Value
        {
            get
            {
                object v;
                sheet.Values.TryGetValue(Tuple.Create(r1, c1), out v);
                return v;
            }
            set
            {
                var array = value as Array;
                for (int r = r1; r <= r2; r++)
                    for (int c = c1; c <= c2; c++)
                    {
                        if (array == null || array.Rank != 2) { Put(r, c, value); continue; }
                        int i = r - r1 + array.GetLowerBound(0), j = c - c1 + array.GetLowerBound(1);
                        if (i <= array.GetUpperBound(0) && j <= array.GetUpperBound(1))
                            Put(r, c, array.GetValue(i, j));
                    }
            }
        }

        private void Put(int row, int col, object value)
        {
            var key = Tuple.Create(row, col);
            if (value == null || (value as string) == "") sheet.Values.Remove(key);
            else sheet.Values[key] = value;
        }

        // Formatting: recorded only.
        public XlHAlign HorizontalAlignment { get; set; }
        public XlVAlign VerticalAlignment { get; set; }
        public double RowHeight { get; set; }
        public bool ShrinkToFit { get; set; }
        public Font Font { get; } = new Font();
        public Borders Borders { get; } = new Borders();
        public void AutoFit() { }
        public void Select() { }
    }

    public class Font
    {
        public double Size { get; set; }
    }

    public class Borders
    {
        public XlLineStyle LineStyle { get; set; }
    }
}
