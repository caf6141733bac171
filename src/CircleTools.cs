/*
 * Builds circles on a given layer with the Z axis as normal, from a centre and radius or through
 * three points, and thins a list of circles by dropping near duplicates. None of the circles are
 * added to a database here.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Linq;

using ZwSoft.ZwCAD.DatabaseServices;
using ZwSoft.ZwCAD.Geometry;
using MathTools = ZW.NET.MathTools;
using PointTools = ZW.NET.PointTools;

namespace ZW.NET {
  public static class CircleTools {
    public static Circle AddCircle(string layer, Point3d center, double radius) {
      Circle circle = new Circle(center, Vector3d.ZAxis, radius) {
        Layer = layer
      };

      return circle;
    }

    public static void AddCircle(this List<Entity> ents, string layer, Point3d center, double radius) {
      ents.Add(AddCircle(layer, center, radius));
    }

    public static Circle AddCircle(string layer, Point3d point1, Point3d point2, Point3d point3) {
      // As ArcTools.AddArc, points that give no centre give an empty circle.
      if (!MathTools.GetCenterBy3Points(point1.X, point1.Y, point2.X, point2.Y, point3.X, point3.Y, out double x, out double y)) {
        return new Circle();
      }
      Point3d center = new Point3d(x, y, 0);
      // The radius is the 2D distance from point1, and the centre gets Z 0.
      double radius = PointTools.Distance2dTo(point1, center);

      return AddCircle(layer, center, radius);
    }

    /// <summary>
    /// Circles are sorted by diameter, and each round takes the smallest one left as reference.
    /// Every circle whose diameter, centre X and centre Y differ from it by less than 0.1% of its
    /// diameter forms a group, of which only the first is kept, and the rest go to the next round.
    /// Example: diameter 10 at (0,0) and 10.005 at (0.005,0) differ by 0.0005 relative, so one
    /// remains. A nonzero reference diameter matches itself, so then each round removes at least
    /// one circle.
    /// </summary>
    public static List<Circle> Merge(this List<Circle> circles) {
      List<Circle> res = new List<Circle>();
      circles = circles.OrderBy(c => c.Diameter).ToList();
      while (circles.Count > 0) {
        List<Circle> outCircles = new List<Circle>();
        List<Circle> inCircles = new List<Circle>();
        for (int i = 0; i < circles.Count; i++) {
          double diameter0 = circles[0].Diameter;
          double diameter1 = circles[i].Diameter;
          double x0 = circles[0].Center.X;
          double y0 = circles[0].Center.Y;
          double x1 = circles[i].Center.X;
          double y1 = circles[i].Center.Y;
          if (Math.Abs((diameter1 - diameter0) / diameter0) < 0.001 && Math.Abs((x1 - x0) / diameter0) < 0.001 && Math.Abs((y1 - y0) / diameter0) < 0.001) {
            outCircles.Add(circles[i]);
          } else {
            inCircles.Add(circles[i]);
          }
        }

        if (outCircles.Count > 0) {
          res.Add(outCircles[0]);
        }

        circles = inCircles;
      }

      return res;
    }
  }
}
