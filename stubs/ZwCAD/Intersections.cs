// Stand-in for ZWCAD's curve intersection: lines, arcs and circles in the XY plane.
using System;
using System.Collections.Generic;
using ZwSoft.ZwCAD.Geometry;

namespace ZwSoft.ZwCAD.DatabaseServices
{
    /// <summary>
    /// Intersection points of two curves in the XY plane; an extend flag lets that curve count as
    /// its unbounded line or whole circle.
    /// </summary>
    internal static class Intersections
    {
        internal static List<Point3d> Of(Entity a, bool extendA, Entity b, bool extendB)
        {
            List<Point3d> result = new List<Point3d>();
            if (a is Line la && b is Line lb)
            {
                Point3d p1 = la.StartPoint, p2 = la.EndPoint, p3 = lb.StartPoint, p4 = lb.EndPoint;
                double d = (p2.X - p1.X) * (p4.Y - p3.Y) - (p2.Y - p1.Y) * (p4.X - p3.X);
                if (Math.Abs(d) < 1e-12) return result;
                double t = ((p3.X - p1.X) * (p4.Y - p3.Y) - (p3.Y - p1.Y) * (p4.X - p3.X)) / d;
                double u = ((p3.X - p1.X) * (p2.Y - p1.Y) - (p3.Y - p1.Y) * (p2.X - p1.X)) / d;
                if ((extendA || InUnit(t)) && (extendB || InUnit(u)))
                    result.Add(new Point3d(p1.X + t * (p2.X - p1.X), p1.Y + t * (p2.Y - p1.Y), p1.Z));
                return result;
            }
            if (a is Line && (b is Circle || b is Arc)) return LineRound((Line)a, extendA, b, extendB);
            if (b is Line && (a is Circle || a is Arc)) return LineRound((Line)b, extendB, a, extendA);
            // Other pairs, such as two circles, give no points in this stub, while ZWCAD
            // intersects them.
            return result;
        }

        private static bool InUnit(double t) => t >= -1e-9 && t <= 1 + 1e-9;

        private static List<Point3d> LineRound(Line line, bool extendLine, Entity round, bool extendRound)
        {
            List<Point3d> result = new List<Point3d>();
            Point3d c = round is Circle ci ? ci.Center : ((Arc)round).Center;
            double r = round is Circle ci2 ? ci2.Radius : ((Arc)round).Radius;
            Vector3d d = line.EndPoint - line.StartPoint, f = line.StartPoint - c;
            double A = d.X * d.X + d.Y * d.Y, B = 2 * (f.X * d.X + f.Y * d.Y), C = f.X * f.X + f.Y * f.Y - r * r;
            double disc = B * B - 4 * A * C;
            if (A == 0 || disc < 0) return result;
            double s = Math.Sqrt(disc);
            foreach (double t in disc == 0 ? new[] { -B / (2 * A) } : new[] { (-B - s) / (2 * A), (-B + s) / (2 * A) })
            {
                if (!extendLine && !InUnit(t)) continue;
                Point3d p = line.StartPoint + d * t;
                if (round is Arc arc && !extendRound && !arc.Covers(Math.Atan2(p.Y - c.Y, p.X - c.X))) continue;
                result.Add(p);
            }
            return result;
        }
    }
}
