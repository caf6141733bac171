using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Forms;
using Xunit;
using ZwSoft.ZwCAD.DatabaseServices;
using ZwSoft.ZwCAD.Geometry;

namespace ZW.NET.Tests
{
    // The helper library as the commands and panels call it, and the rules the commands rest
    // on (the contour fillets of DYJ and BDX, the merging of lines and circles).
    public class LibraryTests
    {
        private static bool Near(Point3d a, Point3d b) => a.DistanceTo(b) < 1e-6;
        private static Point3d P(double x, double y, double z = 0) => new Point3d(x, y, z);
        private static string Text(Line l) => l.StartPoint.X + "," + l.StartPoint.Y + "-" + l.EndPoint.X + "," + l.EndPoint.Y;

        private static List<Entity> BlockEntities(ObjectId btrId) =>
            ((BlockTableRecord)btrId.GetObject(OpenMode.ForRead)).Cast<ObjectId>().Select(id => (Entity)id.GetObject(OpenMode.ForRead)).ToList();

        private static Extents3d Extents(IEnumerable<Entity> ents)
        {
            Extents3d e = new Extents3d();
            foreach (Entity ent in ents) e.AddExtents(ent.GeometricExtents);
            return e;
        }

        /// <summary>Each end of each curve meets an end of another one: the outline is closed.</summary>
        private static void AssertClosed(IEnumerable<Entity> ents)
        {
            List<Curve> curves = ents.OfType<Curve>().ToList();
            foreach (Curve c in curves)
                foreach (Point3d p in new[] { c.StartPoint, c.EndPoint })
                    Assert.True(curves.Any(o => o != c && (Near(o.StartPoint, p) || Near(o.EndPoint, p))), "open end at " + p);
        }

        [Fact]
        public void BoltAssemblyTakesFirstStandardLength()
        {
            Database db = Cad.NewDrawing();
            using (Transaction tr = db.TransactionManager.StartTransaction())
            {
                // GB/T 5781 M10 at 30: 30 + washer 2 + spring washer 2.6 + nut 9.5 + 0.3·10 = 47.1,
                // so 50: the bolt end, with the centre line d past it.
                List<Entity> bolt = BlockEntities(EntTools.BoltAssembly("GB/T 5781", "M10", 30));
                Assert.Equal(50, Extents(bolt.Where(e => e.Layer == "0")).MaxPoint.X, 6);
                Line axis = bolt.OfType<Line>().Single(l => l.Layer == "2");
                Assert.Equal(60, Math.Max(axis.StartPoint.X, axis.EndPoint.X), 6);
                // GB/T 5780 M20 at 30 needs 63, so 65, below the spec's shortest bolt: 80 is taken.
                Assert.Equal(80, Extents(BlockEntities(EntTools.BoltAssembly("GB/T 5780", "M20", 30)).Where(e => e.Layer == "0")).MaxPoint.X, 6);
                // 90 + 17.1 gives 110, longer than the longest M10 bolt (100): no block.
                Assert.Equal(ObjectId.Null, EntTools.BoltAssembly("GB/T 5781", "M10", 90));
                tr.Commit();
            }
        }

