// Stand-in for ZWCAD's plotting (ZwSoft.ZwCAD.PlottingServices and the plot settings of
// DatabaseServices). A renderer is not rebuilt: a plot writes one page of the chosen sheet with
// the Line and Polyline segments (also inside block references) that lie in the plot window,
// drawn black, scaled to fit and centred — a PDF (iTextSharp) or a PNG (System.Drawing).
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using ZwSoft.ZwCAD.DatabaseServices;
using ZwSoft.ZwCAD.Geometry;

namespace ZwSoft.ZwCAD.DatabaseServices
{
    /// <summary>
    /// PlotSettings holds the plot settings and PlotSettingsValidator sets them. PlotEngine reads
    /// them at EndDocument, which writes the page given to the last BeginPage.
    /// </summary>
    public enum PlotType { Display = 0, Extents = 1, Limits = 2, View = 3, Window = 4, Layout = 5 }
    public enum PlotRotation { Degrees000 = 0, Degrees090 = 1, Degrees180 = 2, Degrees270 = 3 }
    public enum StdScaleType { ScaleToFit = 0, StdScale1To1 = 16 }

    public class PlotSettings : DBObject
    {
        public PlotSettings(bool modelType) { ModelType = modelType; }
        public bool ModelType { get; }
        public string PlotConfigurationName { get; internal set; } = "None";
        public string CanonicalMediaName { get; internal set; } = "";
        public PlotType PlotType { get; internal set; } = PlotType.Display;
        public Extents2d PlotWindowArea { get; internal set; }
        public PlotRotation PlotRotation { get; internal set; }
        public bool PlotCentered { get; internal set; }
        public bool UseStandardScale { get; internal set; }
        public StdScaleType StdScaleType { get; internal set; }
        public string CurrentStyleSheet { get; internal set; } = "";
    }

    /// <summary>The plot devices and the sheets each one offers.</summary>
    public class PlotSettingsValidator
    {
        internal class Sheet
        {
            public string Canonical, Locale;
            public double Width, Height;
        }

        internal const string PdfDevice = "DWG to PDF.pc5";
        internal const string PngDevice = "ZWCAD Virtual PNG Plotter.pc5";
        private static readonly double[][] iso = { new[] { 1189.0, 841 }, new[] { 841.0, 594 }, new[] { 594.0, 420 }, new[] { 420.0, 297 }, new[] { 297.0, 210 } };

        public static PlotSettingsValidator Current { get; } = new PlotSettingsValidator();

        /// <summary>
        /// This stub always offers these three fixed names, whereas ZWCAD lists the plot
        /// configurations installed on the machine.
        /// </summary>
        public StringCollection GetPlotDeviceList()
        {
            StringCollection list = new StringCollection();
            list.AddRange(new[] { "None", PdfDevice, PngDevice });
            return list;
        }

        /// <summary>ISO A0–A4, landscape then portrait; PDF sheets in millimetres, PNG sheets
        /// named A0 … A4 (landscape) at 2 pixels per millimetre.</summary>
        internal static List<Sheet> Sheets(string device)
        {
            List<Sheet> sheets = new List<Sheet>();
            for (int i = 0; i < iso.Length; i++)
            {
                double w = iso[i][0], h = iso[i][1];
                if (device == PngDevice)
                {
                    sheets.Add(new Sheet { Canonical = "A" + i, Locale = "A" + i, Width = w, Height = h });
                    continue;
                }
                foreach (double[] s in new[] { new[] { w, h }, new[] { h, w } })
                {
                    string size = s[0].ToString("0.00") + " x " + s[1].ToString("0.00");
                    sheets.Add(new Sheet
                    {
                        Canonical = "ISO_full_bleed_A" + i + "_(" + size.Replace(" ", "_") + "_MM)",
                        Locale = "ISO full bleed A" + i + " (" + size + " 毫米)",
                        Width = s[0], Height = s[1]
                    });
                }
            }
            return sheets;
        }

