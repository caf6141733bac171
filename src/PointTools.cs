/*
 * Extension helpers on ZwCAD points for planar geometry: XY distance, midpoints, bounding extents,
 * 2D/3D conversion, direction vectors, polar offsets and tangent points from a point to a circle.
 * Most results ignore the Z coordinate or set it to 0; MidPointFrom is the exception. They
 * therefore suit work in the XY plane.
 */
using System;
using ZwSoft.ZwCAD.DatabaseServices;
using ZwSoft.ZwCAD.Geometry;

namespace ZW.NET
{
    public static class PointTools
    {
        /// <summary>
        /// 俩点之间的距离。
        /// </summary>
        /// <param name="point1">点1</param>
        /// <param name="point2">点2</param>
        /// <returns></returns>
        public static double Distance2dTo(this Point3d point1, Point3d point2)
        {
            // Z is ignored, so (0,0,0) and (3,4,9) are 5 apart.
            return Math.Pow(Math.Pow(point1.X - point2.X, 2) + Math.Pow(point1.Y - point2.Y, 2), 0.5);
        }
        /// <summary>
        /// 俩点中点
        /// </summary>
        /// <param name="point1">点1</param>
        /// <param name="point2">点2</param>
        /// <returns></returns>
        public static Point3d MidPointFrom(this Point3d point1, Point3d point2)
        {
            // Unlike the other helpers here, Z is averaged too.
            return new Point3d((point1.X + point2.X) / 2, (point1.Y + point2.Y) / 2, (point1.Z+point2.Z)/2);
        }
        /// <summary>
        /// 获取俩点组成的Extents3d
        /// </summary>
        /// <param name="point1">左下角点</param>
        /// <param name="point2">右上角点</param>
        /// <returns></returns>
        public static Extents3d GetExtents3d(this Point3d point1, Point3d point2)
        {
            double minX, minY,maxX,maxY;
            // The points may be given in either order, because each axis takes its own min and
            // max. Example: (5,1) and (2,4) give extents from (2,1) to (5,4), both at Z 0.
            if(point1.X < point2.X)
            {minX = point1.X;maxX = point2.X;}else { minX = point2.X;maxX = point1.X; }
            if (point1.Y < point2.Y)
            { minY = point1.Y; maxY = point2.Y; }
            else { minY = point2.Y; maxY = point1.Y; }
            return new Extents3d(new Point3d(minX, minY, 0), new Point3d(maxX, maxY, 0));
        }
        /// <summary>
        /// 二维点转成三维点
        /// </summary>
        /// <param name="point"></param>
        /// <returns></returns>
        public static Point3d ToPoint3d(this Point2d point)
        {
            return new Point3d(point.X, point.Y, 0);
        }
        /// <summary>
        /// 三维点转成二维点
        /// </summary>
        /// <param name="point"></param>
        /// <returns></returns>
        public static Point2d ToPoint2d(this Point3d point)
        {
            // Z is dropped, so converting back with ToPoint3d gives Z 0.
            return new Point2d(point.X, point.Y);
        }
        /// <summary>
        /// 获取向量
        /// </summary>
        /// <param name="point1"></param>
        /// <param name="point2"></param>
        /// <returns></returns>
        public static Vector3d VectorTo(this Point3d point1, Point3d point2)
        {
            // The vector runs from point1 to point2, with Z forced to 0.
            return new Vector3d(point2.X-point1.X,point2.Y-point1.Y,0);
        }
        
        /// <summary>
        /// 极坐标获得坐标
        /// </summary>
        /// <param name="point"></param>
        /// <param name="angle">弧度制</param>
        /// <param name="dist"></param>
        /// <returns></returns>
        public static Point3d PolarPoint(this Point3d point,double angle,double dist)
        {
            // angle is measured from the +X axis, and Z of point is dropped. Example: (1,1), angle
            // π/2 and dist 2 give (1,3).
            return new Point3d(point.X + dist * Math.Cos(angle), point.Y + dist * Math.Sin(angle),0);
        }
        /// <summary>
        /// 获取切点
        /// </summary>
        /// <param name="fromPoint"></param>
        /// <param name="center"></param>
        /// <param name="radius"></param>
        /// <returns></returns>
        public static Point3dCollection GetTangentPoints(this Point3d fromPoint, Point3d center, double radius)
        {
            Point3dCollection point3Ds = new Point3dCollection();
            double dis = Distance2dTo(fromPoint, center);
            // A point inside the circle, on it, or within 0.000001 outside it gets an empty
            // collection.
            if (dis < radius + 0.000001) { return point3Ds; }
            Vector2d vPC = new Vector2d(center.X - fromPoint.X, center.Y - fromPoint.Y);
            double Angle = vPC.Angle;
            // dis1 is the tangent length by Pythagoras, and sinA holds the angle asin(radius/dis)
            // between the centre line and each tangent. Example: from (0,0) to centre (2,0) with
            // radius 1, dis1 is √3 and the angle is 30°, giving (1.5,-0.866) first and (1.5,0.866)
            // second.
            double dis1 = Math.Sqrt(Math.Pow(dis, 2) - Math.Pow(radius, 2));
            double sinA = Math.Asin(radius/dis);
            Point3d point_1 = new Point3d(fromPoint.X + dis1 * Math.Cos(Angle - sinA), fromPoint.Y + dis1 * Math.Sin(Angle - sinA), 0);
            Point3d point_2 = new Point3d(fromPoint.X + dis1 * Math.Cos(Angle + sinA), fromPoint.Y + dis1 * Math.Sin(Angle + sinA), 0);
            point3Ds.Add(point_1);
            point3Ds.Add(point_2);
            return point3Ds;
        }
    }
}