        [Fact]
        public void SectionBlocksAndFillets()
        {
            Database db = Cad.NewDrawing();
            using (Transaction tr = db.TransactionManager.StartTransaction())
            {
                // Tube 100 × 50 × 4: two closed walls, arcs R4 and R8 on one centre per corner.
                List<Entity> tube = BlockEntities(EntTools.RectangularTube(100, 50, 4));
                List<Entity> wall = tube.Where(e => e.Layer == "0").ToList();
                AssertClosed(wall);
                Assert.True(Near(P(-50, -25), Extents(wall).MinPoint) && Near(P(50, 25), Extents(wall).MaxPoint));
                Assert.Equal(new[] { 4.0, 8.0 }, wall.OfType<Arc>().Where(a => Near(a.Center, P(42, 17))).Select(a => a.Radius).OrderBy(r => r));
                Assert.Equal(2, tube.Count(e => e.Layer == "2"));

                // Angle steel 50 × 40 × 5, root radius 5.5.
                List<Entity> angle = BlockEntities(EntTools.AngleSteel(50, 40, 5, 5.5));
                AssertClosed(angle);
                Assert.True(Near(P(40, 50), Extents(angle).MaxPoint));
                Assert.Contains(angle.OfType<Arc>(), a => Near(a.Center, P(10.5, 10.5)) && a.Radius == 5.5);

                // Channel 100 × 48 × 5.3, root radius 8.5.
                List<Entity> channel = BlockEntities(EntTools.Channel(100, 48, 5.3, 8.5));
                List<Entity> channelOutline = channel.Where(e => e.Layer == "0").ToList();
                AssertClosed(channelOutline);
                Assert.True(Near(P(0, -50), Extents(channelOutline).MinPoint) && Near(P(48, 50), Extents(channelOutline).MaxPoint));
                Assert.Equal(4, channelOutline.OfType<Arc>().Count());

                // A fillet touches both edges of its corner: square to its radius at each end.
                Assert.True(Near(P(3, 3), EntTools.AddFillet("0", P(0, 0), Math.PI, 1.5 * Math.PI, 3).Center));
                Arc fillet = EntTools.AddFillet("0", P(48, -39), 0, Math.PI / 2 - Math.Atan(0.1), 4.25);
                foreach (Point3d t in new[] { fillet.StartPoint, fillet.EndPoint })
                    Assert.Equal(0, (t - fillet.Center).DotProduct(t - P(48, -39)), 6);
                tr.Commit();
            }
        }

        [Fact]
        public void LineToolsDrawArms()
        {
            List<Entity> ents = new List<Entity>();
            // A negative arm starts the line beyond the centre; Z is dropped; a zero sum is skipped.
            ents.AddLine("1", P(10, 5, 3), -2, 5, 4, 4);
            ents.AddLine("1", P(0, 0), 3, -3, 0, 0);
            // A cross without width is its vertical arm only.
            ents.AddLine("2", P(0, 0), 0, 6);
            Assert.Equal(new[] { "12,5-15,5", "10,1-10,9", "0,-3-0,3" }, ents.Cast<Line>().Select(Text));
            Assert.All(ents, e => Assert.Equal(0, ((Line)e).StartPoint.Z));

            Line line = new Line(P(1, 0), P(2, 0));
            Assert.Same(line, line.RotateBy(Math.PI / 2, P(0, 0)));
            Assert.True(Near(P(0, 1), line.StartPoint) && Near(P(0, 2), line.EndPoint));
        }

        [Fact]
        public void ArcToolsThreePointArcRunsThroughTheMiddlePoint()
        {
            Point3d c = P(10, 10);
            Func<double, Point3d> on = deg => c + new Vector3d(5 * Math.Cos(deg * Math.PI / 180), 5 * Math.Sin(deg * Math.PI / 180), 0);
            Arc upper = ArcTools.AddArc("0", on(150), on(90), on(30));
            Assert.True(Near(c, upper.Center));
            Assert.Equal(5, upper.Radius, 9);
            Assert.Equal(30, upper.StartAngle * 180 / Math.PI, 6);
            Assert.Equal(150, upper.EndAngle * 180 / Math.PI, 6);
            // Through 270° the arc runs counter-clockwise from 150° round to 30°.
            Arc lower = ArcTools.AddArc("0", on(30), on(270), on(150));
            Assert.Equal(150, lower.StartAngle * 180 / Math.PI, 6);
            Assert.Equal(30, lower.EndAngle * 180 / Math.PI, 6);
            // Points on one line: an empty arc.
            Assert.Equal(0, ArcTools.AddArc("0", P(0, 0), P(1, 1), P(2, 2)).Radius);
        }

        [Fact]
        public void CircleAndEllipseTools()
        {
            Circle circle = CircleTools.AddCircle("3", P(0, 0, 5), P(2, 0, 5), P(0, 2, 5));
            Assert.True(Near(P(1, 1, 0), circle.Center));
            Assert.Equal(Math.Sqrt(2), circle.Radius, 9);
            Assert.Equal("3", circle.Layer);

            // The major axis lies along X, half the absolute length; the ratio is width / length.
            Ellipse ellipse = EllipseTools.AddEllipse("3", P(4, 4), -10, 4);
            Assert.Equal(new Vector3d(5, 0, 0), ellipse.MajorAxis);
            Assert.Equal(0.4, ellipse.RadiusRatio, 9);
            Assert.Equal("3", ellipse.Layer);
            // A width bigger than the length: the major axis lies along Y.
            Ellipse tall = EllipseTools.AddEllipse("3", P(4, 4), 4, 10);
            Assert.Equal(new Vector3d(0, 5, 0), tall.MajorAxis);
            Assert.Equal(0.4, tall.RadiusRatio, 9);
        }

