/*
 * Builds Arc entities on a given layer, either from a centre, radius and angles or through three
 * points, without adding them to any database. The list overloads append the new arc to a
 * List<Entity>, and one of them first applies a transformation matrix, so its centre and angles
 * are given in the local frame that the matrix maps into place.
 */
using System.Collections.Generic;
using ZwSoft.ZwCAD.DatabaseServices;
using ZwSoft.ZwCAD.Geometry;
using MathTools = ZW.NET.MathTools;
using PointTools = ZW.NET.PointTools;

namespace ZW.NET {
  public static class ArcTools {

    public static Arc AddArc(string layer, Point3d center, double radius, double startAngle, double endAngle) {
      Arc arc = new Arc(center, radius, startAngle, endAngle) {
        Layer = layer
      };
      return arc;
    }

    public static void AddArc(this List<Entity> ents, string layer, Point3d center, double radius, double startAngle, double endAngle) {
      ents.Add(AddArc(layer, center, radius, startAngle, endAngle));
    }

    public static void AddArc(this List<Entity> ents, string layer, Point3d center, double radius, double startAngle, double endAngle, Matrix3d mt) {
      Arc arc = AddArc(layer, center, radius, startAngle, endAngle);
      arc.TransformBy(mt);
      ents.Add(arc);
    }

    /// <summary>
    /// The centre comes from the X and Y of the three points and gets Z 0, and the radius is the 2D
    /// distance to startPoint. If no centre is found, a default Arc with no layer set is returned.
    /// </summary>
    public static Arc AddArc(string layer, Point3d startPoint, Point3d onPoint, Point3d endPoint) {
      Arc arc = new Arc();
      if (!MathTools.GetCenterBy3Points(startPoint.X, startPoint.Y, onPoint.X, onPoint.Y, endPoint.X, endPoint.Y,
        out double xCenter, out double yCenter)) {
        return arc;
      }

      Point3d center = new Point3d(xCenter, yCenter, 0);
      double radius = PointTools.Distance2dTo(center, startPoint);
      double startAngle = new Vector2d(startPoint.X - center.X, startPoint.Y - center.Y).Angle;
      double endAngle = new Vector2d(endPoint.X - center.X, endPoint.Y - center.Y).Angle;
      double onAngle = new Vector2d(onPoint.X - center.X, onPoint.Y - center.Y).Angle;

      // An arc runs counterclockwise from start to end angle, so the angles are sorted, then
      // swapped back if onPoint's angle lies outside that span. Example: angles 0 and π/2 with
      // onPoint at π give start π/2 and end 0, an arc through π.
      if (startAngle > endAngle) {
        double temp = startAngle;
        startAngle = endAngle;
        endAngle = temp;
      }

      if (onAngle < startAngle || onAngle > endAngle) {
        double temp = startAngle;
        startAngle = endAngle;
        endAngle = temp;
      }

      arc = new Arc(center, radius, startAngle, endAngle) {
        Layer = layer
      };

      return arc;
    }

    public static void AddArc(this List<Entity> ents, string layer, Point3d startPoint, Point3d onPoint, Point3d endPoint) {

      ents.Add(AddArc(layer, startPoint, onPoint, endPoint));
    }

  }
}
