using System.Linq;
using System.Windows.Forms;
using Xunit;
using ZwSoft.ZwCAD.DatabaseServices;
using ZwSoft.ZwCAD.Geometry;
using Application = ZwSoft.ZwCAD.ApplicationServices.Application;

namespace ZW.NET.Tests
{
    public class PaletteTests
    {
        // Loading opens the palette; a group opens on its header and a command label runs
        // the command (STL here); DIMASSOC is put back to 1 after a command; XSCD shows the
        // palette again after it was closed; unloading saves the panels' positions.
        [Fact]
        public void PaletteGroupRunsItsCommand()
        {
            Database db = Cad.NewDrawing();
            LayerTools.AddLayer(db, "GREEN", 3, "CONTINUOUS");
            Line line = new Line(new Point3d(0, 0, 0), new Point3d(10, 0, 0)) { Layer = "GREEN" };
            Cad.Add(db, line);
            Form palette = System.Windows.Forms.Application.OpenForms.Cast<Form>().Single(f => f.Text == "ZW.NET");
            UserControl3 panel = palette.Controls.OfType<UserControl3>().Single();
            Label header = panel.Controls.OfType<Label>().Single(l => l.Text.Contains("图层"));
            Panel group = panel.Controls.OfType<Panel>().Single(p => (string)p.Tag == (string)header.Tag);
            Cad.Click(header);
            Assert.Equal(25, group.Height);

            Application.SetSystemVariable("DIMASSOC", 2);
            Cad.Click(group.Controls.OfType<Label>().Single(l => (string)l.Tag == "STL"));
            Assert.Equal("1", line.Layer);
            Assert.Equal("1", Application.GetSystemVariable("DIMASSOC").ToString());

            palette.Close();
            Assert.False(palette.Visible);
            Cad.Run("XSCD");
            Assert.True(palette.Visible);

            // Unloading saves where the panels stand; a panel shown later is put back there.
            Cad.Run("SWE");
            Form swe = FormTools.forms.Single(f => (string)f.Tag == "SWE");
            swe.Location = new System.Drawing.Point(210, 160);
            Command command = new Command();
            command.Terminate();
            command.Initialize();
            Assert.Equal("210", (Cad.Dir + "ZW.NET.ini").GetValueOfKey("SWE", "X"));
            Form reopened = new Form();
            reopened.ResetLocation("SWE");
            Assert.Equal(new System.Drawing.Point(210, 160), reopened.Location);
            swe.Close();
        }
    }
}