        [Fact]
        public void DimToolsMeasureTheirPoints()
        {
            Point3d a = P(0, 0), b = P(30, 40);
            List<Entity> ents = new List<Entity>();
            // Rotation π/2 measures the vertical distance; "<>" keeps the measured value in the text.
            ents.AddDimRotated(a, b, P(-10, 0), Math.PI / 2, "L=", "mm");
            ents.AddDimRotated(a, b, P(0, -10), P(15, -20), 0);
            List<Dimension> dims = new List<Dimension>();
            dims.AddDimAligned(a, b, P(0, 10), Matrix3d.Scaling(2, Point3d.Origin));
            dims.AddDimDiametric(P(-10, 0), P(10, 0), 1, Matrix3d.Displacement(new Vector3d(5, 5, 0)));
            dims.AddDimRadial(P(0, 0), P(0, 7));
            RotatedDimension vertical = (RotatedDimension)ents[0], offset = (RotatedDimension)ents[1];
            Assert.Equal(40, vertical.Measurement, 9);
            Assert.Equal("L=<>mm", vertical.DimensionText);
            Assert.Equal(30, offset.Measurement, 9);
            Assert.False(offset.UsingDefaultTextPosition);
            Assert.True(Near(P(15, -20), offset.TextPosition) && Near(P(0, -10), offset.DimLinePoint));
            Assert.Equal(new[] { 100, 20, 7.0 }, dims.Select(d => Math.Round(d.Measurement, 9)));
            Assert.Equal(1, dims[1].Dimdec);
            Assert.True(Near(P(-5, 5), ((DiametricDimension)dims[1]).ChordPoint));
            Assert.All(ents.Concat(dims), d => Assert.Equal("DIM", d.Layer));
        }

        [Fact]
        public void BlockToolsDefineInsertReadAndExplode()
        {
            string dir = Cad.TempDir();
            FileCommandTests.SaveDrawing(dir + "法兰.dxf", new Circle(P(0, 0), Vector3d.ZAxis, 20));
            Database db = Cad.NewDrawing();
            using (Transaction tr = db.TransactionManager.StartTransaction())
            {
                ObjectId btr = db.AddBlockTableRecord(new List<Entity>
                {
                    new Line(P(0, 0), P(10, 0)),
                    new AttributeDefinition { Tag = "Qty", TextString = "1", Position = P(0, 5) },
                    new AttributeDefinition { Tag = "名称", TextString = "?" },
                });
                Assert.StartsWith("A$C", ((BlockTableRecord)btr.GetObject(OpenMode.ForRead)).Name);
                // Values are taken by the upper-cased tag; a tag not given keeps its default text.
                ObjectId br = db.CurrentSpaceId.AddBlockReference("0", btr, P(100, 50), new Scale3d(2), Math.PI / 2,
                    new Dictionary<string, string> { { "QTY", "4" } });
                Assert.Equal("4", br.GetAttribute("Qty"));
                Assert.Equal("?", br.GetAttribute("名称"));
                Assert.Equal("", br.GetAttribute("重量"));
                AttributeReference qty = ((BlockReference)br.GetObject(OpenMode.ForRead)).AttributeCollection
                    .Cast<ObjectId>().Select(id => (AttributeReference)id.GetObject(OpenMode.ForRead)).First();
                Assert.True(Near(P(90, 50), qty.Position));

                // Exploding leaves the line where the reference showed it; the reference goes, and
                // the definition with its last reference.
                ObjectId other = db.CurrentSpaceId.AddBlockReference("0", btr, P(0, 0), new Scale3d(1), 0);
                br.Explode();
                Line line = Cad.Entities(db).OfType<Line>().Single();
                Assert.True(Near(P(100, 50), line.StartPoint) && Near(P(100, 70), line.EndPoint));
                Assert.True(br.IsErased && !btr.IsErased);
                other.Explode();
                Assert.True(btr.IsErased);

                // A DXF file becomes a definition named after the file, read only once ...
                ObjectId flange = db.Wblock(dir + "法兰.dxf", true);
                Assert.Equal("法兰", ((BlockTableRecord)flange.GetObject(OpenMode.ForRead)).Name);
                Assert.Equal(20, BlockEntities(flange).OfType<Circle>().Single().Radius);
                Assert.Equal(flange, db.Wblock(dir + "法兰.dxf", true));
                // ... or, inserted by file name, a definition under a new name.
                BlockReference byFile = (BlockReference)db.CurrentSpaceId.AddBlockReference("0", dir + "法兰.dxf", P(0, 0), new Scale3d(1), 0).GetObject(OpenMode.ForRead);
                Assert.StartsWith("A$C", byFile.Name);
                Assert.Single(BlockEntities(byFile.BlockTableRecord).OfType<Circle>());
                tr.Commit();
            }
        }

