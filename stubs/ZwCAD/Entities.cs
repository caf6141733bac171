// Stand-in for ZWCAD's entity classes (ZwSoft.ZwCAD.DatabaseServices): lines, arcs, circles,
// polylines, ellipses, splines, texts, blocks with attributes and dimensions, with real geometry
// for the members the add-in calls.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using ZwSoft.ZwCAD.Colors;
using ZwSoft.ZwCAD.Geometry;

namespace ZwSoft.ZwCAD.DatabaseServices
{
    public abstract class Entity : DBObject
    {
        public string Layer { get; set; } = "0";
        public string Linetype { get; set; } = "ByLayer";
        /// <summary>ACI colour: 0 ByBlock, 256 ByLayer.</summary>
        public int ColorIndex { get; set; } = 256;
        public Color Color
        {
            get => Color.FromColorIndex(ColorMethod.ByAci, (short)ColorIndex);
            set => ColorIndex = value.ColorIndex;
        }
        public LineWeight LineWeight { get; set; } = LineWeight.ByLayer;
        public double LinetypeScale { get; set; } = 1;
        public bool IsHighlighted { get; private set; }
        public void Highlight() { IsHighlighted = true; }
        public void Unhighlight() { IsHighlighted = false; }

        public ObjectId LayerId
        {
            get
            {
                SymbolTableRecord r = db?.layerTable.Find(Layer);
                return r == null ? ObjectId.Null : r.ObjectId;
            }
        }

        public abstract void TransformBy(Matrix3d m);

        /// <summary>False when the entity has no extents (nothing drawn).</summary>
        internal abstract bool TryGetExtents(out Extents3d extents);

        public Extents3d GeometricExtents
        {
            get
            {
                if (!TryGetExtents(out Extents3d e)) throw new Exception("eNullExtents");
                return e;
            }
        }

        /// <summary>Adds the intersections of this entity with another. Lines, arcs and circles
        /// are intersected; the Intersect mode says which operands are taken as extended.</summary>
        public void IntersectWith(Entity entityPointer, Intersect intersectType, Point3dCollection points, IntPtr thisGraphicSystemMarker, IntPtr otherGraphicSystemMarker)
        {
            bool extendThis = intersectType == Intersect.ExtendThis || intersectType == Intersect.ExtendBoth;
            bool extendOther = intersectType == Intersect.ExtendArgument || intersectType == Intersect.ExtendBoth;
            foreach (Point3d p in Intersections.Of(this, extendThis, entityPointer, extendOther))
                points.Add(p);
        }

        internal static Extents3d ExtentsOf(IEnumerable<Point3d> points)
        {
            Extents3d e = new Extents3d();
            foreach (Point3d p in points) e.AddPoint(p);
            return e;
        }
    }

    public abstract class Curve : Entity
    {
        public abstract Point3d StartPoint { get; set; }
        public abstract Point3d EndPoint { get; set; }
        private bool closed;
        public virtual bool Closed { get => closed; set => closed = value; }

        /// <summary>
        /// Polyline, Ellipse, Spline and the other curve types with no override of their own throw
        /// here, whereas ZWCAD computes offset curves for them.
        /// </summary>
        public virtual DBObjectCollection GetOffsetCurves(double offsetDist) =>
            throw new NotSupportedException("GetOffsetCurves of " + GetType().Name);
    }

    public class Line : Curve
    {
        public Line() { }
        public Line(Point3d pointer1, Point3d pointer2) { StartPoint = pointer1; EndPoint = pointer2; }
        public override Point3d StartPoint { get; set; }
        public override Point3d EndPoint { get; set; }
        public double Length => StartPoint.DistanceTo(EndPoint);
        public Vector3d Delta => EndPoint - StartPoint;
        public double Angle => new Vector2d(EndPoint.X - StartPoint.X, EndPoint.Y - StartPoint.Y).Angle;

        public override void TransformBy(Matrix3d m)
        {
            StartPoint = StartPoint.TransformBy(m);
            EndPoint = EndPoint.TransformBy(m);
        }

        internal override bool TryGetExtents(out Extents3d e)
        {
            e = ExtentsOf(new[] { StartPoint, EndPoint });
            return true;
        }