        public void SetPlotConfigurationName(PlotSettings plotSet, string plotDeviceName, string mediaName)
        {
            if (!GetPlotDeviceList().Contains(plotDeviceName)) throw new ArgumentException("eInvalidInput: " + plotDeviceName);
            plotSet.PlotConfigurationName = plotDeviceName;
            plotSet.CanonicalMediaName = mediaName ?? (Sheets(plotDeviceName).FirstOrDefault()?.Canonical ?? "");
        }

        public StringCollection GetCanonicalMediaNameList(PlotSettings plotSet)
        {
            StringCollection list = new StringCollection();
            list.AddRange(Sheets(plotSet.PlotConfigurationName).Select(s => s.Canonical).ToArray());
            return list;
        }

        public string GetLocaleMediaName(PlotSettings plotSet, string name) =>
            Sheets(plotSet.PlotConfigurationName).FirstOrDefault(s => s.Canonical == name)?.Locale ?? name;

        public void SetCanonicalMediaName(PlotSettings plotSet, string mediaName)
        {
            if (Sheets(plotSet.PlotConfigurationName).All(s => s.Canonical != mediaName)) throw new ArgumentException("eInvalidInput: " + mediaName);
            plotSet.CanonicalMediaName = mediaName;
        }

        public void SetPlotType(PlotSettings plotSet, PlotType plotType) { plotSet.PlotType = plotType; }
        public void SetPlotWindowArea(PlotSettings plotSet, Extents2d plotWindow) { plotSet.PlotWindowArea = plotWindow; }
        public void SetPlotRotation(PlotSettings plotSet, PlotRotation plotRotation) { plotSet.PlotRotation = plotRotation; }
        public void SetPlotCentered(PlotSettings plotSet, bool isCentered) { plotSet.PlotCentered = isCentered; }
        public void SetUseStandardScale(PlotSettings plotSet, bool useStandard) { plotSet.UseStandardScale = useStandard; }
        public void SetStdScaleType(PlotSettings plotSet, StdScaleType scaleType) { plotSet.StdScaleType = scaleType; }
        public void SetCurrentStyleSheet(PlotSettings plotSet, string styleSheetName) { plotSet.CurrentStyleSheet = styleSheetName; }
    }

    /// <summary>A layout of a drawing; the model layout shows model space.</summary>
    public class Layout : DBObject
    {
        public string LayoutName { get; internal set; } = "Model";
        public ObjectId BlockTableRecordId { get; internal set; }
    }

    public class LayoutManager
    {
        public static LayoutManager Current { get; } = new LayoutManager();
        /// <summary>
        /// Always the model layout in this stub, whereas ZWCAD returns the name of whichever layout
        /// is current.
        /// </summary>
        public string CurrentLayout => "Model";

        /// <summary>The model layout of the working database.</summary>
        public ObjectId GetLayoutId(string name)
        {
            // The name argument is ignored, so every name gives the model layout here, while ZWCAD
            // looks the layout up by that name.
            Database db = HostApplicationServices.WorkingDatabase;
            if (db.modelLayout == null)
            {
                db.modelLayout = new Layout { BlockTableRecordId = db.CurrentSpaceId };
                db.modelLayout.Register(db);
            }
            return db.modelLayout.ObjectId;
        }
    }

    public partial class Database
    {
        internal Layout modelLayout;
    }
}

namespace ZwSoft.ZwCAD.PlottingServices
{
    public enum ProcessPlotState { NotPlotting = 0, ForegroundPlotting = 1, BackgroundPlotting = 2 }
    public enum MatchingPolicy { MatchDisabled = 1, MatchEnabled = 2, MatchEnabledCustom = 3, MatchEnabledTmpCustom = 4 }

    public static class PlotFactory
    {
        public static ProcessPlotState ProcessPlotState { get; internal set; } = ProcessPlotState.NotPlotting;
        public static PlotEngine CreatePublishEngine() => new PlotEngine();
    }

    public static class PlotConfigManager
    {
        public static string CurrentConfigName { get; private set; } = "None";
        public static void SetCurrentConfig(string deviceName) { CurrentConfigName = deviceName; }
    }