        [Fact]
        public void PolylineToolsRectangleAndVertices()
        {
            List<Entity> ents = new List<Entity>();
            ents.AddRectangle("3", P(10, 5), 20, 10);
            Polyline pline = (Polyline)ents.Single();
            Assert.True(pline.Closed);
            Assert.Equal("3", pline.Layer);
            // Counter-clockwise from the lower left; a closed polyline repeats its first vertex.
            Assert.Equal(new[] { P(0, 0), P(20, 0), P(20, 10), P(0, 10), P(0, 0) }, pline.Vertices());
            pline.Closed = false;
            Assert.Equal(4, pline.Vertices().Count);
        }

        [Fact]
        public void DataToolsReadMaterialAndIndexFiles()
        {
            string dir = Cad.TempDir();
            File.WriteAllText(dir + "Material.dat", "编码\t名称\t材料\n1101\t#钢板/#花纹板\tq235/Q345\n#\t注释\tQ235\n\t无编码\tQ235\n1102\t圆 钢\n");
            List<DataTools.Material_Item> materials = DataTools.LoadMaterial(dir + "Material.dat");
            // The header, the "#" row and the row without a code are skipped; fields are formatted.
            Assert.Equal(new[] { "1101", "1102" }, materials.Select(m => m.Code));
            Assert.Equal("Q235/Q345", materials[0].Material);
            Assert.Equal("圆钢", materials[1].Name);
            Assert.Equal("", materials[1].Material);
            Assert.Equal("1101", materials.LinqToMaterial("钢板 δ10", "q235"));
            Assert.Empty(DataTools.LoadMaterial(dir + "none.dat"));

            File.WriteAllText(dir + "index.dat", "结果\t键\nC001◆S-01◆底板◆3◆Q235◆12.5◆焊接\tb \t a\t\n\tX\tY\n");
            List<DataTools.Index_Item> index = DataTools.LoadIndex(dir + "index.dat");
            // Keys are trimmed, upper-cased, sorted and tab-joined; a row without a result is
            // skipped.
            Assert.Equal("A\tB\t", index.Single().Search);
            Assert.StartsWith("C001◆", index.LinqToIndex(new[] { "b", " A", "" }));
            Assert.Equal("", index.LinqToIndex(new[] { "A" }));
            BomItem item = index.LinqToMxb(new[] { "A", "B" });
            Assert.Equal(new object[] { "C001", "S-01", "底板", 3, "Q235", 12.5, "焊接" },
                new object[] { item.Code, item.Symbol, item.Name, item.NUM, item.Material, item.Weight, item.Remark });
        }

        private static byte[] ReadExactly(Socket s, int n)
        {
            byte[] data = new byte[n];
            for (int got = 0; got < n; ) got += s.Receive(data, got, n - got, SocketFlags.None);
            return data;
        }

