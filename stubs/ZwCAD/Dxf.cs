// Stand-in for ZWCAD's drawing files: DXF text in and out (a .dwg is the same DXF text). Reads
// ASCII DXF: header $CLAYER, the LTYPE and LAYER tables, blocks with attribute definitions, and
// lines, arcs, circles, polylines (LWPOLYLINE and the R12 POLYLINE), ellipses, splines, texts,
// inserts with attributes and dimensions. Writes the R12 (AC1009) or the R2000 (AC1015) form, in
// code page 936 with \U+nnnn for other characters; R12 has ellipses and splines as polylines.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using ZwSoft.ZwCAD.Colors;
using ZwSoft.ZwCAD.Geometry;

namespace ZwSoft.ZwCAD.DatabaseServices
{
    public partial class Database
    {
        /// <summary>Adds the drawing in the DXF (or .dwg, also DXF text) file to this database.</summary>
        internal void ReadDrawing(string fileName)
        {
            if (!File.Exists(fileName)) throw new FileNotFoundException("eFileNotFound: " + fileName, fileName);
            new DxfReader(this).Read(fileName);
            Filename = Path.GetFullPath(fileName);
        }

        /// <summary>Writes the database as DXF text: the R12 form, or else the R2000 form. Text is
        /// in code page 936 (GBK, $DWGCODEPAGE ANSI_936) as a Chinese drawing has it, a character
        /// outside it as \U+nnnn. Without that code page, or when the bytes would also read as
        /// UTF-8 (and so be read back wrong), every character past ASCII is written as \U+nnnn.</summary>
        internal void WriteDrawing(string fileName, bool r12)
        {
            Encoding gbk = null;
            try
            {
                gbk = Encoding.GetEncoding(936);
            }
            catch (Exception) { }
            byte[] bytes = gbk == null ? null : gbk.GetBytes(new DxfWriter(this, r12, gbk).Write());
            if (bytes == null || (bytes.Any(b => b > 127) && DxfReader.IsUtf8(bytes)))
                bytes = Encoding.ASCII.GetBytes(new DxfWriter(this, r12, null).Write());
            File.WriteAllBytes(fileName, bytes);
        }

        // The log file is not written: a caller that swaps the two paths would lose its drawing.
        public void DxfIn(string fileName, string logFileName) { ReadDrawing(fileName); }
        /// <summary>
        /// Unlike ZWCAD, whose ReadDwgFile reads the binary DWG format, this stub reads only DXF
        /// text; Parse throws eInvalidDxf on a binary file. It also ignores the sharing mode, the
        /// code page conversion flag and the password.
        /// </summary>
        public void ReadDwgFile(string fileName, FileShare fileSharing, bool allowCPConversion, string password) { ReadDrawing(fileName); }
    }

    internal struct DxfGroup
    {
        public int Code;
        public string Value;
    }

    /// <summary>A 0 group (the type) and the groups after it. Groups from an embedded object
    /// (101) or extended data (1000 and up) on are left out.</summary>
    internal class DxfObject
    {
        public string Type;
        public readonly List<DxfGroup> Groups = new List<DxfGroup>();
        public bool Cut;

        public bool Has(int code) => Groups.Any(g => g.Code == code);

        public string Str(int code, string otherwise = "")
        {
            foreach (DxfGroup g in Groups) if (g.Code == code) return g.Value;
            return otherwise;
        }

        /// <summary>A name (layer, linetype, block, tag): trimmed, the default when empty.</summary>
        public string Name(int code, string otherwise = "")
        {
            string s = Str(code).Trim();
            return s == "" ? otherwise : s;
        }

        public double Num(int code, double otherwise = 0)
        {
            string s = Str(code, null);
            return s != null && double.TryParse(s.Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out double v) ? v : otherwise;
        }

        public int Int(int code, int otherwise = 0) => (int)Math.Round(Num(code, otherwise));

        public Point3d Point(int code) => new Point3d(Num(code), Num(code + 10), Num(code + 20));

        public List<double> All(int code) =>
            Groups.Where(g => g.Code == code).Select(g => double.TryParse(g.Value.Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out double v) ? v : 0).ToList();

        /// <summary>Repeated points: each code group starts one, code+10 and code+20 fill it.</summary>
        public List<Point3d> Points(int code)
        {
            List<double[]> pts = new List<double[]>();
            foreach (DxfGroup g in Groups)
            {
                if (g.Code != code && g.Code != code + 10 && g.Code != code + 20) continue;
                double.TryParse(g.Value.Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out double v);
                if (g.Code == code) pts.Add(new double[3]);
                if (pts.Count > 0) pts[pts.Count - 1][(g.Code - code) / 10] = v;
            }
            return pts.Select(p => new Point3d(p[0], p[1], p[2])).ToList();
        }

        /// <summary>True when the extrusion (210/220/230) is -Z: the object coordinates then have
        /// X (and Z) turned the other way.</summary>
        public bool Flipped => Num(230, 1) < 0 && Math.Abs(Num(210)) < 1e-9 && Math.Abs(Num(220)) < 1e-9;
    }

    internal class DxfReader
    {
        private readonly Database db;
        private string clayer = "";

        public DxfReader(Database db) { this.db = db; }

        public void Read(string fileName)
        {
            List<DxfObject> objects = Parse(Decode(File.ReadAllBytes(fileName)), fileName);
            if (objects.Count == 0) throw new Exception("eInvalidDxf: no DXF groups in " + fileName);
            string section = "";
            BlockTableRecord block = null;
            for (int i = 0; i < objects.Count; i++)
            {
                DxfObject o = objects[i];
                if (o.Type == "EOF") break;
                if (o.Type == "SECTION")
                {
                    section = o.Name(2).ToUpperInvariant();
                    if (section == "HEADER") ReadHeader(o);
                    continue;
                }
                if (o.Type == "ENDSEC")
                {
                    section = "";
                    continue;
                }
                if (section == "TABLES")
                {
                    if (o.Type == "LTYPE") ReadLinetype(o);
                    if (o.Type == "LAYER") ReadLayer(o);
                }
                else if (section == "BLOCKS")
                {
                    if (o.Type == "BLOCK") block = BeginBlock(o);
                    else if (o.Type == "ENDBLK") block = null;
                    else if (block != null)
                    {
                        Entity e = ReadEntity(objects, ref i);
                        if (e != null) Append(block, e);
                    }
                }
                // Paper space entities (67 = 1) are left out; so are the VERTEX, ATTRIB and
                // SEQEND objects after a skipped entity.
                else if (section == "ENTITIES" && o.Int(67) != 1)
                {
                    Entity e = ReadEntity(objects, ref i);
                    if (e != null) Append(db.ModelSpace, e);
                }
            }
            if (clayer != "") db.Clayer = EnsureLayer(clayer).ObjectId;
        }

