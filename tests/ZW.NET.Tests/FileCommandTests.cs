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

        // Job 5: the outer contour of a plate gets R3 fillets at its sharp corners; the file is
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
            using (Dialogs d = new Dialogs(dir, DialogResult.Yes))
                Cad.Run("BDX");
            Assert.Contains("AC1009", File.ReadAllText(dir + "plate.dxf"));
            List<Entity> ents = ReadDrawing(dir + "plate.dxf");
            List<Arc> fillets = ents.OfType<Arc>().Where(a => Math.Abs(a.Radius - 3) < 1e-6).ToList();
            // Three sharp corners: (0,0), (100,0), (0,60); the corner at the arc is left.
            Assert.Equal(3, fillets.Count);
            Assert.Contains(fillets, a => a.Center.DistanceTo(new Point3d(3, 3, 0)) < 1e-6);
            Assert.Single(ents.OfType<Circle>());
        }
    }
}
