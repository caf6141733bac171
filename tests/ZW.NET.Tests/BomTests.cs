using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Windows.Forms;
using Xunit;
using ZwSoft.ZwCAD.DatabaseServices;
using ZwSoft.ZwCAD.Geometry;

namespace ZW.NET.Tests
{
    // The parts-list commands: BOM, CDE and the SWE weight panel.
    public class BomTests
    {
        /// <summary>A drawing with the title block ZW-100 "支架" (50 kg), made the active one.</summary>
        private static Database Drawing()
        {
            Database db = Cad.NewDrawing();
            Cad.AddBlock(db, "ZwmFrameMain_编码标题栏", new Point3d(1000, 1000, 0), new Dictionary<string, string>
                { ["图样代号"] = "ZW-100", ["图样名称"] = "支架", ["物料编码"] = "", ["材料"] = "", ["重量"] = "50" });
            return db;
        }

        /// <summary>A parts-list row: a 200×8 box at y = 10 × 序号 (when numeric) with the attributes.</summary>
        private static ObjectId Row(Database db, string ids, string symbol, string name, string num, string material,
            string weight, string code = "", string remark = "")
        {
            int.TryParse(ids, out int y);
            List<Entity> box = new List<Entity>();
            box.AddRectangle("0", new Point3d(100, 4, 0), 200, 8);
            return Cad.AddBlock(db, "明细表行", new Point3d(0, 10 * y, 0), new Dictionary<string, string>
            {
                ["序号"] = ids, ["代号"] = symbol, ["名称"] = name, ["数量"] = num, ["材料"] = material,
                ["单重"] = weight, ["备注"] = remark, ["物料编码"] = code,
            }, box.ToArray());
        }

        /// <summary>Runs BOM and returns the Excel sheet it shows, one "|"-joined line per row (columns A–K).</summary>
        private static List<string> RunBom() =>
            Cad.Sheet(() => Cad.Run("BOM")).Select(l => string.Join("|", l.Split('\t').Take(11))).ToList();

        private static List<string> Messages(string command)
        {
            using (Dialogs d = new Dialogs())
            {
                Cad.Run(command);
                return d.Messages;
            }
        }

        // BOM: the uncoded plates get 1100000001 from Material.dat ("#T" prefix and "钢板") and
        // merge with their weights added (KG: count blanked); the flanges merge with their counts
        // added (PC: weight blanked); the angle's metres become its count (35.6 kg / 3.56); names
        // and units come from SAP11.ini; rows are taken in 序号 order.
        [Fact]
        public void BomSheetFromTitleBlockAndPartsList()
        {
            Database db = Drawing();
            Row(db, "5", "ZW-100-05", "角钢∠50X5-2500", "4", "Q235B", "8.9");
            Row(db, "4", "ZW-100-04", "法兰", "3", "", "5", "1100000801");
            Row(db, "3", "ZW-100-03", "法兰", "2", "", "5", "1100000801");
            Row(db, "2", "ZW-100-02", "钢板T8X200X100", "1", "Q235B", "1.5");
            Row(db, "1", "ZW-100-01", "T10X1000X500", "2", "Q235B", "39.25");
            List<string> sheet = RunBom();
            Assert.Equal(new[]
            {
                "层次|物料编码|图号|名称|材料|数量|单位|重量|虚拟件/X|仓库直发/Y|仓库清点/Y",
                "1||ZW-100|支架||1||50|||",
                "2|1100000001|1100000001|钢板|Q235B||KG|80|||",
                "2|1100000801|1100000801|法兰DN100||5|PC||||",
                "2|1100000383|1100000383|角钢∠50×5|Q235B|10|M||||",
            }, sheet);
        }

        // BOM rules: only 10-character codes merge; "直发" wins over "清点"; a "…#" name pattern
        // matches the end of the name only; 花纹 plate in Q235B is looked up as 花纹钢板.
        [Fact]
        public void BomRemarkFlagsShortCodesAndNamePatterns()
        {
            Database db = Drawing();
            Row(db, "1", "A-1", "拉杆φ20圆钢", "1", "Q235", "2.47", "", "直发");
            Row(db, "2", "A-2", "拉φ20圆钢杆", "1", "Q235", "2", "", "清点");
            Row(db, "3", "A-3", "花纹钢板T4X500X300", "1", "Q235B", "4.71", "", "直发清点");
            Row(db, "4", "A-4", "垫块", "2", "", "1", "X-01");
            Row(db, "5", "A-5", "垫块", "3", "", "1", "X-01");
            Assert.Equal(new[]
            {
                "2|1100000701|1100000701|圆钢φ20|Q235||KG|2.47||Y|",
                "2||A-2|拉φ20圆钢杆|Q235|1||2|||Y",
                "2|1100000003|1100000003|花纹钢板|Q235B||KG|4.71||Y|",
                "2|X-01|A-4|垫块||2||2|||",
                "2|X-01|A-5|垫块||3||3|||",
            }, RunBom().Skip(2));
        }

