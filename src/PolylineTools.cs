using System.Collections.Generic;
using ZwSoft.ZwCAD.DatabaseServices;
using ZwSoft.ZwCAD.Geometry;

namespace ZW.NET
{
    public static class PolylineTools
    {
        /// <summary>
        /// 获取多段线顶点
        /// </summary>
        /// <param name="pline">多段线</param>
        /// <returns></returns>
        public static List<Point3d> Vertices(this Polyline pline)
        {
            // Vertices come in order. A closed polyline repeats its first vertex at the end, so
            // callers walking consecutive pairs also get the closing segment.
            List<Point3d> points = new List<Point3d>();
            for (int i = 0; i < pline.NumberOfVertices; i++)
            {
                points.Add(pline.GetPoint3dAt(i));
            }
            if (pline.Closed && points.Count > 0)
            {
                points.Add(points[0]);
            }
            return points;
        }

        /// <summary>
        /// 绘制矩形
        /// </summary>
        /// <param name="center">中心点</param>
        /// <param name="width">宽度(X方向)</param>
        /// <param name="height">高度(Y方向)</param>
        public static void AddRectangle(this List<Entity> ents, string layer, Point3d center, double width, double height)
        {
            // A closed polyline of four vertices, counter-clockwise from the lower left corner.
            Polyline pline = new Polyline();
            pline.AddVertexAt(0, new Point2d(center.X - width / 2, center.Y - height / 2), 0, 0, 0);
            pline.AddVertexAt(1, new Point2d(center.X + width / 2, center.Y - height / 2), 0, 0, 0);
            pline.AddVertexAt(2, new Point2d(center.X + width / 2, center.Y + height / 2), 0, 0, 0);
            pline.AddVertexAt(3, new Point2d(center.X - width / 2, center.Y + height / 2), 0, 0, 0);
            pline.Closed = true;
            pline.Layer = layer;
            ents.Add(pline);
        }
    }
}