        /// <summary>UTF-8; a file that is not UTF-8 is read in the code page its header names
        /// ($DWGCODEPAGE ANSI_nnn), else in 936 (GBK).</summary>
        private static string Decode(byte[] bytes)
        {
            if (IsUtf8(bytes)) return Encoding.UTF8.GetString(bytes).TrimStart('\uFEFF');
            string latin = Encoding.GetEncoding(28591).GetString(bytes);
            Match m = Regex.Match(latin, @"\$DWGCODEPAGE\s+3\s+ANSI_(\d+)");
            try
            {
                return Encoding.GetEncoding(m.Success ? int.Parse(m.Groups[1].Value) : 936).GetString(bytes);
            }
            catch (Exception)
            {
                return latin;
            }
        }

        internal static bool IsUtf8(byte[] bytes)
        {
            try
            {
                new UTF8Encoding(false, true).GetString(bytes);
                return true;
            }
            catch (DecoderFallbackException)
            {
                return false;
            }
        }

        /// <summary>Splits the group code / value line pairs into objects, up to EOF. \U+nnnn in a
        /// value is the character nnnn.</summary>
        private static List<DxfObject> Parse(string text, string fileName)
        {
            if (text.StartsWith("AutoCAD Binary DXF") || Regex.IsMatch(text, @"^AC10\d\d"))
                throw new Exception("eInvalidDxf: " + fileName + " is a binary DWG or DXF; only DXF text is read");
            string[] lines = text.Split('\n');
            List<DxfObject> objects = new List<DxfObject>();
            DxfObject current = null;
            for (int i = 0; i + 1 < lines.Length; i += 2)
            {
                string c = lines[i].Trim();
                if (!int.TryParse(c, NumberStyles.Integer, CultureInfo.InvariantCulture, out int code))
                {
                    if (c == "" && lines.Skip(i).All(l => l.Trim() == "")) break;
                    throw new Exception("eInvalidDxfCode: line " + (i + 1) + " of " + fileName + ": \"" + c + "\"");
                }
                string value = lines[i + 1].TrimEnd('\r');
                if (value.Contains("\\U+"))
                    value = Regex.Replace(value, @"\\U\+([0-9A-Fa-f]{4})", m => ((char)Convert.ToInt32(m.Groups[1].Value, 16)).ToString());
                if (code == 0)
                {
                    current = new DxfObject { Type = value.Trim().ToUpperInvariant() };
                    objects.Add(current);
                    if (current.Type == "EOF") break;
                }
                else if (current != null && !current.Cut)
                {
                    if (code == 101 || code >= 1000) current.Cut = true;
                    else current.Groups.Add(new DxfGroup { Code = code, Value = value });
                }
            }
            return objects;
        }

        private void ReadHeader(DxfObject header)
        {
            for (int k = 0; k + 1 < header.Groups.Count; k++)
                if (header.Groups[k].Code == 9 && header.Groups[k].Value.Trim().ToUpperInvariant() == "$CLAYER")
                    clayer = header.Groups[k + 1].Value.Trim();
        }

        private void ReadLinetype(DxfObject o)
        {
            string name = o.Name(2);
            if (name == "") return;
            LinetypeTableRecord lt = EnsureLinetype(name);
            lt.AsciiDescription = o.Str(3);
            lt.Dashes.Clear();
            lt.Dashes.AddRange(o.All(49));
        }

        private void ReadLayer(DxfObject o)
        {
            string name = o.Name(2);
            if (name == "") return;
            LayerTableRecord layer = EnsureLayer(name);
            int color = o.Int(62, 7), flags = o.Int(70);
            layer.IsOff = color < 0;
            layer.Color = Color.FromColorIndex(ColorMethod.ByAci, (short)(color == 0 ? 7 : Math.Abs(color)));
            layer.IsFrozen = (flags & 1) != 0;
            layer.IsLocked = (flags & 4) != 0;
            layer.LinetypeObjectId = EnsureLinetype(o.Name(6, "Continuous")).ObjectId;
        }

        /// <summary>The block whose entities follow: model space for *Model_Space, none (entities
        /// skipped) for paper space, a dimension's block or a block that is already defined.</summary>
        private BlockTableRecord BeginBlock(DxfObject o)
        {
            string name = o.Name(2, o.Name(3));
            string upper = name.ToUpperInvariant();
            // Model space blocks are read into ModelSpace. Paper space blocks return null, so
            // their entities are dropped and the layouts come back empty, whereas ZWCAD keeps them
            // in their layouts.
            if (upper.StartsWith("*MODEL_SPACE") || upper == "$MODEL_SPACE") return db.ModelSpace;
            // *Dn blocks hold the graphics of dimensions, which are not kept apart from them.
            if (upper.StartsWith("*PAPER_SPACE") || upper == "$PAPER_SPACE" || name == "" || Regex.IsMatch(upper, @"^\*D\d+$")) return null;
            BlockTableRecord block = EnsureBlock(name);
            if (block.Live.Any()) return null;
            block.Origin = o.Point(10);
            return block;
        }

        private void Append(BlockTableRecord block, Entity e)
        {
            EnsureUsed(e);
            if (e is BlockReference br)
                foreach (AttributeReference a in br.AttributeCollection.items) EnsureUsed(a);
            block.AppendEntity(e);
        }

        private void EnsureUsed(Entity e)
        {
            EnsureLayer(e.Layer);
            EnsureLinetype(e.Linetype);
        }

        private LayerTableRecord EnsureLayer(string name) =>
            Ensure(db.layerTable, name, () => new LayerTableRecord { Name = name, LinetypeObjectId = db.ContinuousLinetype });

        private LinetypeTableRecord EnsureLinetype(string name) =>
            Ensure(db.linetypeTable, name, () => new LinetypeTableRecord { Name = name });

        private BlockTableRecord EnsureBlock(string name) =>
            Ensure(db.blockTable, name, () => new BlockTableRecord { Name = name });

        // The table's record of that name, added by make when the table has none.
        private static T Ensure<T>(SymbolTable table, string name, Func<T> make) where T : SymbolTableRecord
        {
            T record = (T)table.Find(name);
            if (record == null) table.Add(record = make());
            return record;
        }

