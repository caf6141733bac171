// Stand-in for ZWCAD's geometry library (ZwSoft.ZwCAD.Geometry): points, vectors and matrices
// with the members the add-in calls, doing plain 3D math.
using System;
using System.Collections.Generic;

namespace ZwSoft.ZwCAD.Geometry
{
    public struct Point2d
    {
        public Point2d(double x, double y) { X = x; Y = y; }
        public double X { get; }
        public double Y { get; }
        public static Point2d Origin => new Point2d(0, 0);
        public double GetDistanceTo(Point2d p) => Math.Sqrt((X - p.X) * (X - p.X) + (Y - p.Y) * (Y - p.Y));
        public override string ToString() => "(" + X + "," + Y + ")";
    }

    public struct Vector2d
    {
        public Vector2d(double x, double y) { X = x; Y = y; }
        public double X { get; }
        public double Y { get; }
        public double Length => Math.Sqrt(X * X + Y * Y);
        // Angle from the X axis, counter-clockwise, in [0, 2π).
        public double Angle
        {
            get
            {
                double a = Math.Atan2(Y, X);
                return a < 0 ? a + 2 * Math.PI : a;
            }
        }
    }

    public struct Vector3d
    {
        public Vector3d(double x, double y, double z) { X = x; Y = y; Z = z; }
        public double X { get; }
        public double Y { get; }
        public double Z { get; }
        public static Vector3d XAxis => new Vector3d(1, 0, 0);
        public static Vector3d YAxis => new Vector3d(0, 1, 0);
        public static Vector3d ZAxis => new Vector3d(0, 0, 1);
        public double Length => Math.Sqrt(X * X + Y * Y + Z * Z);
        public bool IsZeroLength() => Length < 1e-10;
        public Vector3d GetNormal() { double l = Length; return l == 0 ? this : new Vector3d(X / l, Y / l, Z / l); }
        public double DotProduct(Vector3d v) => X * v.X + Y * v.Y + Z * v.Z;
        public Vector3d CrossProduct(Vector3d v) => new Vector3d(Y * v.Z - Z * v.Y, Z * v.X - X * v.Z, X * v.Y - Y * v.X);
        public Vector3d Negate() => new Vector3d(-X, -Y, -Z);
        public Vector3d TransformBy(Matrix3d m) => m.ApplyVector(this);
        public Vector3d RotateBy(double angle, Vector3d axis) => Matrix3d.Rotation(angle, axis, Point3d.Origin).ApplyVector(this);
        // Angle in the XY plane, counter-clockwise from X.
        public double AngleOnPlaneXY() => new Vector2d(X, Y).Angle;
        public static Vector3d operator *(Vector3d v, double d) => new Vector3d(v.X * d, v.Y * d, v.Z * d);
        public static Vector3d operator *(double d, Vector3d v) => v * d;
        public static Vector3d operator /(Vector3d v, double d) => new Vector3d(v.X / d, v.Y / d, v.Z / d);
        public static Vector3d operator +(Vector3d a, Vector3d b) => new Vector3d(a.X + b.X, a.Y + b.Y, a.Z + b.Z);
        public static Vector3d operator -(Vector3d a, Vector3d b) => new Vector3d(a.X - b.X, a.Y - b.Y, a.Z - b.Z);
        public static Vector3d operator -(Vector3d a) => a.Negate();
        public override string ToString() => "(" + X + "," + Y + "," + Z + ")";
    }