    public class PlotInfo
    {
        public ObjectId Layout { get; set; }
        public PlotSettings OverrideSettings { get; set; }
    }

    public class PlotInfoValidator
    {
        public MatchingPolicy MediaMatchingPolicy { get; set; } = MatchingPolicy.MatchDisabled;

        public void Validate(PlotInfo info)
        {
            PlotSettings s = info.OverrideSettings;
            if (s == null || s.PlotConfigurationName == "None") throw new InvalidOperationException("eNoPlotDevice");
            if (PlotSettingsValidator.Sheets(s.PlotConfigurationName).All(m => m.Canonical != s.CanonicalMediaName))
                throw new InvalidOperationException("eInvalidMedia: " + s.CanonicalMediaName);
        }
    }

    public class PlotPageInfo { }

    public class PlotEngine : IDisposable
    {
        private PlotInfo page;
        private string fileName;

        public void BeginPlot(object plotProgress, object parameters) { PlotFactory.ProcessPlotState = ProcessPlotState.ForegroundPlotting; }
        public void EndPlot(object parameters) { PlotFactory.ProcessPlotState = ProcessPlotState.NotPlotting; }

        /// <summary>
        /// Copies and plotToFile are ignored, and EndDocument always writes one copy to fileName,
        /// whereas ZWCAD sends the plot to the device when plotToFile is false.
        /// </summary>
        public void BeginDocument(PlotInfo plotInfo, string documentName, object parameters, int copies, bool plotToFile, string fileName)
        {
            if (PlotFactory.ProcessPlotState == ProcessPlotState.NotPlotting) throw new InvalidOperationException("eNotPlotting");
            this.fileName = fileName;
        }

        public void BeginPage(PlotPageInfo pageInfo, PlotInfo plotInfo, bool lastPage, object parameters) { page = plotInfo; }
        /// <summary>
        /// Generating graphics does nothing in this stub. The page is drawn from the layout's
        /// entities at EndDocument, unlike ZWCAD, which produces the page's graphics between these
        /// two calls.
        /// </summary>
        public void BeginGenerateGraphics(object parameters) { }
        public void EndGenerateGraphics(object parameters) { }
        public void EndPage(object parameters) { }

        /// <summary>Writes the page to the file given to BeginDocument.</summary>
        public void EndDocument(object parameters)
        {
            PlotSettings s = page.OverrideSettings;
            PlotSettingsValidator.Sheet sheet = PlotSettingsValidator.Sheets(s.PlotConfigurationName).First(m => m.Canonical == s.CanonicalMediaName);
            Layout layout = (Layout)page.Layout.GetObject(OpenMode.ForRead);
            BlockTableRecord space = (BlockTableRecord)layout.BlockTableRecordId.GetObject(OpenMode.ForRead);
            List<Point3d[]> segments = new List<Point3d[]>();
            Collect(space, Matrix3d.Identity, segments, 0);

            // Window to sheet: rotate, then scale to fit and centre (coordinates in millimetres).
            Extents2d w = s.PlotWindowArea;
            // Every plot type but Window uses the extents of the collected segments here, while
            // ZWCAD plots a different area for Display, Limits and Layout.
            if (s.PlotType != PlotType.Window)
            {
                Extents3d all = Entity.ExtentsOf(segments.SelectMany(g => g));
                w = new Extents2d(all.MinPoint.X, all.MinPoint.Y, all.MaxPoint.X, all.MaxPoint.Y);
            }
            Point3d centre = new Point3d((w.MinPoint.X + w.MaxPoint.X) / 2, (w.MinPoint.Y + w.MaxPoint.Y) / 2, 0);
            double turn = (int)s.PlotRotation * Math.PI / 2;
            double ww = w.MaxPoint.X - w.MinPoint.X, wh = w.MaxPoint.Y - w.MinPoint.Y;
            if ((int)s.PlotRotation % 2 == 1) { double t = ww; ww = wh; wh = t; }
            // This stub always scales to fit and centres, ignoring UseStandardScale, StdScaleType
            // and PlotCentered, which ZWCAD honours, for example for a 1:1 plot.
            double scale = Math.Min(sheet.Width / Math.Max(ww, 1e-9), sheet.Height / Math.Max(wh, 1e-9));
            Matrix3d toSheet = Matrix3d.Displacement(new Vector3d(sheet.Width / 2, sheet.Height / 2, 0)) * Matrix3d.Scaling(scale, Point3d.Origin)
                * Matrix3d.Rotation(turn, Vector3d.ZAxis, Point3d.Origin) * Matrix3d.Displacement(Point3d.Origin - centre);
            const double tolerance = 1e-6;
            List<Point3d[]> onSheet = segments
                .Where(g => g.All(p => p.X >= w.MinPoint.X - tolerance && p.X <= w.MaxPoint.X + tolerance && p.Y >= w.MinPoint.Y - tolerance && p.Y <= w.MaxPoint.Y + tolerance))
                .Select(g => g.Select(p => p.TransformBy(toSheet)).ToArray()).ToList();

            if (s.PlotConfigurationName == PlotSettingsValidator.PngDevice) WritePng(sheet, onSheet);
            else WritePdf(sheet, onSheet);
        }

