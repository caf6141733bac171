using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Windows.Forms;
using iTextSharp.text.pdf;
using Xunit;
using ZwSoft.ZwCAD.ApplicationServices;
using ZwSoft.ZwCAD.DatabaseServices;
using ZwSoft.ZwCAD.Geometry;
using ZwSoft.ZwCAD.PlottingServices;
using Application = ZwSoft.ZwCAD.ApplicationServices.Application;

namespace ZW.NET.Tests
{
    // PLDY (frames to PDF), FTP (frames to PNG on the FTP server) and the frame finding they rest
    // on.
    public class PlotTests
    {
        // Page sizes in points (rounded) and the number of line segments drawn on the page.
        private const string A3L = "1191x842", A4P = "595x842", A1L = "2384x1684", A2P = "1191x1684";

        /// <summary>A rectangle of four lines.</summary>
        private static Entity[] Rect(double x, double y, double w, double h) => new Entity[]
        {
            new Line(new Point3d(x, y, 0), new Point3d(x + w, y, 0)), new Line(new Point3d(x + w, y, 0), new Point3d(x + w, y + h, 0)),
            new Line(new Point3d(x + w, y + h, 0), new Point3d(x, y + h, 0)), new Line(new Point3d(x, y + h, 0), new Point3d(x, y, 0)),
        };

        /// <summary>A rectangle as a closed polyline.</summary>
        private static Polyline Box(double x, double y, double w, double h)
        {
            List<Entity> box = new List<Entity>();
            box.AddRectangle("0", new Point3d(x + w / 2, y + h / 2, 0), w, h);
            return (Polyline)box[0];
        }

        private static string Text(Extents2d e) => string.Format(CultureInfo.InvariantCulture, "{0:0.##},{1:0.##} {2:0.##},{3:0.##}", e.MinPoint.X, e.MinPoint.Y, e.MaxPoint.X, e.MaxPoint.Y);

        /// <summary>"WxH:n" per page: size in points and the line segments drawn on it (in the
        /// page and in the forms it places).</summary>
        private static List<string> Pages(string pdf)
        {
            PdfReader reader = new PdfReader(pdf);
            List<string> pages = new List<string>();
            for (int i = 1; i <= reader.NumberOfPages; i++)
            {
                string content = Encoding.ASCII.GetString(reader.GetPageContent(i));
                PdfDictionary forms = reader.GetPageN(i).GetAsDict(PdfName.Resources)?.GetAsDict(PdfName.Xobject);
                foreach (PdfName name in forms?.Keys ?? Enumerable.Empty<PdfName>())
                    content += Encoding.ASCII.GetString(PdfReader.GetStreamBytes((PrStream)PdfReader.GetPdfObject(forms.Get(name))));
                int lines = content.Split('\n').Count(l => l.Trim().EndsWith(" l"));
                iTextSharp.text.Rectangle size = reader.GetPageSize(i);
                pages.Add(Math.Round(size.Width) + "x" + Math.Round(size.Height) + ":" + lines);
            }
            reader.Close();
            return pages;
        }

        /// <summary>The PLDY panel as the command shows it, with 高清打印 set as given.</summary>
        private static PLDY_Form1 ShowPldy(bool hd)
        {
            Cad.Run("PLDY");
            PLDY_Form1 form = FormTools.forms.OfType<PLDY_Form1>().Single();
            Assert.True(form.Visible);
            Cad.Field<CheckBox>(form, "checkBoxHD").Checked = hd;
            return form;
        }

        /// <summary>Clicks a PLDY button with the dialogs answered. The handlers end with
        /// Process.Start(pdf); Mono 6.8 fails there with a Win32Exception ("Access denied": it
        /// does not hand a non-executable file to xdg-open), which is let pass.</summary>
        private static void Press(PLDY_Form1 form, string button, params object[] answers)
        {
            using (new Dialogs(answers))
            {
                try
                {
                    Cad.Click(Cad.Field<Button>(form, button));
                }
                catch (TargetInvocationException e) when (e.InnerException is Win32Exception && e.InnerException.StackTrace.Contains("Process.Start"))
                {
                }
            }
        }