        /// <summary>A positive distance offsets to the left of the line's direction.</summary>
        public override DBObjectCollection GetOffsetCurves(double offsetDist)
        {
            Vector3d d = Delta.GetNormal();
            Vector3d n = new Vector3d(-d.Y, d.X, 0) * offsetDist;
            Line l = (Line)Clone();
            l.StartPoint = StartPoint + n;
            l.EndPoint = EndPoint + n;
            return new DBObjectCollection { l };
        }
    }

    public class Circle : Curve
    {
        public Circle() { }
        public Circle(Point3d center, Vector3d normal, double radius) { Center = center; Normal = normal; Radius = radius; }
        public Point3d Center { get; set; }
        public Vector3d Normal { get; set; } = Vector3d.ZAxis;
        public double Radius { get; set; }
        public double Diameter { get => 2 * Radius; set => Radius = value / 2; }
        public double Circumference => 2 * Math.PI * Radius;
        public double Area => Math.PI * Radius * Radius;
        public override Point3d StartPoint { get => Center + new Vector3d(Radius, 0, 0); set { } }
        public override Point3d EndPoint { get => StartPoint; set { } }
        public override bool Closed { get => true; set { } }

        public override void TransformBy(Matrix3d m)
        {
            Radius *= m.ScaleXY;
            Center = Center.TransformBy(m);
        }

        internal override bool TryGetExtents(out Extents3d e)
        {
            Vector3d r = new Vector3d(Radius, Radius, 0);
            e = new Extents3d(Center - r, Center + r);
            return true;
        }

        public override DBObjectCollection GetOffsetCurves(double offsetDist)
        {
            Circle c = (Circle)Clone();
            c.Radius = Radius + offsetDist;
            return new DBObjectCollection { c };
        }
    }

    public class Arc : Curve
    {
        private double startAngle, endAngle;
        public Arc() { }
        public Arc(Point3d center, double radius, double startAngle, double endAngle)
        {
            Center = center; Radius = radius; StartAngle = startAngle; EndAngle = endAngle;
        }
        public Point3d Center { get; set; }
        public Vector3d Normal { get; set; } = Vector3d.ZAxis;
        public double Radius { get; set; }
        /// <summary>Angles are kept in [0, 2π), counter-clockwise from X.</summary>
        public double StartAngle { get => startAngle; set => startAngle = Normalize(value); }
        public double EndAngle { get => endAngle; set => endAngle = Normalize(value); }
        public double TotalAngle { get { double s = endAngle - startAngle; return s <= 0 ? s + 2 * Math.PI : s; } }
        public double Length => Radius * TotalAngle;
        public override Point3d StartPoint { get => PointAt(startAngle); set { } }
        public override Point3d EndPoint { get => PointAt(endAngle); set { } }

        internal static double Normalize(double a)
        {
            a %= 2 * Math.PI;
            return a < 0 ? a + 2 * Math.PI : a;
        }

        internal Point3d PointAt(double angle) => Center + new Vector3d(Radius * Math.Cos(angle), Radius * Math.Sin(angle), 0);

        /// <summary>True when the angle lies on the arc's sweep.</summary>
        internal bool Covers(double angle)
        {
            double d = Normalize(angle - startAngle);
            return d <= TotalAngle + 1e-9;
        }

        public override void TransformBy(Matrix3d m)
        {
            Point3d s = StartPoint.TransformBy(m), e = EndPoint.TransformBy(m), c = Center.TransformBy(m);
            bool mirror = m.MirrorsXY;
            Radius *= m.ScaleXY;
            Center = c;
            double a1 = new Vector2d(s.X - c.X, s.Y - c.Y).Angle, a2 = new Vector2d(e.X - c.X, e.Y - c.Y).Angle;
            StartAngle = mirror ? a2 : a1;
            EndAngle = mirror ? a1 : a2;
        }

        internal override bool TryGetExtents(out Extents3d e)
        {
            List<Point3d> pts = new List<Point3d> { StartPoint, EndPoint };
            for (int q = 0; q < 4; q++)
                if (Covers(q * Math.PI / 2)) pts.Add(PointAt(q * Math.PI / 2));
            e = ExtentsOf(pts);
            return true;
        }

        public override DBObjectCollection GetOffsetCurves(double offsetDist)
        {
            Arc a = (Arc)Clone();
            a.Radius = Radius + offsetDist;
            return new DBObjectCollection { a };
        }
    }