        private static double Rad(double degrees) => degrees * Math.PI / 180;

        /// <summary>The entity at objects[i], or null for one that is not read; a POLYLINE or an
        /// INSERT also takes the VERTEX or ATTRIB objects and the SEQEND after it.</summary>
        private Entity ReadEntity(List<DxfObject> objects, ref int i)
        {
            DxfObject o = objects[i];
            Entity e;
            switch (o.Type)
            {
                case "LINE":
                    e = new Line(o.Point(10), o.Point(11));
                    break;
                case "CIRCLE":
                    e = new Circle(Flip(o, o.Point(10)), Vector3d.ZAxis, o.Num(40));
                    break;
                case "ARC":
                    double start = Rad(o.Num(50)), end = Rad(o.Num(51));
                    e = o.Flipped ? new Arc(Flip(o, o.Point(10)), o.Num(40), Math.PI - end, Math.PI - start)
                        : new Arc(o.Point(10), o.Num(40), start, end);
                    break;
                case "LWPOLYLINE":
                    e = ReadLwPolyline(o);
                    break;
                case "POLYLINE":
                    e = ReadPolyline(objects, ref i);
                    break;
                case "ELLIPSE":
                    double s = o.Num(41), t = o.Num(42, 2 * Math.PI);
                    // Turned over, the parameters run the other way round the major axis.
                    e = o.Flipped ? new Ellipse(o.Point(10), Vector3d.ZAxis, o.Point(11) - Point3d.Origin, o.Num(40, 1), 2 * Math.PI - t, 2 * Math.PI - s)
                        : new Ellipse(o.Point(10), Vector3d.ZAxis, o.Point(11) - Point3d.Origin, o.Num(40, 1), s, t);
                    break;
                case "SPLINE":
                    e = ReadSpline(o);
                    break;
                case "TEXT":
                    e = ReadText(o, new DBText());
                    break;
                case "ATTDEF":
                    AttributeDefinition ad = ReadText(o, new AttributeDefinition());
                    ad.Tag = o.Name(2);
                    ad.Prompt = o.Str(3);
                    ad.Invisible = (o.Int(70) & 1) != 0;
                    ad.Constant = (o.Int(70) & 2) != 0;
                    e = ad;
                    break;
                case "INSERT":
                    e = ReadInsert(objects, ref i);
                    break;
                case "DIMENSION":
                    e = ReadDimension(o);
                    break;
                // Any other entity type, such as MTEXT, HATCH, POINT or SOLID, gives null and is
                // not added to the drawing, whereas ZWCAD reads these into the database.
                default:
                    return null;
            }
            if (e != null) ReadCommon(o, e);
            return e;
        }

        /// <summary>Layer 8, linetype 6, colour 62, lineweight 370 and linetype scale 48.</summary>
        private static void ReadCommon(DxfObject o, Entity e)
        {
            e.Layer = o.Name(8, "0");
            e.Linetype = o.Name(6, "ByLayer");
            int color = Math.Abs(o.Int(62, 256));
            e.ColorIndex = color > 256 ? 256 : color;
            e.LineWeight = (LineWeight)o.Int(370, (int)LineWeight.ByLayer);
            e.LinetypeScale = o.Num(48, 1);
        }

        private static Point3d Flip(DxfObject o, Point3d p) => o.Flipped ? new Point3d(-p.X, p.Y, -p.Z) : p;

        private static Polyline ReadLwPolyline(DxfObject o)
        {
            bool flip = o.Flipped;
            double width = o.Num(43);
            Polyline pl = new Polyline { Elevation = flip ? -o.Num(38) : o.Num(38) };
            Polyline.Vertex v = null;
            foreach (DxfGroup g in o.Groups)
            {
                double.TryParse(g.Value.Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out double n);
                if (g.Code == 10)
                {
                    v = new Polyline.Vertex { Point = new Point2d(flip ? -n : n, 0), StartWidth = width, EndWidth = width };
                    pl.vertices.Add(v);
                }
                else if (v == null) continue;
                else if (g.Code == 20) v.Point = new Point2d(v.Point.X, n);
                else if (g.Code == 40) v.StartWidth = n;
                else if (g.Code == 41) v.EndWidth = n;
                else if (g.Code == 42) v.Bulge = flip ? -n : n;
            }
            pl.Closed = (o.Int(70) & 1) != 0;
            return pl;
        }

        /// <summary>POLYLINE, its VERTEX objects and SEQEND as a Polyline; a 3D polyline keeps X
        /// and Y only, meshes are skipped.</summary>
        private static Polyline ReadPolyline(List<DxfObject> objects, ref int i)
        {
            DxfObject o = objects[i];
            List<DxfObject> vertices = new List<DxfObject>();
            while (i + 1 < objects.Count && objects[i + 1].Type == "VERTEX") vertices.Add(objects[++i]);
            if (i + 1 < objects.Count && objects[i + 1].Type == "SEQEND") i++;
            int flags = o.Int(70);
            // Polygon meshes (flag 16) and polyface meshes (flag 64) return null, and a 3D
            // polyline becomes a 2D Polyline that keeps only X and Y. ZWCAD reads these as
            // PolygonMesh, PolyFaceMesh and Polyline3d.
            if ((flags & (16 | 64)) != 0) return null;
            bool flip = o.Flipped;
            double elevation = (flags & 8) != 0 && vertices.Count > 0 ? vertices[0].Num(30) : o.Num(30);
            Polyline pl = new Polyline { Elevation = flip ? -elevation : elevation };
            foreach (DxfObject v in vertices)
            {
                // A spline-fit polyline keeps its fitted vertices, not the frame control points.
                if ((v.Int(70) & 16) != 0) continue;
                double x = v.Num(10);
                pl.vertices.Add(new Polyline.Vertex
                {
                    Point = new Point2d(flip ? -x : x, v.Num(20)),
                    Bulge = flip ? -v.Num(42) : v.Num(42),
                    StartWidth = v.Num(40, o.Num(40)),
                    EndWidth = v.Num(41, o.Num(41))
                });
            }
            pl.Closed = (flags & 1) != 0;
            return pl;
        }