    public struct Point3d
    {
        public Point3d(double x, double y, double z) { X = x; Y = y; Z = z; }
        public double X { get; }
        public double Y { get; }
        public double Z { get; }
        public static Point3d Origin => new Point3d(0, 0, 0);
        public double DistanceTo(Point3d p) => (p - this).Length;
        public Vector3d GetVectorTo(Point3d p) => p - this;
        public Point3d TransformBy(Matrix3d m) => m.ApplyPoint(this);
        public Point3d RotateBy(double angle, Vector3d axis, Point3d center) => Matrix3d.Rotation(angle, axis, center).ApplyPoint(this);
        public Point3d Add(Vector3d v) => this + v;
        public bool IsEqualTo(Point3d p) => DistanceTo(p) < 1e-10;
        public static Point3d operator +(Point3d p, Vector3d v) => new Point3d(p.X + v.X, p.Y + v.Y, p.Z + v.Z);
        public static Point3d operator -(Point3d p, Vector3d v) => new Point3d(p.X - v.X, p.Y - v.Y, p.Z - v.Z);
        public static Vector3d operator -(Point3d a, Point3d b) => new Vector3d(a.X - b.X, a.Y - b.Y, a.Z - b.Z);
        /// <summary>
        /// == compares the coordinates exactly in this stub, unlike ZWCAD's Point3d, whose ==
        /// compares within the global tolerance as IsEqualTo does. Here IsEqualTo uses a fixed
        /// distance of 1e-10 instead.
        /// </summary>
        public static bool operator ==(Point3d a, Point3d b) => a.X == b.X && a.Y == b.Y && a.Z == b.Z;
        public static bool operator !=(Point3d a, Point3d b) => !(a == b);
        public override bool Equals(object obj) => obj is Point3d p && p == this;
        public override int GetHashCode() => X.GetHashCode() ^ Y.GetHashCode() ^ Z.GetHashCode();
        public override string ToString() => "(" + X + "," + Y + "," + Z + ")";
    }

    public struct Scale3d
    {
        public Scale3d(double factor) : this(factor, factor, factor) { }
        public Scale3d(double x, double y, double z) { X = x; Y = y; Z = z; }
        public double X { get; }
        public double Y { get; }
        public double Z { get; }
    }

    public class Line3d
    {
        public Line3d(Point3d start, Point3d end) { StartPoint = start; EndPoint = end; }
        public Point3d StartPoint { get; }
        public Point3d EndPoint { get; }
    }

    /// <summary>
    /// A 4 × 4 matrix acting on column vectors, so (a * b) applies b first. The default value is
    /// the identity.
    /// </summary>
    public struct Matrix3d
    {
        private double[] m;

        private Matrix3d(double[] values) { m = values; }

        private double[] M => m ?? (m = new double[] { 1, 0, 0, 0, 0, 1, 0, 0, 0, 0, 1, 0, 0, 0, 0, 1 });

        public double this[int row, int col] => M[row * 4 + col];

        public static Matrix3d Identity => new Matrix3d(null);

        public static Matrix3d Displacement(Vector3d v) =>
            new Matrix3d(new double[] { 1, 0, 0, v.X, 0, 1, 0, v.Y, 0, 0, 1, v.Z, 0, 0, 0, 1 });

        public static Matrix3d Scaling(double f, Point3d center) =>
            new Matrix3d(new double[] { f, 0, 0, center.X * (1 - f), 0, f, 0, center.Y * (1 - f), 0, 0, f, center.Z * (1 - f), 0, 0, 0, 1 });

        internal static Matrix3d Diagonal(double x, double y, double z) =>
            new Matrix3d(new double[] { x, 0, 0, 0, 0, y, 0, 0, 0, 0, z, 0, 0, 0, 0, 1 });

        public static Matrix3d Rotation(double angle, Vector3d axis, Point3d center)
        {
            Vector3d u = axis.GetNormal();
            double c = Math.Cos(angle), s = Math.Sin(angle), t = 1 - c;
            double[] r =
            {
                t * u.X * u.X + c, t * u.X * u.Y - s * u.Z, t * u.X * u.Z + s * u.Y, 0,
                t * u.X * u.Y + s * u.Z, t * u.Y * u.Y + c, t * u.Y * u.Z - s * u.X, 0,
                t * u.X * u.Z - s * u.Y, t * u.Y * u.Z + s * u.X, t * u.Z * u.Z + c, 0,
                0, 0, 0, 1
            };
            return Displacement(center - Point3d.Origin) * new Matrix3d(r) * Displacement(Point3d.Origin - center);
        }