    /// <summary>A lightweight polyline: 2D vertices with bulges at an elevation.</summary>
    public class Polyline : Curve
    {
        internal class Vertex
        {
            public Point2d Point;
            public double Bulge, StartWidth, EndWidth;
        }
        internal List<Vertex> vertices = new List<Vertex>();

        public Polyline() { }
        public Polyline(int vertices) { }
        public double Elevation { get; set; }
        public Vector3d Normal { get; set; } = Vector3d.ZAxis;
        public int NumberOfVertices => vertices.Count;
        public bool IsOnlyLines => vertices.All(v => v.Bulge == 0);

        public void AddVertexAt(int index, Point2d pt, double bulge, double startWidth, double endWidth) =>
            vertices.Insert(index, new Vertex { Point = pt, Bulge = bulge, StartWidth = startWidth, EndWidth = endWidth });
        public void RemoveVertexAt(int index) => vertices.RemoveAt(index);
        public Point2d GetPoint2dAt(int index) => vertices[index].Point;
        public Point3d GetPoint3dAt(int index) => new Point3d(vertices[index].Point.X, vertices[index].Point.Y, Elevation);
        public void SetPointAt(int index, Point2d pt) { vertices[index].Point = pt; }
        public double GetBulgeAt(int index) => vertices[index].Bulge;
        public void SetBulgeAt(int index, double bulge) { vertices[index].Bulge = bulge; }
        public double GetStartWidthAt(int index) => vertices[index].StartWidth;
        public double GetEndWidthAt(int index) => vertices[index].EndWidth;

        public override Point3d StartPoint { get => GetPoint3dAt(0); set { } }
        public override Point3d EndPoint { get => Closed ? GetPoint3dAt(0) : GetPoint3dAt(vertices.Count - 1); set { } }

        private int SegmentCount => vertices.Count < 2 ? 0 : (Closed ? vertices.Count : vertices.Count - 1);

        public double Length
        {
            get
            {
                double l = 0;
                for (int i = 0; i < SegmentCount; i++)
                {
                    Point2d a = vertices[i].Point, b = vertices[(i + 1) % vertices.Count].Point;
                    double c = a.GetDistanceTo(b), t = 4 * Math.Atan(vertices[i].Bulge);
                    l += Math.Abs(t) < 1e-12 ? c : Math.Abs(c * t / (2 * Math.Sin(t / 2)));
                }
                return l;
            }
        }

        /// <summary>Points along the polyline; arc segments are divided into short chords.</summary>
        internal List<Point3d> Points(int chordsPerArc = 16)
        {
            List<Point3d> pts = new List<Point3d>();
            if (vertices.Count == 0) return pts;
            pts.Add(GetPoint3dAt(0));
            for (int i = 0; i < SegmentCount; i++)
            {
                Point2d a = vertices[i].Point, b = vertices[(i + 1) % vertices.Count].Point;
                double bulge = vertices[i].Bulge;
                if (bulge != 0)
                {
                    double t = 4 * Math.Atan(bulge), c = a.GetDistanceTo(b);
                    double r = c / (2 * Math.Sin(t / 2));
                    double mx = (a.X + b.X) / 2, my = (a.Y + b.Y) / 2;
                    double dx = (b.X - a.X) / c, dy = (b.Y - a.Y) / c;
                    double h = r * Math.Cos(t / 2);
                    double cx = mx - dy * h, cy = my + dx * h;
                    double a0 = Math.Atan2(a.Y - cy, a.X - cx);
                    for (int k = 1; k < chordsPerArc; k++)
                    {
                        double ang = a0 + t * k / chordsPerArc;
                        pts.Add(new Point3d(cx + Math.Abs(r) * Math.Cos(ang), cy + Math.Abs(r) * Math.Sin(ang), Elevation));
                    }
                }
                pts.Add(new Point3d(b.X, b.Y, Elevation));
            }
            return pts;
        }

        public override void TransformBy(Matrix3d m)
        {
            bool mirror = m.MirrorsXY;
            foreach (Vertex v in vertices)
            {
                Point3d p = new Point3d(v.Point.X, v.Point.Y, Elevation).TransformBy(m);
                v.Point = new Point2d(p.X, p.Y);
                if (mirror) v.Bulge = -v.Bulge;
            }
            if (vertices.Count > 0) Elevation = new Point3d(0, 0, Elevation).TransformBy(m).Z;
        }