        [Fact]
        public async Task SocketToolsFrameAndReadMessages()
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            try
            {
                using (Socket client = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp))
                {
                    client.Connect((IPEndPoint)listener.LocalEndpoint);
                    using (Socket server = listener.AcceptSocket())
                    {
                        // On the wire: a 4-byte length, then the bytes.
                        byte[] small = Encoding.UTF8.GetBytes("Code\t1101");
                        Assert.Equal(small.Length, client.SendVarData(small));
                        Assert.Equal(small.Length, BitConverter.ToInt32(ReadExactly(server, 4), 0));
                        Assert.Equal(small, ReadExactly(server, small.Length));
                        // A large message arrives whole, then the next, then one whose length
                        // comes in two pieces; a peer that closes inside a message gives null.
                        byte[] big = Enumerable.Range(0, 1000000).Select(i => (byte)(i * 7)).ToArray();
                        Task<byte[][]> received = Task.Run(() => new[] { server.RecieveVarData(), server.RecieveVarData(), server.RecieveVarData(), server.RecieveVarData() });
                        client.SendVarData(big);
                        client.SendVarData(small);
                        client.Send(BitConverter.GetBytes(small.Length), 0, 1, SocketFlags.None);
                        System.Threading.Thread.Sleep(300);
                        client.Send(BitConverter.GetBytes(small.Length), 1, 3, SocketFlags.None);
                        client.Send(small);
                        client.Send(BitConverter.GetBytes(10));
                        client.Send(new byte[3]);
                        client.Shutdown(SocketShutdown.Send);
                        Assert.Same(received, await Task.WhenAny(received, Task.Delay(20000)));
                        byte[][] got = await received;
                        Assert.Equal(big, got[0]);
                        Assert.Equal(small, got[1]);
                        Assert.Equal(small, got[2]);
                        Assert.Null(got[3]);
                    }
                }
            }
            finally { listener.Stop(); }