        /// <summary>Line and Polyline segments of a space, and of the blocks it references.</summary>
        private static void Collect(BlockTableRecord space, Matrix3d transform, List<Point3d[]> segments, int depth)
        {
            foreach (Entity e in space.Live)
            {
                if (e is Line l) segments.Add(new[] { l.StartPoint.TransformBy(transform), l.EndPoint.TransformBy(transform) });
                if (e is Polyline p)
                {
                    List<Point3d> pts = p.Points();
                    for (int i = 0; i + 1 < pts.Count; i++) segments.Add(new[] { pts[i].TransformBy(transform), pts[i + 1].TransformBy(transform) });
                }
                if (e is BlockReference b && b.blockRecord != null && depth < 100) Collect(b.blockRecord, transform * b.BlockTransform, segments, depth + 1);
            }
        }

        private void WritePdf(PlotSettingsValidator.Sheet sheet, List<Point3d[]> segments)
        {
            const double pt = 72 / 25.4;
            iTextSharp.text.Document document = new iTextSharp.text.Document(new iTextSharp.text.Rectangle((float)(sheet.Width * pt), (float)(sheet.Height * pt)), 0, 0, 0, 0);
            using (FileStream stream = new FileStream(fileName, FileMode.Create))
            {
                iTextSharp.text.pdf.PdfWriter writer = iTextSharp.text.pdf.PdfWriter.GetInstance(document, stream);
                document.Open();
                iTextSharp.text.pdf.PdfContentByte cb = writer.DirectContent;
                cb.SetLineWidth(0.5f);
                cb.SetRgbColorStroke(0, 0, 0);
                foreach (Point3d[] g in segments)
                {
                    cb.MoveTo((float)(g[0].X * pt), (float)(g[0].Y * pt));
                    cb.LineTo((float)(g[1].X * pt), (float)(g[1].Y * pt));
                }
                cb.Stroke();
                document.Close();
            }
        }

        private void WritePng(PlotSettingsValidator.Sheet sheet, List<Point3d[]> segments)
        {
            const double px = 2;
            int width = (int)Math.Round(sheet.Width * px), height = (int)Math.Round(sheet.Height * px);
            using (Bitmap bitmap = new Bitmap(width, height))
            using (Graphics g = Graphics.FromImage(bitmap))
            using (Pen pen = new Pen(System.Drawing.Color.Black, 1))
            {
                g.Clear(System.Drawing.Color.White);
                foreach (Point3d[] s in segments)
                    g.DrawLine(pen, (float)(s[0].X * px), (float)(height - s[0].Y * px), (float)(s[1].X * px), (float)(height - s[1].Y * px));
                // Saved through a stream, so the file name goes through Mono's path mapping.
                using (FileStream stream = new FileStream(fileName, FileMode.Create))
                    bitmap.Save(stream, ImageFormat.Png);
            }
        }

        public void Destroy() { }
        public void Dispose() { }
    }
}