        /// <summary>
        /// Mirrors drawing geometry about the line: a reflection in the plane through the line
        /// that holds the Z direction, so flat geometry stays in its plane.
        /// </summary>
        public static Matrix3d Mirroring(Line3d line)
        {
            Vector3d d = (line.EndPoint - line.StartPoint);
            Vector3d n = new Vector3d(-d.Y, d.X, 0).GetNormal();
            double[] r =
            {
                1 - 2 * n.X * n.X, -2 * n.X * n.Y, 0, 0,
                -2 * n.X * n.Y, 1 - 2 * n.Y * n.Y, 0, 0,
                0, 0, 1, 0,
                0, 0, 0, 1
            };
            Vector3d o = line.StartPoint - Point3d.Origin;
            return Displacement(o) * new Matrix3d(r) * Displacement(-o);
        }

        public static Matrix3d operator *(Matrix3d a, Matrix3d b)
        {
            double[] r = new double[16];
            for (int i = 0; i < 4; i++)
                for (int j = 0; j < 4; j++)
                {
                    double s = 0;
                    for (int k = 0; k < 4; k++) s += a.M[i * 4 + k] * b.M[k * 4 + j];
                    r[i * 4 + j] = s;
                }
            return new Matrix3d(r);
        }

        public Matrix3d PreMultiplyBy(Matrix3d left) => left * this;
        public Matrix3d PostMultiplyBy(Matrix3d right) => this * right;

        public Matrix3d Inverse()
        {
            // Gauss-Jordan elimination on the 4 × 4 matrix.
            double[] a = (double[])M.Clone();
            double[] inv = Identity.M.Clone() as double[];
            for (int c = 0; c < 4; c++)
            {
                int p = c;
                for (int r = c + 1; r < 4; r++) if (Math.Abs(a[r * 4 + c]) > Math.Abs(a[p * 4 + c])) p = r;
                for (int k = 0; k < 4; k++)
                {
                    double t = a[c * 4 + k]; a[c * 4 + k] = a[p * 4 + k]; a[p * 4 + k] = t;
                    t = inv[c * 4 + k]; inv[c * 4 + k] = inv[p * 4 + k]; inv[p * 4 + k] = t;
                }
                double d = a[c * 4 + c];
                for (int k = 0; k < 4; k++) { a[c * 4 + k] /= d; inv[c * 4 + k] /= d; }
                for (int r = 0; r < 4; r++)
                {
                    if (r == c) continue;
                    double f = a[r * 4 + c];
                    for (int k = 0; k < 4; k++) { a[r * 4 + k] -= f * a[c * 4 + k]; inv[r * 4 + k] -= f * inv[c * 4 + k]; }
                }
            }
            return new Matrix3d(inv);
        }

        internal Point3d ApplyPoint(Point3d p)
        {
            double[] a = M;
            return new Point3d(a[0] * p.X + a[1] * p.Y + a[2] * p.Z + a[3],
                a[4] * p.X + a[5] * p.Y + a[6] * p.Z + a[7],
                a[8] * p.X + a[9] * p.Y + a[10] * p.Z + a[11]);
        }

        internal Vector3d ApplyVector(Vector3d v)
        {
            double[] a = M;
            return new Vector3d(a[0] * v.X + a[1] * v.Y + a[2] * v.Z,
                a[4] * v.X + a[5] * v.Y + a[6] * v.Z,
                a[8] * v.X + a[9] * v.Y + a[10] * v.Z);
        }

        /// <summary>Uniform scale factor in the XY plane (length of the transformed X axis).</summary>
        internal double ScaleXY => ApplyVector(Vector3d.XAxis).Length;

        /// <summary>True when the matrix turns the XY plane over (a mirror).</summary>
        internal bool MirrorsXY { get { double[] a = M; return a[0] * a[5] - a[1] * a[4] < 0; } }
    }

    public class Point3dCollection : List<Point3d>
    {
        public Point3dCollection() { }
        public Point3dCollection(IEnumerable<Point3d> points) : base(points) { }
    }

    public class DoubleCollection : List<double>
    {
        public DoubleCollection() { }
        public DoubleCollection(IEnumerable<double> values) : base(values) { }
    }
}