        /// <summary>A spline from its control points (one only given by fit points is skipped).</summary>
        private static Spline ReadSpline(DxfObject o)
        {
            Point3dCollection points = new Point3dCollection(o.Points(10));
            // A spline given only by fit points has no 10 groups and is dropped here, whereas
            // ZWCAD keeps such splines.
            if (points.Count == 0) return null;
            int flags = o.Int(70);
            bool rational = (flags & 4) != 0;
            DoubleCollection weights = new DoubleCollection(o.All(41));
            if (!rational) weights.Clear();
            else if (weights.Count != points.Count) weights = new DoubleCollection(points.Select(p => 1.0));
            return new Spline(o.Int(71, 3), rational, (flags & 1) != 0, (flags & 2) != 0, points,
                new DoubleCollection(o.All(40)), weights, 0, 0);
        }

        private static T ReadText<T>(DxfObject o, T text) where T : DBText
        {
            text.TextString = o.Str(1);
            text.Position = o.Point(10);
            if (o.Has(11)) text.AlignmentPoint = o.Point(11);
            text.Height = o.Num(40, text.Height);
            text.Rotation = Rad(o.Num(50));
            text.WidthFactor = o.Num(41, 1);
            return text;
        }

        /// <summary>INSERT and the ATTRIB objects (with SEQEND) after it.</summary>
        private BlockReference ReadInsert(List<DxfObject> objects, ref int i)
        {
            DxfObject o = objects[i];
            bool attributes = false;
            List<AttributeReference> list = new List<AttributeReference>();
            while (i + 1 < objects.Count && objects[i + 1].Type == "ATTRIB")
            {
                DxfObject a = objects[++i];
                AttributeReference ar = ReadText(a, new AttributeReference());
                ar.Tag = a.Name(2);
                ar.Invisible = (a.Int(70) & 1) != 0;
                ReadCommon(a, ar);
                list.Add(ar);
                attributes = true;
            }
            if ((attributes || o.Int(66) == 1) && i + 1 < objects.Count && objects[i + 1].Type == "SEQEND") i++;
            string name = o.Name(2);
            if (name == "") return null;
            BlockReference br = new BlockReference(o.Point(10), EnsureBlock(name).ObjectId)
            {
                ScaleFactors = new Scale3d(o.Num(41, 1), o.Num(42, 1), o.Num(43, 1)),
                Rotation = Rad(o.Num(50))
            };
            foreach (AttributeReference ar in list) br.AttributeCollection.AppendAttribute(ar);
            return br;
        }

        /// <summary>Rotated (type 0), aligned (1), diametric (3) and radial (4) dimensions.</summary>
        private static Dimension ReadDimension(DxfObject o)
        {
            Dimension d;
            switch (o.Int(70) & 7)
            {
                case 0:
                    d = new RotatedDimension { XLine1Point = o.Point(13), XLine2Point = o.Point(14), DimLinePoint = o.Point(10), Rotation = Rad(o.Num(50)) };
                    break;
                case 1:
                    d = new AlignedDimension { XLine1Point = o.Point(13), XLine2Point = o.Point(14), DimLinePoint = o.Point(10) };
                    break;
                case 3:
                    d = new DiametricDimension { ChordPoint = o.Point(15), FarChordPoint = o.Point(10) };
                    break;
                case 4:
                    d = new RadialDimension { Center = o.Point(10), ChordPoint = o.Point(15) };
                    break;
                default:
                    // Angular (2 and 5) and ordinate (6) dimensions give null and are dropped,
                    // whereas ZWCAD reads every dimension kind.
                    return null;
            }
            d.DimensionText = o.Str(1);
            d.DimensionStyleName = o.Name(3, d.DimensionStyleName);
            d.TextPosition = o.Point(11);
            d.UsingDefaultTextPosition = (o.Int(70) & 128) == 0;
            d.TextRotation = Rad(o.Num(53));
            return d;
        }
    }

    /// <summary>Writes a database as DXF text. Characters past ASCII stay as they are when the
    /// given code page has them, else they are written as \U+nnnn. The R2000 form has handles (5),
    /// owners (330) and subclass markers (100); R12 has none of them. Each dimension gets an
    /// anonymous block *Dn of its lines and text, as DXF readers expect.</summary>
    internal class DxfWriter
    {
        private readonly Database db;
        private readonly bool r12;
        private readonly Encoding codePage;
        private readonly Dictionary<char, bool> inCodePage = new Dictionary<char, bool>();
        private StringBuilder sb = new StringBuilder();
        private int handle = 1;
        private readonly Dictionary<BlockTableRecord, string> blockHandles = new Dictionary<BlockTableRecord, string>();
        private readonly Dictionary<Dimension, BlockTableRecord> dimensionBlocks = new Dictionary<Dimension, BlockTableRecord>();
        // The database's blocks and then the dimensions' blocks.
        private readonly List<BlockTableRecord> records;

        public DxfWriter(Database db, bool r12, Encoding codePage)
        {
            this.db = db;
            this.r12 = r12;
            this.codePage = codePage;
            records = db.blockTable.records.Cast<BlockTableRecord>().Where(b => !b.IsErased).ToList();
            foreach (Dimension d in records.Where(b => b == db.ModelSpace || !b.IsLayout).SelectMany(b => b.Live).OfType<Dimension>().ToList())
            {
                BlockTableRecord b = DimensionBlock(d);
                if (b == null) continue;
                dimensionBlocks[d] = b;
                records.Add(b);
            }
        }

        private string NextHandle() => (handle++).ToString("X");

        private List<BlockTableRecord> Definitions => records.Where(b => !b.IsLayout).ToList();

        public string Write()
        {
            // The body comes first: $HANDSEED in the header is the handle after the last one used.
            WriteTables();
            WriteBlocks();
            Section("ENTITIES");
            foreach (Entity e in db.ModelSpace.Live) WriteEntity(e, Handle(db.ModelSpace));
            EndSection();
            if (!r12) WriteObjects();
            W(0, "EOF");
            string body = sb.ToString();
            sb = new StringBuilder();
            WriteHeader();
            return sb.Append(body).ToString();
        }

        private void W(int code, string value)
        {
            sb.Append(code.ToString(CultureInfo.InvariantCulture).PadLeft(3)).Append("\r\n");
            foreach (char c in value ?? "")
            {
                if (c == '\r' || c == '\n') sb.Append(' ');
                else if (c > 126 && !InCodePage(c)) sb.Append("\\U+").Append(((int)c).ToString("X4"));
                else sb.Append(c);
            }
            sb.Append("\r\n");
        }