            // Values are read up to "#", items after it.
            List<string> msg = new List<string> { "Code\t1101", "Message\tok", "#", "Valid\tX", "Code\t2" };
            Assert.Equal("1101", msg.GetValue("Code"));
            Assert.Equal("", msg.GetValue("Valid"));
            Assert.Equal("", msg.GetValue("Cod"));
            Assert.Equal(new[] { "Valid\tX", "Code\t2" }, msg.GetItems());
            msg.SetValue("Message", "新");
            msg.SetValue("Valid", "Y");
            Assert.Equal(new[] { "Code\t1101", "Message\t新", "#", "Valid\tX", "Code\t2" }, msg);
        }

        [Fact]
        public void IniToolsReadAndWriteRealFiles()
        {
            string dir = Cad.TempDir(), ini = dir + "设置.ini";
            string saved = INITools.IniFileName;
            try
            {
                // The extension form (as PLDY writes) and the IniFileName form (as Terminate).
                INITools.SetValueOfKey(ini, "PLDY", "HD", "1");
                INITools.IniFileName = ini;
                INITools.SetValueOfKey("窗口", "标题", "零件图 A");
                string text = File.ReadAllText(ini);
                Assert.Contains("[PLDY]", text);
                Assert.Contains("标题=零件图 A", text);
                Assert.Equal("1", INITools.GetValueOfKey("PLDY", "HD"));
                INITools.GetValueOfKey("窗口", "标题", out string title);
                Assert.Equal("零件图 A", title);
                Assert.Equal("零件图 A", ini.GetValueOfKey("窗口", "标题"));
                Assert.Equal("", INITools.GetValueOfKey("PLDY", "X"));
                Assert.Equal("", ini.GetValueOfKey("无", "HD"));

                // A file written by hand, read as BOM reads SAP11.ini.
                File.WriteAllText(dir + "SAP11.ini", "[NAME]\n110001=钢板\n[UNIT]\n110001=KG\n");
                INITools.IniFileName = dir + "SAP11.ini";
                INITools.GetValueOfKey("NAME", "110001", out string name);
                INITools.GetValueOfKey("UNIT", "110001", out string unit);
                Assert.Equal("钢板/KG", name + "/" + unit);
            }
            finally { INITools.IniFileName = saved; }
        }

        [Fact]
        public void FileToolsListCopyAndText()
        {
            string root = Cad.TempDir();
            foreach (string f in new[] { "s1/d/e.dxf", "a.dxf", "s1/b.dxf", "s2/d/f.dxf", "s2/c.dxf" })
            {
                Directory.CreateDirectory(Path.GetDirectoryName(root + f));
                File.WriteAllText(root + f, "");
            }
            // Breadth first: every file of a level before the next level.
            List<string> all = FileTools.GetFiles(root, 10);
            Assert.Equal(new[] { 0, 1, 1, 2, 2 }, all.Select(f => f.Substring(root.Length).Count(ch => ch == '/')));
            // The scan stops one file past the limit, so callers see the folder is too big.
            Assert.Equal(all.Take(3), FileTools.GetFiles(root, 2));

            string src = root + "a.dxf", dst = root + "copy/标题栏.dwg";
            Directory.CreateDirectory(root + "copy");
            File.WriteAllText(src, "v1");
            FileTools.UpdateFile(src, dst, FileAttributes.ReadOnly);
            Assert.Equal("v1", File.ReadAllText(dst));
            Assert.True(File.GetAttributes(dst).HasFlag(FileAttributes.ReadOnly));
            // Same time: left alone; another time (even older): copied over the read-only file.
            File.WriteAllText(src, "v2");
            File.SetLastWriteTime(src, new DateTime(2020, 1, 1));
            File.SetLastWriteTime(dst, new DateTime(2020, 1, 1));
            FileTools.UpdateFile(src, dst, FileAttributes.ReadOnly);
            Assert.Equal("v1", File.ReadAllText(dst));
            File.SetLastWriteTime(src, new DateTime(2019, 1, 1));
            FileTools.UpdateFile(src, dst, FileAttributes.ReadOnly);
            Assert.Equal("v2", File.ReadAllText(dst));
            Assert.True(File.GetAttributes(dst).HasFlag(FileAttributes.ReadOnly));

            new List<string> { "板材", "7.85" }.WriteTXT(root + "w.txt");
            new List<string> { "型材" }.WriteTXT(root + "w.txt");
            Assert.Equal(new[] { "型材" }, FileTools.ReadTXT(root + "w.txt"));
            Assert.Empty(FileTools.ReadTXT(root + "none.txt"));
        }

        [Fact]
        public void StringToolsCutNamesAndFormat()
        {
            Assert.Equal("ab", "abc".Left(2));
            Assert.Equal("bc", "abc".Right(2));
            Assert.Equal("", "abc".Left(4));
            Assert.Equal("", "abc".Right(4));
            foreach (string path in new[] { @"C:\图纸\A.1.dwg", "/tmp/图纸/A.1.dwg" })
            {
                Assert.Equal("A.1.dwg", path.GetShortName());
                Assert.Equal("A.1", path.GetMainName());
                Assert.Equal(path.Substring(0, path.Length - 7), path.GetFilePath());
            }
            Assert.Equal("A", "A".GetMainName());
            Assert.Equal("", "A.dwg".GetFilePath());
            Assert.True("12.5".IsNumeric() && "-3".IsNumeric() && "+.5".IsNumeric());
            Assert.False("1e5".IsNumeric() || "12a".IsNumeric() || "1.2.3".IsNumeric());
            Assert.Equal("M16(A)φ20,φ5°", "m16（a） %%c20，\tΦ5%%d\n".FormatString());
            Assert.Equal("900150983cd24fb0d6963f7d28e17f72", "abc".GetMD5());
            // A file another reader holds open is hashed too.
            string file = Cad.TempDir() + "abc.txt";
            File.WriteAllText(file, "abc");
            using (File.OpenRead(file))
                Assert.Equal("900150983cd24fb0d6963f7d28e17f72", file.GetFileMD5());
        }

        /// <summary>Answers FormTools.InputBox from a timer: each step "text|button" types into
        /// the box and clicks; message boxes are closed and their texts kept.</summary>
        private static string AnswerInputBox(Func<string> show, List<string> messages, params string[] steps)
        {
            Queue<string> todo = new Queue<string>(steps);
            bool busy = false;
            using (Timer timer = new Timer { Interval = 50 })
            {
                timer.Tick += (s, e) =>
                {
                    List<Form> open = System.Windows.Forms.Application.OpenForms.Cast<Form>().Where(f => f.Visible && f.Modal && f.DialogResult == DialogResult.None).ToList();
                    Form box = open.FirstOrDefault(f => f.GetType().Name == "MessageBoxForm");
                    if (box != null)
                    {
                        messages.Add(Cad.Field<string>(box, "msgbox_text"));
                        box.DialogResult = DialogResult.OK;
                        return;
                    }
                    Form input = open.FirstOrDefault(f => f.Text == "输入");
                    if (input == null || busy || todo.Count == 0) return;
                    string[] step = todo.Dequeue().Split('|');
                    Panel panel = input.Controls.OfType<Panel>().Single();
                    panel.Controls.OfType<TextBox>().Single().Text = step[0];
                    Button button = panel.Controls.OfType<Button>().Single(b => b.Text == step[1]);
                    busy = true;
                    // Clicked after this tick, so the timer can answer the message box it opens.
                    input.BeginInvoke(new Action(() => { Cad.Click(button); busy = false; }));
                };
                timer.Start();
                return show();
            }
        }

        [Fact]
        public void InputBoxKeepsAskingUntilTheValueIsInRange()
        {
            Cad.Load();
            List<string> messages = new List<string>();
            // Not a number, then out of range: a warning each time and the box stays; the value
            // accepted comes back as a number.
            Assert.Equal("42.5", AnswerInputBox(() => FormTools.InputBox("3", "长度", "输入", 0, 100), messages, "abc|确定", "150|确定", "42.50|确定"));
            Assert.Equal(new[] { "请输入0-100之间的数值", "请输入0-100之间的数值" }, messages);
            // Cancel gives back the value passed in.
            Assert.Equal("3", AnswerInputBox(() => FormTools.InputBox("3", "长度", "输入", 0, 100), messages, "77|取消"));
            Assert.Equal(2, messages.Count);
        }

        [Fact]
        public void MathToolsAnglesCentresAndNurbs()
        {
            Assert.Equal(Math.PI / 2, MathTools.GetAngleBy3Points(1, 0, 0, 0, 0, 1), 9);
            Assert.True(MathTools.GetCenterBy3Points(0, 0, 2, 0, 0, 2, out double x, out double y));
            Assert.Equal(new[] { 1.0, 1.0 }, new[] { x, y });
            Assert.False(MathTools.GetCenterBy3Points(0, 0, 1, 1, 3, 3, out x, out y));
            Assert.True(MathTools.IsCollinear(0, 0, 10, 0, 5, 0.0005, 0.001));
            Assert.False(MathTools.IsCollinear(0, 0, 10, 0, 5, 0.01, 0.001));
            // A right angle whose rounding makes l3² − l1² − l2² slightly negative is still one:
            // no tangent centre.
            Assert.False(MathTools.GetTangentCenterBy3Points(1, 1, 0, 0, -1, 1, out x, out y));
            // Quadratic B-spline bases on clamped knots at an inner u: they sum to one.
            double[] knots = { 0, 0, 0, 1, 2, 3, 3, 3 };
            double[] bases = Enumerable.Range(0, 5).Select(i => MathTools.NurbsBase(i, 2, 1.5, knots)).ToArray();
            Assert.Equal(new[] { 0, 0.125, 0.75, 0.125, 0 }, bases.Select(b => Math.Round(b, 9)));
            Assert.Equal(1, bases.Sum(), 9);
        }

        [Fact]
        public void PointToolsTangentsAndExtents()
        {
            // Clockwise from the direction to the centre first.
            Point3dCollection tangents = P(0, 0, 7).GetTangentPoints(P(0, 5), 3);
            Assert.True(Near(P(2.4, 3.2), tangents[0]) && Near(P(-2.4, 3.2), tangents[1]));
            Assert.Empty(P(4, 0).GetTangentPoints(P(5, 0), 3));
            Extents3d e = P(10, 0, 4).GetExtents3d(P(0, 8, 2));
            Assert.True(Near(P(0, 0), e.MinPoint) && Near(P(10, 8), e.MaxPoint));
            Assert.Equal(5, P(0, 0, 5).Distance2dTo(P(3, 4)), 9);
        }

        // A plate with a step of 8 (B, C), a notch of 4 (H–K) and a flat peak of 153° at F.
        private static readonly Point3d[] Plate = { P(0, 0), P(60, 0), P(60, -8), P(100, -8), P(100, 60), P(50, 72), P(0, 60), P(0, 30), P(-4, 30), P(-4, 12), P(0, 12) };

        private static Entity[] Outline(Point3d[] pts) =>
            pts.Select((p, i) => (Entity)new Line(p, pts[(i + 1) % pts.Length])).ToArray();

        /// <summary>The plate corners (A, B, …) the fillet arcs sit at, and their radii.</summary>
        private static string Fillets(IEnumerable<Entity> ents) =>
            string.Join(" ", ents.OfType<Arc>().Select(a => (char)('A' + Array.IndexOf(Plate, Plate.OrderBy(p => p.DistanceTo(a.Center)).First())) + "" + Math.Round(a.Radius, 6)).OrderBy(s => s));

        [Fact]
        public void ContourFilletsKeepTheirLimits()
        {
            // DYJ: each corner of a 100 × 60 rectangle gets an R5 arc.
            Database db = Cad.NewDrawing();
            foreach (Entity e in Outline(new[] { P(0, 0), P(100, 0), P(100, 60), P(0, 60) })) Cad.Add(db, e);
            Cad.Run("DYJ");
            List<Entity> ents = Cad.Entities(db);
            Assert.Equal(new[] { P(5, 5), P(5, 55), P(95, 5), P(95, 55) }, ents.OfType<Arc>().Where(a => Math.Abs(a.Radius - 5) < 1e-9).Select(a => P(Math.Round(a.Center.X, 9), Math.Round(a.Center.Y, 9))).OrderBy(p => p.X).ThenBy(p => p.Y));
            Assert.Equal(280, ents.OfType<Line>().Sum(l => l.Length), 6);
            AssertClosed(ents);

            // DYJ (R5) leaves corners at edges shorter than 10 and the 153° corner; BDX (R3)
            // fillets the step of 8 but not the notch of 4 nor the 153° corner.
            db = Cad.NewDrawing();
            foreach (Entity e in Outline(Plate)) Cad.Add(db, e);
            Cad.Run("DYJ");
            Assert.Equal("A5 D5 E5 G5", Fillets(Cad.Entities(db)));
            AssertClosed(Cad.Entities(db));

            string dir = Cad.TempDir();
            FileCommandTests.SaveDrawing(dir + "plate.dxf", Outline(Plate));
            using (new Dialogs(dir, DialogResult.Yes))
                Cad.Run("BDX");
            List<Entity> bdx = FileCommandTests.ReadDrawing(dir + "plate.dxf");
            Assert.Equal("A3 B3 C3 D3 E3 G3", Fillets(bdx));
            AssertClosed(bdx);
        }

        /// <summary>Lines added to the drawing, four coordinates each.</summary>
        private static List<Line> Lines(Database db, params double[] c) =>
            Enumerable.Range(0, c.Length / 4).Select(i => new Line(P(c[4 * i], c[4 * i + 1]), P(c[4 * i + 2], c[4 * i + 3]))).Select(l => { Cad.Add(db, l); return l; }).ToList();

        [Fact]
        public void MergeFoldsOverlappingLinesAndCircles()
        {
            Database db = Cad.NewDrawing();
            using (Transaction tr = db.TransactionManager.StartTransaction())
            {
                // As LJLK merges: overlapping pieces on one line become one spanning line (the
                // first, the others erased); a separate piece on that line and a lone line stay.
                List<Line> a = Lines(db, 0, 0, 2, 0, 1, 0, 5, 0, 6, 0, 8, 0, 0, 5, 3, 5);
                List<Line> merged = a.Merge(false);
                Assert.Equal(new[] { "0,0-5,0", "6,0-8,0", "0,5-3,5" }, merged.Select(Text));
                Assert.Same(a[0], merged[0]);
                Assert.True(a[1].IsErased);
                // extendBoth joins separate pieces across the gap.
                Assert.Equal(new[] { "20,0-20,10" }, Lines(db, 20, 0, 20, 2, 20, 8, 20, 10).Merge(true).Select(Text));
                // The overload without extendBoth gives merged groups only; a lone line is left out.
                List<Line> c = Lines(db, 0, 20, 2, 22, 1, 21, 5, 25, 0, 30, 3, 30);
                Assert.Equal(new[] { "0,20-5,25" }, c.Merge().Select(Text));
                Assert.False(c[2].IsErased);
                Assert.Equal(6, Cad.Entities(db).Count);
                // A zero-length first line stays alone; the line after it is still merged.
                Task<List<Line>> zero = Task.Run(() => Lines(db, 50, 50, 50, 50, 60, 0, 62, 0).Merge(false));
                Assert.True(zero.Wait(10000), "Merge does not end");
                Assert.Equal(new[] { "50,50-50,50", "60,0-62,0" }, zero.Result.Select(Text));

                // Circles within 0.1 % of the smaller diameter fold into one; others stay.
                List<Circle> circles = new[] { P(0, 0, 10), P(0.008, 0, 10.005), P(0, 0, 20), P(30, 0, 10) }
                    .Select(p => new Circle(P(p.X, p.Y), Vector3d.ZAxis, p.Z / 2)).ToList();
                List<Circle> folded = circles.Merge();
                Assert.Equal(3, folded.Count);
                Assert.DoesNotContain(circles[1], folded);
                Assert.Contains(circles[0], folded);
                tr.Commit();
            }
        }
    }
}
