// Stand-in for Excel/NetOffice: an in-memory Excel. No Excel is started; making the
// application visible writes each used sheet to a tab-separated file in the temp folder.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using NetOffice.ExcelApi.Enums;

namespace NetOffice.ExcelApi
{
    public class Application : IDisposable
    {
        private static Application active;
        private bool disposed;
        private bool visible;

        public Application()
        {
            Workbooks = new Workbooks();
            ActiveWindow = new Window();
            active = this;
        }

        /// <summary>The running instance (one made earlier and not disposed), or null.</summary>
        public static Application GetActiveInstance()
        {
            return active;
        }

        public string Name
        {
            get
            {
                if (disposed) throw new ObjectDisposedException("Application");
                return "Microsoft Excel";
            }
        }

        public Workbooks Workbooks { get; private set; }
        public Window ActiveWindow { get; private set; }
        /// <summary>
        /// ScreenUpdating and WindowState are only stored here and change nothing, unlike in Excel.
        /// </summary>
        public bool ScreenUpdating { get; set; }
        public XlWindowState WindowState { get; set; }
        /// <summary>
        /// Always 0 in this stub, whereas Excel gives the handle of its main window.
        /// </summary>
        public int Hwnd { get { return 0; } }

        public bool Visible
        {
            get { return visible; }
            set
            {
                visible = value;
                if (value) Show();
            }
        }

        public void Dispose()
        {
            disposed = true;
            if (active == this) active = null;
        }

        // Writes every used sheet as UTF-8 TSV and prints its path, one line each.
        private void Show()
        {
            foreach (Workbook book in Workbooks.Items)
            {
                foreach (Worksheet sheet in book.Sheets.Items)
                {
                    if (sheet.Values.Count == 0) continue;
                    int maxRow = 0, maxCol = 0;
                    foreach (var key in sheet.Values.Keys)
                    {
                        maxRow = Math.Max(maxRow, key.Item1);
                        maxCol = Math.Max(maxCol, key.Item2);
                    }
                    var text = new StringBuilder();
                    for (int r = 1; r <= maxRow; r++)
                    {
                        for (int c = 1; c <= maxCol; c++)
                        {
                            if (c > 1) text.Append('\t');
                            object v;
                            if (sheet.Values.TryGetValue(Tuple.Create(r, c), out v))
                                text.Append(Convert.ToString(v, CultureInfo.InvariantCulture));
                        }
                        text.Append('\n');
                    }
                    string path = Path.Combine(Path.GetTempPath(),
                        "Excel-" + book.Number + "-" + sheet.Name + "-" + Guid.NewGuid().ToString("N") + ".tsv");
                    File.WriteAllText(path, text.ToString(), new UTF8Encoding(false));
                    Console.WriteLine("Excel sheet: " + path);
                }
            }
        }
    }

    public class Window
    {
        /// <summary>
        /// Only stored here; in Excel, setting it freezes the window's panes.
        /// </summary>
        public bool FreezePanes { get; set; }
    }

    public class Workbooks
    {
        internal readonly List<Workbook> Items = new List<Workbook>();

        public Workbook Add()
        {
            var book = new Workbook(Items.Count + 1);
            Items.Add(book);
            return book;
        }
    }

    public class Workbook
    {
        internal readonly int Number;

        internal Workbook(int number)
        {
            Number = number;
            Sheets = new Sheets();
            Sheets.Items.Add(new Worksheet("Sheet1"));
        }

        public Sheets Sheets { get; private set; }
        /// <summary>
        /// Does nothing in this stub, whereas Excel makes this workbook the active one.
        /// </summary>
        public void Activate() { }
    }

    public class Sheets
    {
        internal readonly List<Worksheet> Items = new List<Worksheet>();

        /// <summary>1-based, as in Excel.</summary>
        public object this[int index]
        {
            get { return Items[index - 1]; }
        }
    }
}