        // PLDY, 选择图框: the frames of a selection (a landscape one of lines, a portrait closed
        // polyline) become the pages of one PDF, left to right, A3 landscape and A4 portrait, each
        // page holding its own frame only; with 高清打印 the sheets are A1 and A2.
        [Fact]
        public void PldyPrintsSelectedFramesToOnePdf()
        {
            Database db = Cad.NewDrawing();
            foreach (Entity e in Rect(0, 0, 420, 297)) Cad.Add(db, e);
            Cad.Add(db, new Line(new Point3d(20, 20, 0), new Point3d(400, 277, 0)));
            Cad.Add(db, Box(500, 0, 210, 297));
            PLDY_Form1 form = ShowPldy(false);
            string pdf = Cad.TempDir() + "frames.pdf";

            Console.SetIn(new StringReader("ALL\n"));
            Press(form, "buttonFrame", DialogResult.Yes, pdf);
            Assert.Equal(new[] { A3L + ":5", A4P + ":4" }, Pages(pdf));

            Cad.Field<CheckBox>(form, "checkBoxHD").Checked = true;
            Console.SetIn(new StringReader("ALL\n"));
            Press(form, "buttonFrame", DialogResult.Yes, pdf);
            Assert.Equal(new[] { A1L + ":5", A2P + ":4" }, Pages(pdf));
        }

        // PLDY, 选择文档: every frame of every DWG of a folder in one PDF, with a bookmark named
        // after the drawing's file name pointing at its page.
        [Fact]
        public void PldyPrintsFolderToOnePdfWithBookmarks()
        {
            string dir = Cad.TempDir();
            FileCommandTests.SaveDrawing(dir + "alpha.dwg", Rect(0, 0, 420, 297));
            FileCommandTests.SaveDrawing(dir + "beta.dwg", Box(0, 0, 210, 297));
            PLDY_Form1 form = ShowPldy(false);
            string pdf = Cad.TempDir() + "book.pdf";

            Press(form, "buttonDocument", dir, DialogResult.Yes, pdf);
            List<string> pages = Pages(pdf);
            PdfReader reader = new PdfReader(pdf);
            Dictionary<string, string> marks = SimpleBookmark.GetBookmark(reader)
                .ToDictionary(m => (string)m["Title"], m => pages[int.Parse(((string)m["Page"]).Split(' ')[0]) - 1]);
            reader.Close();
            Assert.Equal(2, pages.Count);
            Assert.Equal(new Dictionary<string, string> { { "alpha", A3L + ":4" }, { "beta", A4P + ":4" } }, marks);
        }

        // PLDY, 批量转换: one PDF per drawing in a new subfolder named by the time; a drawing with
        // two frames gives one merged PDF of two pages (the page files are removed). A drawing
        // whose frame fails to plot (here its page file's name is one byte too long) is closed
        // and leaves no plot running, so the next batch runs.
        [Fact]
        public void PldyBatchWritesOnePdfPerDrawing()
        {
            string dir = Cad.TempDir(), failing = Cad.TempDir();
            FileCommandTests.SaveDrawing(dir + "one.dwg", Rect(0, 0, 420, 297));
            FileCommandTests.SaveDrawing(dir + "two.dwg", Rect(0, 0, 420, 297).Append(Box(500, 0, 210, 297)).ToArray());
            FileCommandTests.SaveDrawing(failing + new string('x', 250) + ".dwg", Rect(0, 0, 420, 297).Append(Box(500, 0, 210, 297)).ToArray());
            PLDY_Form1 form = ShowPldy(false);
            int open = Application.DocumentManager.Count;
            Press(form, "buttonBatch", failing, DialogResult.Yes);
            Assert.Equal(open, Application.DocumentManager.Count);
            DateTime start = DateTime.Now.AddSeconds(-1);

            Press(form, "buttonBatch", dir, DialogResult.Yes);
            string sub = Directory.GetDirectories(dir).Single();
            DateTime stamp = DateTime.ParseExact(Path.GetFileName(sub), "yyyy-MM-dd HH-mm-ss", CultureInfo.InvariantCulture);
            Assert.InRange(stamp, start, DateTime.Now);
            Assert.Equal(new[] { "one.pdf", "two.pdf" }, Directory.GetFiles(sub).Select(Path.GetFileName).OrderBy(n => n));
            Assert.Equal(new[] { A3L + ":4" }, Pages(sub + "/one.pdf"));
            Assert.Equal(new[] { A3L + ":4", A4P + ":4" }, Pages(sub + "/two.pdf"));
        }

