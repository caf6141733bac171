using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;
using ZwSoft.ZwCAD.DatabaseServices;
using ZwSoft.ZwCAD.Geometry;
using Application = ZwSoft.ZwCAD.ApplicationServices.Application;

namespace ZW.NET.Tests
{
    // The batch commands that rewrite a folder of DXF files.
    public class FileCommandTests
    {
        /// <summary>Writes the entities as a DXF drawing through the host's SAVEAS.</summary>
        internal static string SaveDrawing(string path, params Entity[] entities)
        {
            Database db = Cad.NewDrawing();
            foreach (Entity e in entities) Cad.Add(db, e);
            ZwCadHost.Host.Execute("SAVEAS " + path);
            Application.DocumentManager.MdiActiveDocument.CloseAndDiscard();
            return path;
        }

        internal static List<Entity> ReadDrawing(string path)
        {
            Database db = new Database(false, true);
            db.DxfIn(path, null);
            return Cad.Entities(db);
        }

        // BDX: the outer contour of a plate gets R3 fillets at its sharp corners; the file is
        // saved back as R12.
        [Fact]
        public void BdxFilletsOuterContour()
        {
            string dir = Cad.TempDir();
            SaveDrawing(dir + "plate.dxf",
                new Line(new Point3d(0, 0, 0), new Point3d(100, 0, 0)),
                new Line(new Point3d(100, 0, 0), new Point3d(100, 50, 0)),
                new Arc(new Point3d(90, 50, 0), 10, 0, Math.PI / 2),
                new Line(new Point3d(90, 60, 0), new Point3d(0, 60, 0)),
                new Line(new Point3d(0, 60, 0), new Point3d(0, 0, 0)),
                new Circle(new Point3d(30, 30, 0), Vector3d.ZAxis, 5));
            // A file with an open outline and one without contour: left as they are, the batch
            // goes on and every file is closed.
            string open = File.ReadAllText(SaveDrawing(dir + "open.dxf", new Line(new Point3d(0, 0, 0), new Point3d(10, 0, 0)), new Line(new Point3d(10, 0, 0), new Point3d(10, 10, 0))));
            string empty = File.ReadAllText(SaveDrawing(dir + "empty.dxf"));
            int documents = Application.DocumentManager.Count;
            using (Dialogs d = new Dialogs(dir, DialogResult.Yes))
            {
                Cad.Run("BDX");
                Assert.Equal("转换完成", d.Messages.Last());
            }
            Assert.Equal(documents, Application.DocumentManager.Count);
            Assert.Equal(open, File.ReadAllText(dir + "open.dxf"));
            Assert.Equal(empty, File.ReadAllText(dir + "empty.dxf"));
            Assert.Contains("AC1009", File.ReadAllText(dir + "plate.dxf"));
            List<Entity> ents = ReadDrawing(dir + "plate.dxf");
            List<Arc> fillets = ents.OfType<Arc>().Where(a => Math.Abs(a.Radius - 3) < 1e-6).ToList();
            // Three sharp corners: (0,0), (100,0), (0,60); the corner at the arc is left.
            Assert.Equal(3, fillets.Count);
            Assert.Contains(fillets, a => a.Center.DistanceTo(new Point3d(3, 3, 0)) < 1e-6);
            Assert.Single(ents.OfType<Circle>());
        }
    
        // CRE: CENTER lines go to layer 0, CONTINUOUS, colour 1; a file without them is left
        // as it was.
        [Fact]
        public void CreFixesCenterLines()
        {
            string dir = Cad.TempDir();
            Line center = new Line(new Point3d(0, 0, 0), new Point3d(50, 0, 0)) { Layer = "AXIS", Linetype = "CENTER", ColorIndex = 5 };
            Line outline = new Line(new Point3d(0, 10, 0), new Point3d(50, 10, 0)) { Layer = "AXIS", ColorIndex = 5 };
            SaveDrawing(dir + "a.dxf", center, outline);
            string plain = File.ReadAllText(SaveDrawing(dir + "b.dxf", (Line)outline.Clone()));
            using (new Dialogs(dir, DialogResult.Yes))
                Cad.Run("CRE");
            List<Line> lines = ReadDrawing(dir + "a.dxf").OfType<Line>().OrderBy(l => l.StartPoint.Y).ToList();
            Assert.Equal(new[] { "0", "CONTINUOUS", "1" }, new[] { lines[0].Layer, lines[0].Linetype, lines[0].ColorIndex.ToString() });
            Assert.Equal(new[] { "AXIS", "5" }, new[] { lines[1].Layer, lines[1].ColorIndex.ToString() });
            Assert.Contains("AC1009", File.ReadAllText(dir + "a.dxf"));
            Assert.Equal(plain, File.ReadAllText(dir + "b.dxf"));
        }