        internal override bool TryGetExtents(out Extents3d e)
        {
            // Arc segments come from Points, which splits each bulge into 16 chords, so the box
            // can fall slightly short of an arc's outermost point; ZWCAD gives the exact extents
            // of the arc.
            e = ExtentsOf(Points());
            return vertices.Count > 0;
        }

        public override object Clone()
        {
            Polyline p = (Polyline)base.Clone();
            p.vertices = vertices.Select(v => new Vertex { Point = v.Point, Bulge = v.Bulge, StartWidth = v.StartWidth, EndWidth = v.EndWidth }).ToList();
            return p;
        }
    }

    public class Ellipse : Curve
    {
        public Ellipse() { }
        public Ellipse(Point3d center, Vector3d unitNormal, Vector3d majorAxis, double radiusRatio, double startAngle, double endAngle)
        {
            Center = center; Normal = unitNormal; MajorAxis = majorAxis; RadiusRatio = radiusRatio; StartAngle = startAngle; EndAngle = endAngle;
        }
        public Point3d Center { get; set; }
        public Vector3d Normal { get; set; } = Vector3d.ZAxis;
        public Vector3d MajorAxis { get; set; }
        /// <summary>
        /// The minor axis is turned from the major axis in the XY plane whatever Normal holds,
        /// while ZWCAD derives it from the normal and the major axis, so the two agree only when
        /// the normal is the Z axis.
        /// </summary>
        public Vector3d MinorAxis => new Vector3d(-MajorAxis.Y, MajorAxis.X, 0) * RadiusRatio;
        public double RadiusRatio { get; set; }
        /// <summary>Parameter angles of the start and end, counter-clockwise from the major axis.</summary>
        public double StartAngle { get; set; }
        public double EndAngle { get; set; }
        public override Point3d StartPoint { get => PointAt(StartAngle); set { } }
        public override Point3d EndPoint { get => PointAt(EndAngle); set { } }
        internal Point3d PointAt(double t) => Center + MajorAxis * Math.Cos(t) + MinorAxis * Math.Sin(t);

        internal List<Point3d> Points(int n = 64)
        {
            double sweep = EndAngle - StartAngle;
            if (sweep <= 0) sweep += 2 * Math.PI;
            return Enumerable.Range(0, n + 1).Select(k => PointAt(StartAngle + sweep * k / n)).ToList();
        }

        public override void TransformBy(Matrix3d m)
        {
            Center = Center.TransformBy(m);
            MajorAxis = MajorAxis.TransformBy(m);
            if (m.MirrorsXY)
            {
                double s = StartAngle;
                StartAngle = -EndAngle;
                EndAngle = -s;
            }
        }

        internal override bool TryGetExtents(out Extents3d e)
        {
            e = ExtentsOf(Points());
            return true;
        }
    }

    /// <summary>The NURBS definition of a spline.</summary>
    public class NurbsData
    {
        internal Point3dCollection controlPoints = new Point3dCollection();
        internal DoubleCollection knots = new DoubleCollection();
        internal DoubleCollection weights = new DoubleCollection();
        public int Degree { get; set; }
        public bool Rational { get; set; }
        public bool Closed { get; set; }
        public bool Periodic { get; set; }
        public Point3dCollection GetControlPoints() => new Point3dCollection(controlPoints);
        public DoubleCollection GetKnots() => new DoubleCollection(knots);
        /// <summary>One weight per control point; empty for a non-rational spline.</summary>
        public DoubleCollection GetWeights() => new DoubleCollection(weights);
    }

    public class Spline : Curve
    {
        internal NurbsData data = new NurbsData();
        public Spline() { }
        public Spline(int degree, bool rational, bool closed, bool periodic, Point3dCollection controlPoints, DoubleCollection knots, DoubleCollection weights, double controlPointTolerance, double knotTolerance)
        {
            data.Degree = degree; data.Rational = rational; data.Closed = closed; data.Periodic = periodic;
            data.controlPoints.AddRange(controlPoints);
            data.knots.AddRange(knots);
            if (weights != null) data.weights.AddRange(weights);
        }
        public NurbsData NurbsData => data;
        public int Degree => data.Degree;
        public int NumControlPoints => data.controlPoints.Count;
        public Point3d GetControlPointAt(int index) => data.controlPoints[index];
        public override Point3d StartPoint { get => data.controlPoints.FirstOrDefault(); set { } }
        public override Point3d EndPoint { get => data.controlPoints.LastOrDefault(); set { } }