        // PLDY, 高清打印 remembered: a button press writes the box to ZW.NET.ini [PLDY] HD (also
        // when the run is cancelled at the folder dialog), and a panel opened later (as after
        // restarting the host) starts with it.
        [Fact]
        public void PldyHdChoiceSurvivesReopening()
        {
            foreach (bool hd in new[] { true, false })
            {
                Press(ShowPldy(hd), "buttonBatch", DialogResult.Cancel);
                Assert.Matches(@"\[PLDY\][^\[]*HD=" + (hd ? "1" : "0"), File.ReadAllText(Cad.Dir + "ZW.NET.ini"));
                using (PLDY_Form1 reopened = new PLDY_Form1())
                {
                    reopened.Show();
                    Assert.Equal(hd, Cad.Field<CheckBox>(reopened, "checkBoxHD").Checked);
                    reopened.Close();
                }
            }
        }

        /// <summary>The first dark column from the left in the middle row of a PNG; -1 if none.</summary>
        private static int FirstDarkColumn(string png, out Size size)
        {
            using (Bitmap bitmap = new Bitmap(png))
            {
                size = bitmap.Size;
                for (int x = 0; x < bitmap.Width; x++)
                    if (bitmap.GetPixel(x, bitmap.Height / 2).GetBrightness() < 0.5) return x;
                return -1;
            }
        }

        // FTP: a drawing with a title block (图样代号 " ab-12 ") and two frames; each frame is
        // plotted to an A1 PNG and uploaded as P001.png, P002.png into img/<MD5 of "AB-12">.
        // FTP runs only for the users it lists; the tests are started as one (USER=user0001, README).
        [Fact]
        public void FtpUploadsEachFramePerDrawingSymbol()
        {
            string root = Cad.TempDir(), dir = Cad.TempDir(), dwg = dir + "part.dwg";
            Directory.CreateDirectory(root + "img");
            Database db = Cad.NewDrawing();
            foreach (Entity e in Rect(0, 0, 420, 297)) Cad.Add(db, e);
            Cad.Add(db, Box(500, 0, 210, 297));
            Cad.AddBlock(db, "ZwmFrameMain_编码标题栏", new Point3d(240, 0, 0), new Dictionary<string, string> { { "名称", "x" }, { "图样代号", " ab-12 " } }, Rect(0, 0, 180, 56));
            ZwCadHost.Host.Execute("SAVEAS " + dwg);
            Application.DocumentManager.MdiActiveDocument.CloseAndDiscard();
            string folder;
            using (MD5 md5 = MD5.Create())
                folder = root + "img/" + string.Concat(md5.ComputeHash(Encoding.ASCII.GetBytes("AB-12")).Select(b => b.ToString("x2"))) + "/";

            Process server = Process.Start(new ProcessStartInfo("/usr/bin/python3",
                "-m pyftpdlib -i 127.0.0.1 -p " + Cad.FtpPort + " -w -d \"" + root + "\" -u \"<FTP_USER>\" -P \"<FTP_PASSWORD>\"")
            { UseShellExecute = false, RedirectStandardError = true, RedirectStandardOutput = true });
            try
            {
                server.BeginErrorReadLine();
                server.BeginOutputReadLine();
                for (int i = 0; ; i++)
                {
                    try { using (new TcpClient("127.0.0.1", Cad.FtpPort)) break; }
                    catch (SocketException) when (i < 100 && !server.HasExited) { System.Threading.Thread.Sleep(100); }
                }

                using (Dialogs d = new Dialogs(dir, DialogResult.Yes))
                {
                    Cad.Run("FTP");
                    Assert.Equal(new[] { "已选择 1 个DWG文件,开始上传?", "上传完成" }, d.Messages);
                }
                // An upload the server refuses (into a folder it lacks) reaches the caller.
                Assert.Throws<WebException>(() => FtpTools.UploadFile(dwg, "ftp://127.0.0.1:" + Cad.FtpPort + "//img//none//P001.png", "<FTP_USER>", "<FTP_PASSWORD>"));
            }
            finally
            {
                if (!server.HasExited) server.Kill();
                server.WaitForExit();
            }

            Assert.Equal(new[] { "P001.png", "P002.png" }, Directory.GetFiles(folder).Select(Path.GetFileName).OrderBy(n => n));
            // The landscape frame fills the A1 sheet (2 px/mm) from its left edge; the portrait
            // one is centred, its left side a quarter of the way in.
            Assert.InRange(FirstDarkColumn(folder + "P001.png", out Size size), 0, 5);
            Assert.Equal(new Size(1682, 1188), size);
            Assert.InRange(FirstDarkColumn(folder + "P002.png", out size), 415, 425);
        }