        // DXF (the palette's 样条曲线修正): a spline becomes a polyline through its points on the
        // same layer, from its start to its end; a file without splines is left as it was.
        [Fact]
        public void DxfReplacesSplines()
        {
            string dir = Cad.TempDir();
            Point3dCollection cps = new Point3dCollection(new[] { new Point3d(0, 0, 0), new Point3d(10, 20, 0), new Point3d(30, 20, 0), new Point3d(40, 0, 0) });
            Spline spline = new Spline(3, false, false, false, cps, new DoubleCollection(new double[] { 0, 0, 0, 0, 1, 1, 1, 1 }), null, 0, 0) { Layer = "CURVE" };
            Line line = new Line(new Point3d(0, -5, 0), new Point3d(40, -5, 0));
            SaveDrawing(dir + "a.dxf", spline, line);
            string plain = File.ReadAllText(SaveDrawing(dir + "b.dxf", (Line)line.Clone()));
            using (new Dialogs(dir, DialogResult.Yes))
                Cad.Run("DXF");
            List<Entity> ents = ReadDrawing(dir + "a.dxf");
            Assert.Empty(ents.OfType<Spline>());
            Assert.Single(ents.OfType<Line>());
            Polyline pline = ents.OfType<Polyline>().Single();
            Assert.Equal("CURVE", pline.Layer);
            List<Point3d> points = pline.Vertices();
            Assert.True(points[0].DistanceTo(cps[0]) < 1e-6);
            Assert.True(points[points.Count - 1].DistanceTo(cps[3]) < 1e-6);
            // A cubic Bézier at u = 0.5: (P0 + 3P1 + 3P2 + P3) / 8 = (20, 15).
            Assert.Contains(points, p => p.DistanceTo(new Point3d(20, 15, 0)) < 1e-6);
            Assert.Contains("AC1009", File.ReadAllText(dir + "a.dxf"));
            Assert.Equal(plain, File.ReadAllText(dir + "b.dxf"));
        }

        // LJLK: contour length and inner holes per file, in an Excel sheet. Overlapping lines
        // and duplicate circles count once; a circle as wide as the part is not a hole.
        [Fact]
        public void LjlkListsLengthsAndHoles()
        {
            string dir = Cad.TempDir();
            SaveDrawing(dir + "plate.dxf",
                new Line(new Point3d(0, 0, 0), new Point3d(60, 0, 0)),
                new Line(new Point3d(40, 0, 0), new Point3d(100, 0, 0)),
                new Line(new Point3d(100, 0, 0), new Point3d(100, 50, 0)),
                new Line(new Point3d(100, 50, 0), new Point3d(0, 50, 0)),
                new Line(new Point3d(0, 50, 0), new Point3d(0, 0, 0)),
                new Circle(new Point3d(20, 25, 0), Vector3d.ZAxis, 5),
                new Circle(new Point3d(20, 25, 0), Vector3d.ZAxis, 5),
                new Circle(new Point3d(80, 25, 0), Vector3d.ZAxis, 5));
            SaveDrawing(dir + "disc.dxf", new Circle(new Point3d(0, 0, 0), Vector3d.ZAxis, 50));
            string[] rows;
            using (new Dialogs((object)new[] { dir + "plate.dxf", dir + "disc.dxf" }))
                rows = Cad.Sheet(() => Cad.Run("LJLK"));
            Assert.Equal("文件路径\t文件名\t轮廓长度\t内孔数量", rows[0]);
            Assert.Equal(dir + "\tplate.dxf\t362.83\t2", rows[1]);
            Assert.Equal(dir + "\tdisc.dxf\t314.16\t0", rows[2]);
        }
    }
}