        public override void TransformBy(Matrix3d m)
        {
            for (int i = 0; i < data.controlPoints.Count; i++) data.controlPoints[i] = data.controlPoints[i].TransformBy(m);
        }

        // The control polygon holds the curve, so its box is used.
        internal override bool TryGetExtents(out Extents3d e)
        {
            e = ExtentsOf(data.controlPoints);
            return data.controlPoints.Count > 0;
        }

        public override object Clone()
        {
            Spline s = (Spline)base.Clone();
            s.data = new NurbsData { Degree = data.Degree, Rational = data.Rational, Closed = data.Closed, Periodic = data.Periodic };
            s.data.controlPoints.AddRange(data.controlPoints);
            s.data.knots.AddRange(data.knots);
            s.data.weights.AddRange(data.weights);
            return s;
        }
    }

    public class DBText : Entity
    {
        public string TextString { get; set; } = "";
        public Point3d Position { get; set; }
        public Point3d AlignmentPoint { get; set; }
        public double Height { get; set; } = 2.5;
        public double Rotation { get; set; }
        public double WidthFactor { get; set; } = 1;
        /// <summary>
        /// The body is empty, so Position and AlignmentPoint stay as set; in ZWCAD this call
        /// recomputes them for the text's justification.
        /// </summary>
        public void AdjustAlignment(Database alternateDatabaseToUse) { }

        public override void TransformBy(Matrix3d m)
        {
            Point3d x = (Position + new Vector3d(Math.Cos(Rotation), Math.Sin(Rotation), 0)).TransformBy(m);
            Height *= m.ScaleXY;
            Position = Position.TransformBy(m);
            AlignmentPoint = AlignmentPoint.TransformBy(m);
            Rotation = new Vector2d(x.X - Position.X, x.Y - Position.Y).Angle;
        }

        // The box is estimated from the height: each character is taken as 0.8 of it wide.
        internal override bool TryGetExtents(out Extents3d e)
        {
            double w = 0.8 * Height * WidthFactor * TextString.Length;
            Vector3d u = new Vector3d(Math.Cos(Rotation), Math.Sin(Rotation), 0), v = new Vector3d(-u.Y, u.X, 0);
            e = ExtentsOf(new[] { Position, Position + u * w, Position + v * Height, Position + u * w + v * Height });
            return TextString.Length > 0;
        }
    }

    public class AttributeDefinition : DBText
    {
        public string Tag { get; set; } = "";
        public string Prompt { get; set; } = "";
        public bool Constant { get; set; }
        public bool Invisible { get; set; }
    }

    public class AttributeReference : DBText
    {
        public string Tag { get; set; } = "";
        public bool Invisible { get; set; }

        public void SetAttributeFromBlock(AttributeDefinition attributeDefinition, Matrix3d blockTransform)
        {
            Tag = attributeDefinition.Tag;
            TextString = attributeDefinition.TextString;
            Height = attributeDefinition.Height * blockTransform.ScaleXY;
            Layer = attributeDefinition.Layer;
            ColorIndex = attributeDefinition.ColorIndex;
            Invisible = attributeDefinition.Invisible;
            Position = attributeDefinition.Position.TransformBy(blockTransform);
            Rotation = attributeDefinition.Rotation;
        }
    }

    public class AttributeCollection : IEnumerable<ObjectId>
    {
        internal List<AttributeReference> items = new List<AttributeReference>();
        private readonly BlockReference owner;
        internal AttributeCollection(BlockReference owner) { this.owner = owner; }
        public int Count => items.Count(a => !a.IsErased);

        public ObjectId AppendAttribute(AttributeReference attribute)
        {
            attribute.owner = owner;
            items.Add(attribute);
            if (owner.Database != null) attribute.Register(owner.Database);
            return attribute.ObjectId;
        }