        // The frame rules PLDY and FTP rest on: a frame three blocks deep (the outer one scaled)
        // is found in drawing coordinates; a title box inside a frame is no frame; a box under 10%
        // of the first frame's area is dropped; the order is by rows, top to bottom, then left to
        // right (not by size).
        [Fact]
        public void GetFrameFindsNestedFramesInRowOrder()
        {
            Database db = Cad.NewDrawing();
            foreach (Entity e in Rect(0, 0, 420, 297).Concat(Rect(240, 0, 180, 56)).Concat(Rect(600, 100, 40, 30))) Cad.Add(db, e);
            Cad.Add(db, Box(0, 1000, 210, 297));
            using (Transaction tr = db.TransactionManager.StartTransaction())
            {
                BlockTable bt = (BlockTable)db.BlockTableId.GetObject(OpenMode.ForWrite);
                BlockTableRecord inner = new BlockTableRecord { Name = "FRAME_IN" }, mid = new BlockTableRecord { Name = "FRAME_MID" }, outer = new BlockTableRecord { Name = "FRAME_OUT" };
                ObjectId innerId = bt.Add(inner), midId = bt.Add(mid), outerId = bt.Add(outer);
                foreach (Entity e in Rect(0, 0, 420, 297)) inner.AppendEntity(e);
                mid.AppendEntity(new BlockReference(new Point3d(0, 25, 0), innerId));
                outer.AppendEntity(new BlockReference(new Point3d(0, 25, 0), midId));
                db.CurrentSpaceId.AddBlockReference("0", outerId, new Point3d(300, 900, 0), new Scale3d(2), 0);
                tr.Commit();
            }
            Assert.Equal(new[] { "0,1000 210,1297", "300,1000 1140,1594", "0,0 420,297" }, PlotTools.GetFrame(db).Select(Text));

            // The two longest horizontal lines (an axis and a base line) are no border pair.
            db = Cad.NewDrawing();
            foreach (Entity e in Rect(0, 0, 420, 297)) Cad.Add(db, e);
            Cad.Add(db, new Line(new Point3d(-100, 150, 0), new Point3d(900, 150, 0)));
            Cad.Add(db, new Line(new Point3d(-50, -20, 0), new Point3d(550, -20, 0)));
            Assert.Equal(new[] { "0,0 420,297" }, PlotTools.GetFrame(db).Select(Text));
        }

        // MergeFrame: overlapping or touching frames become their union in the first one's place;
        // a later frame touching only the grown union joins it too; separate frames stay. (Called
        // directly: GetFrame drops every line crossing a frame it found, widened by 1%, so its
        // line search cannot give two overlapping frames.)
        [Fact]
        public void MergeFrameJoinsOverlappingAndTouchingFrames()
        {
            List<Extents2d> frames = new List<Extents2d>
            {
                new Extents2d(0, 0, 100, 100), new Extents2d(2000, 0, 2100, 100), new Extents2d(90, 50, 200, 150),
                new Extents2d(200, 0, 300, 100), new Extents2d(1000, 0, 1100, 100),
            };
            Assert.Equal(new[] { "0,0 300,150", "2000,0 2100,100", "1000,0 1100,100" }, frames.MergeFrame().Select(Text));
        }
    }
}