        // BOM: without a title block there is no BOM, only the message.
        [Fact]
        public void BomWithoutTitleBlockSaysSo()
        {
            Database db = Cad.NewDrawing();
            Row(db, "1", "ZW-1", "钢板T10X100X100", "1", "Q235B", "0.79");
            Assert.Equal(new[] { "未发现要生成BOM的内容" }, Messages("BOM"));
        }

        /// <summary>The code server on the add-in's fixed port; waits while another test run holds the port.</summary>
        private static TcpListener StartCodeServer()
        {
            for (int i = 0; ; i++)
            {
                try { return CodeServerStub.CodeServer.Start(Cad.Dir + "codes.tsv", CodeServerStub.CodeServer.DefaultPort); }
                catch (SocketException) when (i < 150) { System.Threading.Thread.Sleep(200); }
            }
        }

        // CDE: against the code server, the rows with another description (2), an invalid
        // code (3) and an unknown code (4) are listed; the matching and uncoded rows are not.
        // With the server stopped, the message says the database cannot be reached.
        [Fact]
        public void CdeListsRowsThatDifferFromCodeServer()
        {
            Database db = Drawing();
            Row(db, "1", "C-1", "钢 板", "1", "Q235B", "1", "1100000001");
            Row(db, "2", "C-2", "角钢∠63×6", "1", "Q235B", "1", "1100000385");
            Row(db, "3", "C-3", "工字钢I12.6", "1", "Q235B", "1", "1100000602");
            Row(db, "4", "C-4", "螺栓", "1", "", "1", "1100009999");
            Row(db, "5", "C-5", "垫块", "1", "", "1");
            TcpListener server = StartCodeServer();
            try
            {
                using (Dialogs d = new Dialogs())
                {
                    Cad.Run("CDE");
                    CDE_Form1 form = (CDE_Form1)d.Forms.Single();
                    Assert.Equal(new[] { "2", "3", "4" }, form.BomItems.Select(i => i.IDS));
                }
            }
            finally { server.Stop(); }
            Assert.Equal(new[] { "无法连接编码表数据库" }, Messages("CDE"));
        }

        // CDE: the parts-list checks stop CDE before the server is asked.
        [Fact]
        public void CdeChecksSequenceNumbersAndSymbols()
        {
            Database db = Drawing();
            Row(db, "1", "D-1", "垫块", "1", "", "1");
            Row(db, "2A", "D-2", "垫块", "1", "", "1");
            Assert.Equal(new[] { "明细表序号2A不是一个有效的序号" }, Messages("CDE"));

            db = Drawing();
            Row(db, "1", "D-1", "垫块", "1", "", "1");
            Row(db, "0", "D-2", "垫块", "1", "", "1");
            Assert.Equal(new[] { "明细表序号不能为0" }, Messages("CDE"));

            db = Drawing();
            Row(db, "1", "D-1", "垫块", "1", "", "1");
            Row(db, "2", "d-1", "垫块", "1", "", "1");
            Assert.Equal(new[] { "代号 D-1 出现重复" }, Messages("CDE"));
        }

        private static SWE_Form1 Swe()
        {
            Cad.Run("SWE");
            return (SWE_Form1)FormTools.forms.Single(f => (string)f.Tag == "SWE");
        }