        public IEnumerator<ObjectId> GetEnumerator() => items.Where(a => !a.IsErased).Select(a => a.ObjectId).ToList().GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class BlockReference : Entity
    {
        internal BlockTableRecord blockRecord;
        private AttributeCollection attributes;

        public BlockReference(Point3d position, ObjectId blockTableRecord)
        {
            Position = position;
            blockRecord = (BlockTableRecord)blockTableRecord.Object;
            attributes = new AttributeCollection(this);
        }

        public Point3d Position { get; set; }
        public Scale3d ScaleFactors { get; set; } = new Scale3d(1);
        public double Rotation { get; set; }
        public Vector3d Normal { get; set; } = Vector3d.ZAxis;
        public ObjectId BlockTableRecord => blockRecord == null ? ObjectId.Null : blockRecord.ObjectId;
        public string Name => blockRecord == null ? "" : blockRecord.Name;
        public AttributeCollection AttributeCollection => attributes;

        /// <summary>Block coordinates to the space: scale, then rotate, then move to Position.</summary>
        public Matrix3d BlockTransform
        {
            get
            {
                Point3d o = blockRecord == null ? Point3d.Origin : blockRecord.Origin;
                return Matrix3d.Displacement(Position - Point3d.Origin) * Matrix3d.Rotation(Rotation, Vector3d.ZAxis, Point3d.Origin)
                    * Matrix3d.Diagonal(ScaleFactors.X, ScaleFactors.Y, ScaleFactors.Z) * Matrix3d.Displacement(Point3d.Origin - o);
            }
        }

        public override void TransformBy(Matrix3d m)
        {
            Point3d x = (Position + new Vector3d(Math.Cos(Rotation), Math.Sin(Rotation), 0)).TransformBy(m);
            double f = m.ScaleXY;
            Position = Position.TransformBy(m);
            Rotation = new Vector2d(x.X - Position.X, x.Y - Position.Y).Angle;
            ScaleFactors = new Scale3d(ScaleFactors.X * f, ScaleFactors.Y * (m.MirrorsXY ? -f : f), ScaleFactors.Z * f);
            foreach (AttributeReference a in attributes.items) a.TransformBy(m);
        }

        internal override bool TryGetExtents(out Extents3d e)
        {
            e = new Extents3d();
            Matrix3d t = BlockTransform;
            if (blockRecord != null)
                foreach (Entity ent in blockRecord.Live)
                {
                    if (ent is AttributeDefinition) continue;
                    Entity c = (Entity)ent.Clone();
                    c.TransformBy(t);
                    if (c.TryGetExtents(out Extents3d x)) e.AddExtents(x);
                }
            foreach (AttributeReference a in attributes.items)
                if (!a.IsErased && a.TryGetExtents(out Extents3d x)) e.AddExtents(x);
            return e.IsSet;
        }

        /// <summary>Copies of the block's entities, placed as the reference shows them.</summary>
        public void Explode(DBObjectCollection entitySet)
        {
            Matrix3d t = BlockTransform;
            foreach (Entity ent in blockRecord.Live)
            {
                if (ent is AttributeDefinition) continue;
                Entity c = (Entity)ent.Clone();
                c.TransformBy(t);
                entitySet.Add(c);
            }
        }

        public ObjectIdCollection ExplodeToOwnerSpace()
        {
            DBObjectCollection set = new DBObjectCollection();
            Explode(set);
            ObjectIdCollection ids = new ObjectIdCollection();
            BlockTableRecord space = (BlockTableRecord)owner;
            foreach (Entity e in set) ids.Add(space.AppendEntity(e));
            return ids;
        }

        internal override void Register(Database database)
        {
            base.Register(database);
            foreach (AttributeReference a in attributes.items) a.Register(database);
        }

        public override object Clone()
        {
            BlockReference b = (BlockReference)base.Clone();
            b.attributes = new AttributeCollection(b);
            foreach (AttributeReference a in attributes.items.Where(a => !a.IsErased))
                b.attributes.AppendAttribute((AttributeReference)a.Clone());
            return b;
        }
    }