        private bool InCodePage(char c)
        {
            if (codePage == null || char.IsSurrogate(c)) return false;
            if (!inCodePage.TryGetValue(c, out bool ok))
                inCodePage[c] = ok = codePage.GetString(codePage.GetBytes(c.ToString())) == c.ToString();
            return ok;
        }

        private void W(int code, int value) => W(code, value.ToString(CultureInfo.InvariantCulture));

        private void W(int code, double value) => W(code, Number(value));

        private void P(int code, Point3d p)
        {
            W(code, p.X);
            W(code + 10, p.Y);
            W(code + 20, p.Z);
        }

        /// <summary>The shortest of 15 or 17 significant digits that reads back the same.</summary>
        internal static string Number(double v)
        {
            if (double.IsNaN(v) || double.IsInfinity(v) || v == 0) return "0.0";
            string s = v.ToString("G15", CultureInfo.InvariantCulture);
            if (double.Parse(s, CultureInfo.InvariantCulture) != v) s = v.ToString("G17", CultureInfo.InvariantCulture);
            return s.IndexOf('.') < 0 && s.IndexOf('E') < 0 ? s + ".0" : s;
        }

        // Rounded to 1e-10 degree, so that 30° is written 30.0, not 29.999999999999996.
        private static double Deg(double radians) => Math.Round(radians * 180 / Math.PI, 10);

        private void Section(string name)
        {
            W(0, "SECTION");
            W(2, name);
        }

        private void EndSection() => W(0, "ENDSEC");

        private string Handle(BlockTableRecord block)
        {
            if (!blockHandles.TryGetValue(block, out string h)) blockHandles[block] = h = r12 ? "" : NextHandle();
            return h;
        }

        private void WriteHeader()
        {
            Section("HEADER");
            W(9, "$ACADVER");
            W(1, r12 ? "AC1009" : "AC1015");
            W(9, "$DWGCODEPAGE");
            W(3, codePage == null ? "ANSI_1252" : "ANSI_" + codePage.CodePage);
            W(9, "$INSBASE");
            P(10, Point3d.Origin);
            Extents3d ext = new Extents3d();
            ext.AddBlockExtents(db.ModelSpace);
            if (ext.IsSet)
            {
                W(9, "$EXTMIN");
                P(10, ext.MinPoint);
                W(9, "$EXTMAX");
                P(10, ext.MaxPoint);
            }
            W(9, "$CLAYER");
            W(8, db.Clayer.Object is LayerTableRecord current ? current.Name : "0");
            if (!r12)
            {
                W(9, "$HANDSEED");
                W(5, NextHandle());
            }
            EndSection();
        }

        /// <summary>Every entity written, attributes included, for the names they use.</summary>
        private List<Entity> AllEntities()
        {
            List<Entity> all = db.ModelSpace.Live.Concat(Definitions.SelectMany(b => b.Live)).ToList();
            all.AddRange(all.OfType<BlockReference>().SelectMany(br => br.AttributeCollection.items.Where(a => !a.IsErased)).ToList());
            return all;
        }

        private static bool IsByLayer(string linetype) => linetype == "" || linetype.Equals("ByLayer", StringComparison.OrdinalIgnoreCase);

        private static bool IsByName(string linetype) => IsByLayer(linetype) || linetype.Equals("ByBlock", StringComparison.OrdinalIgnoreCase);

        /// <summary>A table and its records; returns the table's handle.</summary>
        private string Table(string name, int count)
        {
            W(0, "TABLE");
            W(2, name);
            string h = "";
            if (!r12)
            {
                h = NextHandle();
                W(5, h);
                W(330, "0");
                W(100, "AcDbSymbolTable");
            }
            W(70, count);
            if (!r12 && name == "DIMSTYLE") W(100, "AcDbDimStyleTable");
            return h;
        }

        private void Record(string type, string table, string subclass, string name, int flags)
        {
            W(0, type);
            if (!r12)
            {
                W(type == "DIMSTYLE" ? 105 : 5, NextHandle());
                W(330, table);
                W(100, "AcDbSymbolTableRecord");
                W(100, subclass);
            }
            W(2, name);
            W(70, flags);
        }

        private void WriteTables()
        {
            List<Entity> all = AllEntities();
            List<LayerTableRecord> layers = db.layerTable.records.Cast<LayerTableRecord>().Where(l => !l.IsErased).ToList();
            // Names used but missing from the tables are written as plain records.
            foreach (string name in all.Select(e => e.Layer == "" ? "0" : e.Layer).Distinct(StringComparer.OrdinalIgnoreCase).ToList())
                if (!layers.Any(l => l.Name.Equals(name, StringComparison.OrdinalIgnoreCase)))
                    layers.Add(new LayerTableRecord { Name = name, LinetypeObjectId = db.ContinuousLinetype });
            List<LinetypeTableRecord> linetypes = db.linetypeTable.records.Cast<LinetypeTableRecord>()
                .Where(t => !t.IsErased && !(r12 && IsByName(t.Name))).ToList();
            foreach (string name in all.Select(e => e.Linetype).Where(n => !IsByName(n)).Distinct(StringComparer.OrdinalIgnoreCase).ToList())
                if (!linetypes.Any(t => t.Name.Equals(name, StringComparison.OrdinalIgnoreCase)))
                    linetypes.Add(new LinetypeTableRecord { Name = name });
            List<string> dimstyles = new[] { "STANDARD" }.Concat(all.OfType<Dimension>().Select(d => d.DimensionStyleName))
                .Where(n => !string.IsNullOrEmpty(n)).Distinct(StringComparer.OrdinalIgnoreCase).ToList();

            Section("TABLES");
            if (!r12)
            {
                Table("VPORT", 0);
                W(0, "ENDTAB");
            }
            string h = Table("LTYPE", linetypes.Count);
            foreach (LinetypeTableRecord t in linetypes)
            {
                Record("LTYPE", h, "AcDbLinetypeTableRecord", t.Name, 0);
                W(3, t.AsciiDescription);
                W(72, 65);
                W(73, t.Dashes.Count);
                W(40, t.PatternLength);
                foreach (double d in t.Dashes)
                {
                    W(49, d);
                    if (!r12) W(74, 0);
                }
            }
            W(0, "ENDTAB");
            h = Table("LAYER", layers.Count);
            foreach (LayerTableRecord l in layers)
            {
                Record("LAYER", h, "AcDbLayerTableRecord", l.Name, (l.IsFrozen ? 1 : 0) | (l.IsLocked ? 4 : 0));
                int color = l.Color == null || l.Color.ColorIndex < 1 || l.Color.ColorIndex > 255 ? 7 : l.Color.ColorIndex;
                W(62, l.IsOff ? -color : color);
                W(6, l.LinetypeObjectId.Object is LinetypeTableRecord lt ? lt.Name : "Continuous");
                if (!r12) W(370, (int)LineWeight.ByLineWeightDefault);
            }
            W(0, "ENDTAB");
            h = Table("STYLE", 1);
            Record("STYLE", h, "AcDbTextStyleTableRecord", "STANDARD", 0);
            W(40, 0.0);
            W(41, 1.0);
            W(50, 0.0);
            W(71, 0);
            W(42, 2.5);
            W(3, "txt");
            W(4, "");
            W(0, "ENDTAB");
            if (!r12)
            {
                Table("VIEW", 0);
                W(0, "ENDTAB");
                Table("UCS", 0);
                W(0, "ENDTAB");
            }
            h = Table("APPID", 1);
            Record("APPID", h, "AcDbRegAppTableRecord", "ACAD", 0);
            W(0, "ENDTAB");
            h = Table("DIMSTYLE", dimstyles.Count);
            foreach (string name in dimstyles) Record("DIMSTYLE", h, "AcDbDimStyleTableRecord", name, 0);
            W(0, "ENDTAB");
            if (!r12)
            {
                h = Table("BLOCK_RECORD", records.Count);
                foreach (BlockTableRecord b in records)
                {
                    W(0, "BLOCK_RECORD");
                    W(5, Handle(b));
                    W(330, h);
                    W(100, "AcDbSymbolTableRecord");
                    W(100, "AcDbBlockTableRecord");
                    W(2, b.Name);
                }
                W(0, "ENDTAB");
            }
            EndSection();
        }

