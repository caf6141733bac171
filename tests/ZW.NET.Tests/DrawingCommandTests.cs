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
    // The commands that edit the current drawing.
    public class DrawingCommandTests
    {
        // BLK: the selected objects become a block with the picked base point, inserted there,
        // so the geometry stays where it was.
        [Fact]
        public void BlkMakesBlockInPlace()
        {
            Database db = Cad.NewDrawing();
            Cad.Add(db, new Line(new Point3d(10, 5, 0), new Point3d(30, 5, 0)));
            Cad.Add(db, new Circle(new Point3d(20, 15, 0), Vector3d.ZAxis, 4));
            // A cancelled selection leaves the drawing as it is.
            Cad.Run("BLK", "", "10,5");
            Assert.Equal(2, Cad.Entities(db).Count);
            Cad.Run("BLK", "ALL", "10,5");
            BlockReference br = Assert.IsType<BlockReference>(Assert.Single(Cad.Entities(db)));
            Assert.Equal(new Point3d(10, 5, 0), br.Position);
            BlockTableRecord btr = (BlockTableRecord)br.BlockTableRecord.GetObject(OpenMode.ForRead);
            Line line = btr.Cast<ObjectId>().Select(id => id.GetObject(OpenMode.ForRead)).OfType<Line>().Single();
            Assert.Equal(new Point3d(0, 0, 0), line.StartPoint);
            Assert.Equal(new Point3d(10, 5, 0), br.GeometricExtents.MinPoint);
            Assert.Equal(new Point3d(30, 19, 0), br.GeometricExtents.MaxPoint);
        }

        // XGCC: dimension texts are rewritten with their measured values; "<>" keeps the text
        // around it, diameters get %%C and radii R.
        [Fact]
        public void XgccWritesMeasuredValues()
        {
            Database db = Cad.NewDrawing();
            RotatedDimension rotated = DimTools.AddDimRotated(new Point3d(0, 0, 0), new Point3d(100, 30, 0), new Point3d(50, -10, 0), 0);
            AlignedDimension aligned = DimTools.AddDimAligned(new Point3d(0, 0, 0), new Point3d(30, 40, 0), new Point3d(10, 10, 0));
            aligned.DimensionText = "L=<>";
            DiametricDimension diameter = DimTools.AddDimDiametric(new Point3d(0, 0, 0), new Point3d(20, 0, 0));
            RadialDimension radius = DimTools.AddDimRadial(new Point3d(0, 0, 0), new Point3d(0, 12.346, 0));
            foreach (Dimension d in new Dimension[] { rotated, aligned, diameter, radius }) Cad.Add(db, d);
            Cad.Run("XGCC", "ALL");
            Assert.Equal("100", rotated.DimensionText);
            Assert.Equal("L=50", aligned.DimensionText);
            Assert.Equal("%%C20", diameter.DimensionText);
            Assert.Equal("R12.35", radius.DimensionText);
        }

        // YDSF: the selection is moved and scaled into the picked window, centred, with 5% margin
        // on the tighter side.
        [Fact]
        public void YdsfFitsSelectionIntoWindow()
        {
            Database db = Cad.NewDrawing();
            Line line = new Line(new Point3d(0, 0, 0), new Point3d(400, 100, 0));
            Cad.Add(db, line);
            Cad.Run("YDSF", "ALL", "0,0", "200,100");
            // 400 × 100 into 200 × 100: scale 0.95 · 200 / 400 about the window centre (100, 50).
            Assert.True(line.StartPoint.DistanceTo(new Point3d(5, 26.25, 0)) < 1e-9);
            Assert.True(line.EndPoint.DistanceTo(new Point3d(195, 73.75, 0)) < 1e-9);
        }

        // STL: layers are standardised by linetype, then colour, unused layers purged; inside
        // the block editor the command refuses.
        [Fact]
        public void StlStandardisesLayers()
        {
            Database db = Cad.NewDrawing();
            db.LoadLineTypeFile("CENTER", "zwcadiso.lin");
            LayerTools.AddLayer(db, "AXIS", 7, "CENTER");
            LayerTools.AddLayer(db, "YELLOW", 2, "CONTINUOUS");
            LayerTools.AddLayer(db, "UNUSED", 1, "CONTINUOUS");
            Line axis = new Line(new Point3d(0, 0, 0), new Point3d(10, 0, 0)) { Layer = "AXIS" };
            Line yellow = new Line(new Point3d(0, 5, 0), new Point3d(10, 5, 0)) { Layer = "YELLOW" };
            Line red = new Line(new Point3d(0, 9, 0), new Point3d(10, 9, 0)) { Layer = "YELLOW", ColorIndex = 1 };
            Cad.Add(db, axis);
            Cad.Add(db, yellow);
            Cad.Add(db, red);

            Application.SetSystemVariable("BLOCKEDITOR", 1);
            try
            {
                Cad.Run("STL");
            }
            finally
            {
                Application.SetSystemVariable("BLOCKEDITOR", 0);
            }
            Assert.Equal("AXIS", axis.Layer);

            Cad.Run("STL");
            Assert.Equal("2", axis.Layer);
            Assert.Equal("5", yellow.Layer);
            Assert.Equal("0", red.Layer);
            Assert.Equal(256, red.ColorIndex);
            Assert.Equal(ObjectId.Null, LayerTools.GetLayer(db, "UNUSED"));
            Assert.NotEqual(ObjectId.Null, LayerTools.GetLayer(db, "DIM"));
        }

        // LSZ: the panel builds the bolt assembly and inserts it at the picked point; with no
        // standard length for the distance it says so.
        [Fact]
        public void LszInsertsBoltAssembly()
        {
            Database db = Cad.NewDrawing();
            Cad.Run("LSZ");
            Form form = FormTools.forms.Single(f => (string)f.Tag == "LSZ");
            Cad.Field<ComboBox>(form, "comboBoxLX").SelectedItem = "GB/T 5780";
            Cad.Field<ComboBox>(form, "comboBoxGG").SelectedItem = "M20";
            TextBox distance = Cad.Field<TextBox>(form, "textBoxJL");
            distance.Text = "30";
            Console.SetIn(new StringReader("100,50\n"));
            Cad.Click(Cad.Field<Button>(form, "buttonOK"));
            BlockReference br = Assert.IsType<BlockReference>(Assert.Single(Cad.Entities(db)));
            Assert.Equal(new Point3d(100, 50, 0), br.Position);
            // M20 at distance 30 needs 63, so 65; the spec's minimum raises it to 80, and the
            // centre line runs d = 20 beyond the bolt end.
            Assert.Equal(100, br.GeometricExtents.MaxPoint.X - 100, 6);

            distance.Text = "1000";
            using (Dialogs d = new Dialogs())
            {
                Cad.Click(Cad.Field<Button>(form, "buttonOK"));
                Assert.Contains("没有符合夹紧距离的标准螺栓长度", d.Messages);
            }
            Assert.Single(Cad.Entities(db));
            form.Close();
        }
    }
}
