/*
 * Builds ZwCAD Line entities on a given layer, either single segments or cross-shaped pairs
 * centred on a point, and merges collinear lines into single segments. The List<Entity> extension
 * overloads call the matching list-returning or Line-returning builder and append its results,
 * optionally after a Matrix3d transform. The created entities are only collected and are not added
 * to any database. The Merge overloads work on existing lines instead: in each collinear group
 * they reshape the first line to span the group's two farthest endpoints and erase the rest. They
 * use PointTools for distances and midpoints and MathTools for the collinearity test.
 */
using System;
using System.Collections.Generic;
using ZW.NET;
using ZwSoft.ZwCAD.DatabaseServices;
using ZwSoft.ZwCAD.Geometry;

namespace ZW.NET
{
    public static class LineTools
    {
        /// <summary>
        /// 绘制直线
        /// </summary>
        /// <param name="startPoint">起点</param>
        /// <param name="endPoint">终点</param>
        /// <returns></returns>
        public static Line AddLine(string layer, Point3d startPoint, Point3d endPoint)
        {
            // The line keeps the Z of both points and is not added to any database, so callers
            // must place it themselves.
            Line lin = new Line(startPoint, endPoint);
            lin.Layer = layer;
            return lin;
        }
        /// <summary>
        /// 绘制直线
        /// </summary>
        /// <param name="startPoint">起点</param>
        /// <param name="endPoint">终点</param>
        /// <returns></returns>
        public static void AddLine(this List<Entity> ents, string layer, Point3d startPoint, Point3d endPoint)
        {
            // Delegates to the Line-returning overload, so the appended line carries the layer and
            // the given 3D points unchanged.
            ents.Add(AddLine(layer, startPoint, endPoint));
        }
        /// <summary>
        /// 绘制直线
        /// </summary>
        /// <param name="startPoint">起点</param>
        /// <param name="endPoint">终点</param>
        /// <returns></returns>
        public static void AddLine(this List<Entity> ents, string layer, Point3d startPoint, Point3d endPoint, Matrix3d mt)
        {
            Line lin = AddLine(layer, startPoint, endPoint);
            // The transform is applied after the layer is set and before the line enters the list,
            // so the list only receives the transformed line.
            lin.TransformBy(mt);
            ents.Add(lin);
        }
        /// <summary>
        /// 绘制直线
        /// </summary>
        /// <param name="center">中心点</param>
        /// <param name="width">宽度</param>
        /// <param name="height">高度</param>
        /// <returns></returns>
        public static List<Entity> AddLine(string layer, Point3d center, double width, double height)
        {
            List<Entity> ents = new List<Entity>();
            Point3d endPoint;
            Line line = new Line();
            // A zero or negative width skips the horizontal line, and a zero or negative height
            // skips the vertical one below. Both lines lie at Z 0 whatever center.Z is. Example:
            // center (10,5) and width 4 give a line from (8,5) to (12,5).
            if (width > 0)
            {
                Point3d p1 = new Point3d(center.X - width / 2, center.Y, 0);
                endPoint = new Point3d(center.X + width / 2, center.Y, 0);
                line = new Line(p1, endPoint);
                line.Layer = layer;
                ents.Add(line);
            }
            // When neither size is positive the returned list is empty; otherwise the horizontal
            // line comes before the vertical one.
            if (height > 0)
            {
                Point3d p2 = new Point3d(center.X, center.Y - height / 2, 0);
                endPoint = new Point3d(center.X, center.Y + height / 2, 0);
                line = new Line(p2, endPoint);
                line.Layer = layer;
                ents.Add(line);
            }
            return ents;
        }
        /// <summary>
        /// 绘制十字
        /// </summary>
        /// <param name="center">中心点</param>
        /// <param name="width">宽度</param>
        /// <param name="height">高度</param>
        /// <returns></returns>
        public static void AddLine(this List<Entity> ents, string layer, Point3d center, double width, double height)
        {
            // Appends zero, one or two lines, in horizontal-then-vertical order.
            AddLine(layer, center, width, height).ForEach(ent => { ents.Add(ent); });
        }
        /// <summary>
        /// 绘制十字
        /// </summary>
        /// <param name="center">中心点</param>
        /// <param name="width">宽度</param>
        /// <param name="height">高度</param>
        /// <returns></returns>
        public static void AddLine(this List<Entity> ents, string layer, Point3d center, double width, double height, Matrix3d mt)
        {
            foreach (Entity ent in AddLine(layer, center, width, height))
            {
                // Each piece is transformed on its own, and since the pieces are built at Z 0, mt
                // acts on that flat cross.
                ent.TransformBy(mt);
                ents.Add(ent);
            }
        }
        /// <summary>
        /// 绘制直线
        /// </summary>
        /// <param name="center">中心点</param>
        /// <param name="left">左边宽度</param>
        /// <param name="right">右边宽度</param>
        /// <param name="up">上面长度</param>
        /// <param name="down">下面长度</param>
        /// <returns></returns>
        public static List<Entity> AddLine(string layer, Point3d center, double left, double right, double up, double down)
        {
            List<Entity> ents = new List<Entity>();
            Point3d endPoint;
            Line line = new Line();
            // Only the sum of left and right is tested, so negative values are allowed and shift
            // the segment past the centre. Example: left -2 and right 5 give X from center.X+2 to
            // center.X+5, while left 3 and right -3 sum to 0 and draw nothing.
            if (Math.Abs(left + right) > 0)
            {
                Point3d p1 = new Point3d(center.X - left, center.Y, 0);
                endPoint = new Point3d(center.X + right, center.Y, 0);
                line = new Line(p1, endPoint);
                line.Layer = layer;
                ents.Add(line);
            }
            if (Math.Abs(up + down) > 0)
            {
                // The vertical segment runs from center.Y-down to center.Y+up at Z 0, under the
                // same sum test for up and down.
                Point3d p2 = new Point3d(center.X, center.Y - down, 0);
                endPoint = new Point3d(center.X, center.Y + up, 0);
                line = new Line(p2, endPoint);
                line.Layer = layer;
                ents.Add(line);
            }
            return ents;
        }
        /// <summary>
        /// 绘制直线
        /// </summary>
        /// <param name="center">中心点</param>
        /// <param name="left">左边宽度</param>
        /// <param name="right">右边宽度</param>
        /// <param name="up">上面长度</param>
        /// <param name="down">下面长度</param>
        public static void AddLine(this List<Entity> ents, string layer, Point3d center, double left, double right, double up, double down)
        {
            // Appends the zero, one or two lines built by the overload above, horizontal first.
            AddLine(layer, center, left, right, up, down).ForEach(ent => { ents.Add(ent); });
        }
        /// <summary>
        /// 合并斜率相同的直线
        /// </summary>
        /// <param name="lines"></param>
        /// <returns></returns>
        public static List<Line> Merge(this List<Line> lines)
        {
            // Only groups of two or more collinear lines reach this list; a line with no collinear
            // partner is left unchanged and is not returned.
            List<Line> merged = new List<Line>();
            while (lines.Count > 0)
            {
                // lines[0] of the working set starts the merge group, so each pass shrinks the set,
                // also when lines[0] has zero length and so fails the test against itself.
                List<Line> shoulbMerge = new List<Line> { lines[0] };
                List<Line> shoulbExclude = new List<Line>();
                for (int i = 1; i < lines.Count; i++)
                {
                    // Every other line is tested against lines[0] of the working set.
                    Point3d l1StartPoint = lines[0].StartPoint;
                    Point3d l1EndPoint = lines[0].EndPoint;
                    Point3d l2StartPoint = lines[i].StartPoint;
                    Point3d l2EndPoint = lines[i].EndPoint;
                    // Both ends of lines[i] must pass MathTools.IsCollinear against the ends of
                    // lines[0], with 0.001 as the last argument. Only X and Y are passed, so Z
                    // plays no part in grouping. A line failing either test goes on to the next
                    // pass.
                    if (MathTools.IsCollinear(l1StartPoint.X, l1StartPoint.Y, l1EndPoint.X, l1EndPoint.Y, l2StartPoint.X, l2StartPoint.Y, 0.001)
                        && MathTools.IsCollinear(l1StartPoint.X, l1StartPoint.Y, l1EndPoint.X, l1EndPoint.Y, l2EndPoint.X, l2EndPoint.Y, 0.001)
                        ) { shoulbMerge.Add(lines[i]); }
                    else { shoulbExclude.Add(lines[i]); }
                }
                if (shoulbMerge.Count > 1)
                {
                    // The merged extent is the pair of endpoints, among all ends in the group,
                    // that lie farthest apart in XY. Every pair is checked, which is n*(2n-1)
                    // distances for n lines.
                    List<Point3d> points = new List<Point3d>();
                    for (int j = 0; j < shoulbMerge.Count; j++)
                    {
                        points.Add(shoulbMerge[j].StartPoint);
                        points.Add(shoulbMerge[j].EndPoint);
                    }
                    double maxL = 0;Point3d sPoint = new Point3d();Point3d ePoint = new Point3d();
                    for (int i = 0; i < points.Count; i++)
                    {
                        for (int j = i + 1; j < points.Count; j++)
                        {
                            double D = points[i].Distance2dTo(points[j]);
                            // The strict comparison keeps the first pair found on ties. If all
                            // points coincide, maxL stays 0 and both ends remain the default
                            // Point3d, the origin.
                            if (maxL < D)
                            {
                                maxL = D;
                                sPoint = points[i];
                                ePoint = points[j];
                            }
                        }
                    }
                    // The group's first line is reused and reshaped, so its layer and other
                    // properties carry over. UpgradeOpen and Erase act on the lines as database
                    // objects, so they must be opened from a database, within a transaction.
                    Line ln = shoulbMerge[0];
                    ln.UpgradeOpen();
                    ln.StartPoint = sPoint;
                    ln.EndPoint = ePoint;
                    ln.DowngradeOpen();
                    // Every other member of the group is erased, so the caller's list may
                    // afterwards hold erased lines.
                    for (int j = 1; j < shoulbMerge.Count; j++)
                    {
                        shoulbMerge[j].UpgradeOpen();
                        shoulbMerge[j].Erase();
                    }
                    merged.Add(ln);
                }
                // Only the local parameter is rebound, so the caller's list keeps its contents.
                lines = shoulbExclude;
            }
            return merged;
        }
        /// <summary>
        /// 合并斜率相同的直线
        /// </summary>
        /// <param name="lines"></param>
        /// <returns></returns>
        public static List<Line> Merge(this List<Line> lines, bool extendBoth)
        {
            // Unlike the overload above, a group of one line is returned unchanged, so every input
            // line that is not erased ends up in the result.
            List<Line> merged = new List<Line>();
            while (lines.Count > 0)
            {
                // lines[0] starts the merge group, so each pass shrinks the set, also when it has
                // zero length and so fails the tests below against itself.
                List<Line> shoulbMerge = new List<Line> { lines[0] };
                List<Line> shoulbExclude = new List<Line>();
                for (int i = 1; i < lines.Count; i++)
                {
                    Point3d l1StartPoint = lines[0].StartPoint;
                    Point3d l1EndPoint = lines[0].EndPoint;
                    Point3d l2StartPoint = lines[i].StartPoint;
                    Point3d l2EndPoint = lines[i].EndPoint;
                    if (MathTools.IsCollinear(l1StartPoint.X, l1StartPoint.Y, l1EndPoint.X, l1EndPoint.Y, l2StartPoint.X, l2StartPoint.Y, 0.001)
                        && MathTools.IsCollinear(l1StartPoint.X, l1StartPoint.Y, l1EndPoint.X, l1EndPoint.Y, l2EndPoint.X, l2EndPoint.Y, 0.001)
                        )
                    { 
                        // With extendBoth set, collinearity alone is enough, so lines merge even
                        // across gaps between them.
                        if(extendBoth){shoulbMerge.Add(lines[i]); }
                        else
                        {
                            double l1L = lines[0].Length;
                            double l2L = lines[i].Length;
                            Point3d l1MP = l1StartPoint.MidPointFrom(l1EndPoint);
                            Point3d l2MP = l2StartPoint.MidPointFrom(l2EndPoint);
                            // Otherwise the lines must overlap or touch: the distance between
                            // their midpoints must be below half their summed lengths, with 0.1%
                            // slack. Example on the X axis: (0,0)-(10,0) and (10,0)-(14,0) give 7
                            // < 7.007 and merge, while (11,0)-(14,0) gives 7.5 against 6.5065 and
                            // waits for a later pass.
                            if (Math.Pow(Math.Pow((l1MP.X - l2MP.X), 2) + Math.Pow((l1MP.Y - l2MP.Y), 2), 0.5) < (l1L + l2L) / 2 * 1.001)
                            {
                                shoulbMerge.Add(lines[i]);
                            }
                            else
                            { shoulbExclude.Add(lines[i]); }
                        }
                    }
                    else { shoulbExclude.Add(lines[i]); }
                }
                if (shoulbMerge.Count > 1)
                {
                    List<Point3d> points = new List<Point3d>();
                    for (int j = 0; j < shoulbMerge.Count; j++)
                    {
                        points.Add(shoulbMerge[j].StartPoint);
                        points.Add(shoulbMerge[j].EndPoint);
                    }
                    double maxL = 0; Point3d sPoint = new Point3d(); Point3d ePoint = new Point3d();
                    for (int i = 0; i < points.Count; i++)
                    {
                        for (int j = i + 1; j < points.Count; j++)
                        {
                            double D = points[i].Distance2dTo(points[j]);
                            if (maxL < D)
                            {
                                maxL = D;
                                sPoint = points[i];
                                ePoint = points[j];
                            }
                        }
                    }
                    // As in the overload above, the group's first line is reshaped in place and
                    // the others are erased.
                    Line ln = shoulbMerge[0];
                    ln.UpgradeOpen();
                    ln.StartPoint = sPoint;
                    ln.EndPoint = ePoint;
                    ln.DowngradeOpen();
                    for (int j = 1; j < shoulbMerge.Count; j++)
                    {
                        shoulbMerge[j].UpgradeOpen();
                        shoulbMerge[j].Erase();
                    }
                    merged.Add(ln);
                }
                else if (shoulbMerge.Count > 0) { merged.Add(shoulbMerge[0]); }
                lines = shoulbExclude;
            }
            return merged;
        }

        /// <summary>
        /// 旋转直线
        /// </summary>
        /// <param name="line"></param>
        /// <param name="angle"></param>
        /// <param name="centerPoint"></param>
        /// <returns></returns>
        public static Line RotateBy(this Line line, double angle, Point3d centerPoint)
        {
            // Both ends turn by angle radians about the Z axis through centerPoint, so a positive
            // angle turns counterclockwise in plan. The same line object is changed and returned,
            // so the call can be chained.
            Point3d point1 = line.StartPoint.RotateBy(angle, Vector3d.ZAxis, centerPoint);
            Point3d point2 = line.EndPoint.RotateBy(angle, Vector3d.ZAxis, centerPoint);
            line.StartPoint = point1;
            line.EndPoint = point2;
            return line;
        }
    }
}