    public abstract class Dimension : Entity
    {
        public string DimensionText { get; set; } = "";
        public int Dimdec { get; set; } = 2;
        public double Dimlfac { get; set; } = 1;
        public string DimensionStyleName { get; set; } = "ISO-25";
        public bool UsingDefaultTextPosition { get; set; } = true;
        public Point3d TextPosition { get; set; }
        public double TextRotation { get; set; }
        /// <summary>The measured value of the dimension's geometry.</summary>
        public abstract double Measurement { get; }
        internal abstract Point3d[] DefiningPoints { get; set; }

        public override void TransformBy(Matrix3d m)
        {
            DefiningPoints = DefiningPoints.Select(p => p.TransformBy(m)).ToArray();
            TextPosition = TextPosition.TransformBy(m);
        }

        internal override bool TryGetExtents(out Extents3d e)
        {
            e = ExtentsOf(DefiningPoints);
            return true;
        }
    }

    public class AlignedDimension : Dimension
    {
        public Point3d XLine1Point { get; set; }
        public Point3d XLine2Point { get; set; }
        public Point3d DimLinePoint { get; set; }
        public override double Measurement => XLine1Point.DistanceTo(XLine2Point);
        internal override Point3d[] DefiningPoints
        {
            get => new[] { XLine1Point, XLine2Point, DimLinePoint };
            set { XLine1Point = value[0]; XLine2Point = value[1]; DimLinePoint = value[2]; }
        }
    }

    public class RotatedDimension : Dimension
    {
        public Point3d XLine1Point { get; set; }
        public Point3d XLine2Point { get; set; }
        public Point3d DimLinePoint { get; set; }
        /// <summary>Direction measured, in radians from X.</summary>
        public double Rotation { get; set; }
        public override double Measurement =>
            Math.Abs((XLine2Point - XLine1Point).DotProduct(new Vector3d(Math.Cos(Rotation), Math.Sin(Rotation), 0)));
        internal override Point3d[] DefiningPoints
        {
            get => new[] { XLine1Point, XLine2Point, DimLinePoint };
            set { XLine1Point = value[0]; XLine2Point = value[1]; DimLinePoint = value[2]; }
        }
    }

    public class DiametricDimension : Dimension
    {
        public Point3d ChordPoint { get; set; }
        public Point3d FarChordPoint { get; set; }
        public override double Measurement => ChordPoint.DistanceTo(FarChordPoint);
        internal override Point3d[] DefiningPoints
        {
            get => new[] { ChordPoint, FarChordPoint };
            set { ChordPoint = value[0]; FarChordPoint = value[1]; }
        }
    }

    public class RadialDimension : Dimension
    {
        public Point3d Center { get; set; }
        public Point3d ChordPoint { get; set; }
        public override double Measurement => Center.DistanceTo(ChordPoint);
        internal override Point3d[] DefiningPoints
        {
            get => new[] { Center, ChordPoint };
            set { Center = value[0]; ChordPoint = value[1]; }
        }
    }

    public class RadialDimensionLarge : RadialDimension { }

    /// <summary>Arc length dimension: the arc about CenterPoint from XLine1Point to XLine2Point.</summary>
    public class ArcDimension : Dimension
    {
        public Point3d CenterPoint { get; set; }
        public Point3d XLine1Point { get; set; }
        public Point3d XLine2Point { get; set; }
        public Point3d ArcPoint { get; set; }
        public override double Measurement
        {
            get
            {
                Vector3d a = XLine1Point - CenterPoint, b = XLine2Point - CenterPoint;
                // Acos never gives more than π, so this stub always measures the shorter arc
                // between the two extension points, whichever side ArcPoint lies on; in ZWCAD the
                // arc through ArcPoint is the one measured.
                double angle = Math.Acos(Math.Max(-1, Math.Min(1, a.GetNormal().DotProduct(b.GetNormal()))));
                return a.Length * angle;
            }
        }
        internal override Point3d[] DefiningPoints
        {
            get => new[] { CenterPoint, XLine1Point, XLine2Point, ArcPoint };
            set { CenterPoint = value[0]; XLine1Point = value[1]; XLine2Point = value[2]; ArcPoint = value[3]; }
        }
    }

    /// <summary>An entity of an application that is not loaded; it is kept but not drawn.</summary>
    public class ProxyEntity : Entity
    {
        public override void TransformBy(Matrix3d m) { }
        internal override bool TryGetExtents(out Extents3d e) { e = new Extents3d(); return false; }
    }
}