        // SWE: plate 10×1000×500 → 39.25 kg; the 型材 tab lists the types of Weight.dat (not
        // 板材) and [12.6 × 2000 mm → 24.64 kg; tube Ø100/Ø80 × 1000 → 22.2 kg, the label switches
        // the bore to a wall of 10 (same weight), and a wall of 5 gives 11.71 kg.
        [Fact]
        public void SweCalculatesPlateProfileAndTubeWeights()
        {
            SWE_Form1 form = Swe();
            Cad.Field<TextBox>(form, "textBoxBC_HD").Text = "10";
            Cad.Field<TextBox>(form, "textBoxBC_CD").Text = "1000";
            Cad.Field<TextBox>(form, "textBoxBC_KD").Text = "500";
            Assert.Equal("39.25", Cad.Field<TextBox>(form, "textBoxBC_ZL").Text);

            ComboBox type = Cad.Field<ComboBox>(form, "comboBoxXC_XH");
            Assert.Equal(new[] { "角钢", "槽钢", "工字钢", "圆钢" }, type.Items.Cast<string>());
            type.SelectedItem = "槽钢";
            ComboBox spec = Cad.Field<ComboBox>(form, "comboBoxXC_GG");
            Assert.Equal(new[] { "[10", "[12.6" }, spec.Items.Cast<string>());
            spec.SelectedItem = "[12.6";
            Cad.Field<TextBox>(form, "textBoxXC_CD").Text = "2000";
            Assert.Equal("24.64", Cad.Field<TextBox>(form, "textBoxXC_ZL").Text);
            // A cleared or non-numeric length leaves no weight to write.
            Button profileOk = Cad.Field<Button>(form, "buttonXC_OK");
            Assert.True(profileOk.Enabled);
            Cad.Field<TextBox>(form, "textBoxXC_CD").Text = "";
            Assert.Equal("", Cad.Field<TextBox>(form, "textBoxXC_ZL").Text);
            Assert.False(profileOk.Enabled);
            Cad.Field<TextBox>(form, "textBoxXC_CD").Text = "2m";
            Assert.Equal("#VALUE!", Cad.Field<TextBox>(form, "textBoxXC_ZL").Text);
            Assert.False(profileOk.Enabled);

            Cad.Field<TextBox>(form, "textBoxGZ_WJ").Text = "100";
            Cad.Field<TextBox>(form, "textBoxGZ_NJ").Text = "80";
            Cad.Field<TextBox>(form, "textBoxGZ_CD").Text = "1000";
            TextBox tube = Cad.Field<TextBox>(form, "textBoxGZ_ZL");
            Assert.Equal("22.2", tube.Text);
            Label bore = Cad.Field<Label>(form, "labelGZ_NJ");
            Cad.Click(bore);
            Assert.Equal("壁厚", bore.Text);
            Assert.Equal("10", Cad.Field<TextBox>(form, "textBoxGZ_NJ").Text);
            Assert.Equal("22.2", tube.Text);
            Cad.Field<TextBox>(form, "textBoxGZ_NJ").Text = "5";
            Assert.Equal("11.71", tube.Text);
            Cad.Click(bore);
            Assert.Equal("内径", bore.Text);
            Assert.Equal("90", Cad.Field<TextBox>(form, "textBoxGZ_NJ").Text);
        }

        // SWE: the plate button writes the plate weight into the picked row; the 自动 tab fills
        // the plate (39.25) and angle (2.5 m × 3.56 = 8.9) rows from Material.dat and Weight.dat and
        // leaves the row coded 11… (an assembly) alone.
        [Fact]
        public void SweWritesWeightsIntoPartsList()
        {
            Database db = Drawing();
            ObjectId plate = Row(db, "1", "S-1", "钢板T10X1000X500", "1", "Q235B", "");
            ObjectId angle = Row(db, "2", "S-2", "角钢∠50×5-2500", "2", "Q235B", "1");
            ObjectId assembly = Row(db, "3", "S-3", "钢板T10X1000X500", "1", "Q235B", "7", "1100000001");
            ObjectId picked = Row(db, "4", "S-4", "垫板", "1", "Q235B", "");
            SWE_Form1 form = Swe();
            Cad.Field<TextBox>(form, "textBoxBC_HD").Text = "10";
            Cad.Field<TextBox>(form, "textBoxBC_CD").Text = "200";
            Cad.Field<TextBox>(form, "textBoxBC_KD").Text = "100";
            Console.SetIn(new StringReader("100,44\n"));
            Cad.Click(Cad.Field<Button>(form, "buttonBC_OK"));
            Assert.Equal("1.57", picked.GetAttribute("单重"));

            using (Dialogs d = new Dialogs())
            {
                Cad.Click(Cad.Field<Button>(form, "buttonZD_OK"));
                Assert.Equal(new[] { "明细表重量填写完成" }, d.Messages);
            }
            Assert.Equal("39.25", plate.GetAttribute("单重"));
            Assert.Equal("8.9", angle.GetAttribute("单重"));
            Assert.Equal("7", assembly.GetAttribute("单重"));
            Assert.Equal("1.57", picked.GetAttribute("单重"));
        }
    }
}
