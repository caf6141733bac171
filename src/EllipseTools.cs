using System;
using System.Collections.Generic;
using ZwSoft.ZwCAD.Geometry;
using ZwSoft.ZwCAD.DatabaseServices;

namespace ZW.NET
{
    public static class EllipseTools
    {
        public static Ellipse AddEllipse(string layer, Point3d center, double length, double width)
        {
            Vector3d normal = Vector3d.ZAxis;
            // The major axis lies along X with half the absolute length, so a length of 10 gives a
            // vector (5,0,0); a width bigger than the length puts it along Y with half the width.
            bool tall = Math.Abs(width) > Math.Abs(length);
            Vector3d majorAxis = tall ? new Vector3d(0, Math.Abs(width / 2), 0) : new Vector3d(Math.Abs(length / 2), 0, 0);
            // With a length of 10 and a width of 4 the ratio is 0.4, and so it is with a length of 4
            // and a width of 10. A length of zero divides by zero.
            double radiusRatio = tall ? Math.Abs(length / width) : Math.Abs(width / length);
            Ellipse ellipse = new Ellipse(
              center, normal, majorAxis, radiusRatio, 0, 2 * Math.PI);
            ellipse.Layer = layer;
            return ellipse;

        }

        public static void AddEllipse(this List<Entity> ents, string layer, Point3d center, double length, double width)
        {
            ents.Add(AddEllipse(layer, center, length, width));
        }


    }
}