        /// <summary>Block definitions; the R2000 form also has the (empty) space blocks.</summary>
        private void WriteBlocks()
        {
            Section("BLOCKS");
            foreach (BlockTableRecord b in r12 ? Definitions : records)
            {
                bool paper = b.Name.StartsWith(BlockTableRecord.PaperSpace, StringComparison.OrdinalIgnoreCase);
                string owner = Handle(b);
                W(0, "BLOCK");
                if (!r12)
                {
                    W(5, NextHandle());
                    W(330, owner);
                    W(100, "AcDbEntity");
                    if (paper) W(67, 1);
                }
                W(8, "0");
                if (!r12) W(100, "AcDbBlockBegin");
                W(2, b.Name);
                W(70, (b.Name.StartsWith("*") && !b.IsLayout ? 1 : 0) | (b.HasAttributeDefinitions ? 2 : 0));
                P(10, b.Origin);
                W(3, b.Name);
                W(1, "");
                if (!b.IsLayout)
                    foreach (Entity e in b.Live) WriteEntity(e, owner);
                W(0, "ENDBLK");
                if (!r12)
                {
                    W(5, NextHandle());
                    W(330, owner);
                    W(100, "AcDbEntity");
                    if (paper) W(67, 1);
                }
                W(8, "0");
                if (!r12) W(100, "AcDbBlockEnd");
            }
            EndSection();
        }

        private void WriteObjects()
        {
            Section("OBJECTS");
            string root = NextHandle(), group = NextHandle();
            W(0, "DICTIONARY");
            W(5, root);
            W(330, "0");
            W(100, "AcDbDictionary");
            W(281, 1);
            W(3, "ACAD_GROUP");
            W(350, group);
            W(0, "DICTIONARY");
            W(5, group);
            W(330, root);
            W(100, "AcDbDictionary");
            W(281, 1);
            EndSection();
        }

        /// <summary>The 0 group, handle, owner, common codes and the first subclass marker; returns
        /// the entity's handle ("" in R12).</summary>
        private string Begin(string type, Entity e, string owner, string subclass)
        {
            W(0, type);
            string h = "";
            if (!r12)
            {
                h = NextHandle();
                W(5, h);
                W(330, owner);
                W(100, "AcDbEntity");
            }
            W(8, e.Layer == "" ? "0" : e.Layer);
            if (!IsByLayer(e.Linetype)) W(6, e.Linetype);
            if (e.ColorIndex != 256) W(62, e.ColorIndex);
            if (!r12 && e.LineWeight != LineWeight.ByLayer) W(370, (int)e.LineWeight);
            if (!r12 && e.LinetypeScale != 1) W(48, e.LinetypeScale);
            if (!r12 && subclass != null) W(100, subclass);
            return h;
        }

        private void Sub(string subclass)
        {
            if (!r12) W(100, subclass);
        }

        private void WriteEntity(Entity e, string owner)
        {
            switch (e)
            {
                case Line l:
                    Begin("LINE", e, owner, "AcDbLine");
                    P(10, l.StartPoint);
                    P(11, l.EndPoint);
                    break;
                case Arc a:
                    Begin("ARC", e, owner, "AcDbCircle");
                    P(10, a.Center);
                    W(40, a.Radius);
                    Sub("AcDbArc");
                    W(50, Deg(a.StartAngle));
                    W(51, Deg(a.EndAngle));
                    break;
                case Circle c:
                    Begin("CIRCLE", e, owner, "AcDbCircle");
                    P(10, c.Center);
                    W(40, c.Radius);
                    break;
                case Polyline pl:
                    if (r12) WritePolyline(pl, owner);
                    else WriteLwPolyline(pl, owner);
                    break;
                case Ellipse el:
                    if (r12) WritePolyline(Approximate(el, el.Points(), el.EndAngle - el.StartAngle <= 0 || el.EndAngle - el.StartAngle >= 2 * Math.PI - 1e-12), owner);
                    else WriteEllipse(el, owner);
                    break;
                case Spline sp:
                    if (r12) WritePolyline(Approximate(sp, SplinePoints(sp), sp.NurbsData.Closed || sp.NurbsData.Periodic), owner);
                    else WriteSpline(sp, owner);
                    break;
                case AttributeDefinition ad:
                    Begin("ATTDEF", e, owner, "AcDbText");
                    WriteTextBody(ad);
                    Sub("AcDbAttributeDefinition");
                    W(3, ad.Prompt);
                    W(2, ad.Tag);
                    W(70, (ad.Invisible ? 1 : 0) | (ad.Constant ? 2 : 0));
                    break;
                case AttributeReference _:
                    break;
                case DBText t:
                    Begin("TEXT", e, owner, "AcDbText");
                    WriteTextBody(t);
                    Sub("AcDbText");
                    break;
                case BlockReference br:
                    WriteInsert(br, owner);
                    break;
                case Dimension d:
                    WriteDimension(d, owner);
                    break;
            }
        }

        private void WriteLwPolyline(Polyline pl, string owner)
        {
            Begin("LWPOLYLINE", pl, owner, "AcDbPolyline");
            W(90, pl.NumberOfVertices);
            W(70, pl.Closed ? 1 : 0);
            if (pl.Elevation != 0) W(38, pl.Elevation);
            foreach (Polyline.Vertex v in pl.vertices)
            {
                W(10, v.Point.X);
                W(20, v.Point.Y);
                if (v.StartWidth != 0) W(40, v.StartWidth);
                if (v.EndWidth != 0) W(41, v.EndWidth);
                if (v.Bulge != 0) W(42, v.Bulge);
            }
        }

        /// <summary>R12: POLYLINE, a VERTEX per vertex with its bulge, SEQEND.</summary>
        private void WritePolyline(Polyline pl, string owner)
        {
            Begin("POLYLINE", pl, owner, null);
            W(66, 1);
            P(10, new Point3d(0, 0, pl.Elevation));
            W(70, pl.Closed ? 1 : 0);
            foreach (Polyline.Vertex v in pl.vertices)
            {
                W(0, "VERTEX");
                W(8, pl.Layer == "" ? "0" : pl.Layer);
                P(10, new Point3d(v.Point.X, v.Point.Y, pl.Elevation));
                if (v.StartWidth != 0) W(40, v.StartWidth);
                if (v.EndWidth != 0) W(41, v.EndWidth);
                if (v.Bulge != 0) W(42, v.Bulge);
                W(70, 0);
            }
            W(0, "SEQEND");
            W(8, pl.Layer == "" ? "0" : pl.Layer);
        }

        /// <summary>R12 has no ellipse or spline: a polyline through points on the curve, with
        /// the curve's layer, linetype and colour.</summary>
        private static Polyline Approximate(Curve c, List<Point3d> points, bool closed)
        {
            Polyline pl = new Polyline
            {
                Layer = c.Layer, Linetype = c.Linetype, ColorIndex = c.ColorIndex, LineWeight = c.LineWeight,
                Elevation = points.Count > 0 ? points[0].Z : 0
            };
            if (closed && points.Count > 2 && points[0].DistanceTo(points[points.Count - 1]) < 1e-9) points.RemoveAt(points.Count - 1);
            foreach (Point3d p in points) pl.vertices.Add(new Polyline.Vertex { Point = new Point2d(p.X, p.Y) });
            pl.Closed = closed;
            return pl;
        }

        private void WriteEllipse(Ellipse el, string owner)
        {
            Begin("ELLIPSE", el, owner, "AcDbEllipse");
            P(10, el.Center);
            P(11, Point3d.Origin + el.MajorAxis);
            P(210, Point3d.Origin + Vector3d.ZAxis);
            W(40, el.RadiusRatio);
            // The end is written after the start: an end at or before the start is a full turn on.
            double end = el.EndAngle <= el.StartAngle ? el.EndAngle + 2 * Math.PI : el.EndAngle;
            W(41, el.StartAngle);
            W(42, end);
        }

        private void WriteSpline(Spline sp, string owner)
        {
            NurbsData d = sp.NurbsData;
            bool rational = d.Rational && d.weights.Count == d.controlPoints.Count;
            bool planar = d.controlPoints.All(p => p.Z == d.controlPoints[0].Z);
            Begin("SPLINE", sp, owner, "AcDbSpline");
            P(210, Point3d.Origin + Vector3d.ZAxis);
            W(70, (d.Closed ? 1 : 0) | (d.Periodic ? 2 : 0) | (rational ? 4 : 0) | (planar ? 8 : 0));
            W(71, d.Degree);
            W(72, d.knots.Count);
            W(73, d.controlPoints.Count);
            W(74, 0);
            W(42, 1e-10);
            W(43, 1e-10);
            foreach (double k in d.knots) W(40, k);
            if (rational)
                foreach (double w in d.weights) W(41, w);
            foreach (Point3d p in d.controlPoints) P(10, p);
        }

        /// <summary>Points on a spline, eight per knot span; the control points when the knots do
        /// not fit the degree.</summary>
        internal static List<Point3d> SplinePoints(Spline sp)
        {
            NurbsData d = sp.NurbsData;
            int p = d.Degree, n = d.controlPoints.Count;
            if (p < 1 || n <= p || d.knots.Count != n + p + 1) return d.controlPoints.ToList();
            List<Point3d> points = new List<Point3d>();
            for (int span = p; span < n; span++)
            {
                double a = d.knots[span], b = d.knots[span + 1];
                if (b <= a) continue;
                for (int j = points.Count == 0 ? 0 : 1; j <= 8; j++) points.Add(DeBoor(d, span, a + (b - a) * j / 8));
            }
            return points;
        }

        /// <summary>The point at parameter u in the knot span (de Boor, in homogeneous coordinates).</summary>
        private static Point3d DeBoor(NurbsData d, int span, double u)
        {
            int p = d.Degree;
            bool rational = d.Rational && d.weights.Count == d.controlPoints.Count;
            double[,] q = new double[p + 1, 4];
            for (int j = 0; j <= p; j++)
            {
                Point3d c = d.controlPoints[span - p + j];
                double w = rational ? d.weights[span - p + j] : 1;
                q[j, 0] = c.X * w;
                q[j, 1] = c.Y * w;
                q[j, 2] = c.Z * w;
                q[j, 3] = w;
            }
            for (int r = 1; r <= p; r++)
                for (int j = p; j >= r; j--)
                {
                    double lo = d.knots[span - p + j], hi = d.knots[span + 1 + j - r];
                    double alpha = hi == lo ? 0 : (u - lo) / (hi - lo);
                    for (int k = 0; k < 4; k++) q[j, k] = (1 - alpha) * q[j - 1, k] + alpha * q[j, k];
                }
            return new Point3d(q[p, 0] / q[p, 3], q[p, 1] / q[p, 3], q[p, 2] / q[p, 3]);
        }

        /// <summary>The AcDbText codes of TEXT, ATTDEF and ATTRIB.</summary>
        private void WriteTextBody(DBText t)
        {
            P(10, t.Position);
            W(40, t.Height);
            W(1, t.TextString);
            if (t.Rotation != 0) W(50, Deg(t.Rotation));
            if (t.WidthFactor != 1) W(41, t.WidthFactor);
            if (t.AlignmentPoint != Point3d.Origin) P(11, t.AlignmentPoint);
        }

        /// <summary>INSERT; with attributes also 66 1, an ATTRIB for each and SEQEND.</summary>
        private void WriteInsert(BlockReference br, string owner)
        {
            if (br.blockRecord == null || br.blockRecord.IsErased) return;
            List<AttributeReference> attributes = br.AttributeCollection.items.Where(a => !a.IsErased).ToList();
            string h = Begin("INSERT", br, owner, "AcDbBlockReference");
            if (attributes.Count > 0) W(66, 1);
            W(2, br.Name);
            P(10, br.Position);
            if (br.ScaleFactors.X != 1 || br.ScaleFactors.Y != 1 || br.ScaleFactors.Z != 1)
            {
                W(41, br.ScaleFactors.X);
                W(42, br.ScaleFactors.Y);
                W(43, br.ScaleFactors.Z);
            }
            if (br.Rotation != 0) W(50, Deg(br.Rotation));
            if (attributes.Count == 0) return;
            foreach (AttributeReference a in attributes)
            {
                Begin("ATTRIB", a, h, "AcDbText");
                WriteTextBody(a);
                Sub("AcDbAttribute");
                W(2, a.Tag);
                W(70, a.Invisible ? 1 : 0);
            }
            W(0, "SEQEND");
            if (!r12)
            {
                W(5, NextHandle());
                W(330, h);
                W(100, "AcDbEntity");
            }
            W(8, br.Layer == "" ? "0" : br.Layer);
        }

        /// <summary>A dimension's graphics: extension lines, dimension line (no arrowheads) and text,
        /// in ByBlock colour and linetype; null for a kind that is not written.</summary>
        private BlockTableRecord DimensionBlock(Dimension d)
        {
            List<Point3d> lines;
            double angle = 0;
            string prefix = "";
            switch (d)
            {
                case RotatedDimension r:
                    angle = r.Rotation;
                    lines = Linear(r.XLine1Point, r.XLine2Point, r.DimLinePoint, new Vector3d(Math.Cos(angle), Math.Sin(angle), 0));
                    break;
                case AlignedDimension a:
                    Vector3d u = (a.XLine2Point - a.XLine1Point).GetNormal();
                    angle = u.AngleOnPlaneXY();
                    lines = Linear(a.XLine1Point, a.XLine2Point, a.DimLinePoint, u);
                    break;
                case DiametricDimension di:
                    lines = new List<Point3d> { di.ChordPoint, di.FarChordPoint };
                    prefix = "%%c";
                    break;
                case RadialDimension ra:
                    lines = new List<Point3d> { ra.Center, ra.ChordPoint };
                    prefix = "R";
                    break;
                default:
                    return null;
            }
            int n = dimensionBlocks.Count + 1;
            while (db.blockTable.Has("*D" + n)) n++;
            BlockTableRecord b = new BlockTableRecord { Name = "*D" + n };
            for (int k = 0; k + 1 < lines.Count; k += 2)
                b.AppendEntity(new Line(lines[k], lines[k + 1]) { ColorIndex = 0, Linetype = "ByBlock" });
            // The dimension line is the last pair; the text starts at its middle.
            Point3d p1 = lines[lines.Count - 2], p2 = lines[lines.Count - 1];
            string value = prefix + (d.Measurement * d.Dimlfac).ToString("F" + Math.Max(0, d.Dimdec), CultureInfo.InvariantCulture);
            b.AppendEntity(new DBText
            {
                TextString = string.IsNullOrEmpty(d.DimensionText) ? value : d.DimensionText.Replace("<>", value),
                Position = d.UsingDefaultTextPosition ? p1 + (p2 - p1) / 2 : d.TextPosition,
                Rotation = d.TextRotation != 0 ? d.TextRotation : angle,
                ColorIndex = 0,
                Linetype = "ByBlock"
            });
            return b;
        }

        /// <summary>Extension lines from the two points to the dimension line through dimLine
        /// along u, then the dimension line, as pairs of points.</summary>
        private static List<Point3d> Linear(Point3d x1, Point3d x2, Point3d dimLine, Vector3d u)
        {
            Point3d p1 = dimLine + u * (x1 - dimLine).DotProduct(u), p2 = dimLine + u * (x2 - dimLine).DotProduct(u);
            return new List<Point3d> { x1, p1, x2, p2, p1, p2 };
        }

        /// <summary>Rotated, aligned, diametric and radial dimensions; the others are not written.</summary>
        private void WriteDimension(Dimension d, string owner)
        {
            int type;
            Point3d definition;
            switch (d)
            {
                case RotatedDimension r: type = 0; definition = r.DimLinePoint; break;
                case AlignedDimension a: type = 1; definition = a.DimLinePoint; break;
                case DiametricDimension di: type = 3; definition = di.FarChordPoint; break;
                case RadialDimension ra: type = 4; definition = ra.Center; break;
                default: return;
            }
            Begin("DIMENSION", d, owner, "AcDbDimension");
            if (dimensionBlocks.TryGetValue(d, out BlockTableRecord graphics)) W(2, graphics.Name);
            P(10, definition);
            P(11, d.TextPosition);
            W(70, type | 32 | (d.UsingDefaultTextPosition ? 0 : 128));
            if (!string.IsNullOrEmpty(d.DimensionText)) W(1, d.DimensionText);
            if (d.TextRotation != 0) W(53, Deg(d.TextRotation));
            W(3, string.IsNullOrEmpty(d.DimensionStyleName) ? "STANDARD" : d.DimensionStyleName);
            switch (d)
            {
                case RotatedDimension r:
                    Sub("AcDbAlignedDimension");
                    P(13, r.XLine1Point);
                    P(14, r.XLine2Point);
                    W(50, Deg(r.Rotation));
                    Sub("AcDbRotatedDimension");
                    break;
                case AlignedDimension a:
                    Sub("AcDbAlignedDimension");
                    P(13, a.XLine1Point);
                    P(14, a.XLine2Point);
                    break;
                case DiametricDimension di:
                    Sub("AcDbDiametricDimension");
                    P(15, di.ChordPoint);
                    W(40, 0.0);
                    break;
                case RadialDimension ra:
                    Sub("AcDbRadialDimension");
                    P(15, ra.ChordPoint);
                    W(40, 0.0);
                    break;
            }
        }
    }
}
