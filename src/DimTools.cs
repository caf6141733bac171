/*
 * Builds ZwCAD dimension entities (aligned, rotated, radial and diametric) and puts each one on
 * the layer named DIM. The returning factory methods only create and set up an entity; they never
 * add it to a drawing. The extension overloads call those factories and append the result to a
 * List<Entity> or List<Dimension>. Some overloads first set a text override, decimal precision, a
 * text position or a transform, and only then add the finished dimension to the list.
 */
using System.Collections.Generic;
using ZwSoft.ZwCAD.Geometry;
using ZwSoft.ZwCAD.DatabaseServices;

namespace ZW.NET
{
    /// <summary>
    /// 标注工具
    /// </summary>
    public static class DimTools
    {
        /// <summary>
        /// 添加对齐标注
        /// </summary>
        public static void AddDimAligned(this List<Entity> ents, Point3d startPoint, Point3d endPoint, Point3d textPoint)
        {
            // The List<Entity> overloads take no matrix, so these dimensions keep the coordinates
            // exactly as given.
            ents.Add(AddDimAligned(startPoint, endPoint, textPoint));
        }

        /// <summary>
        /// 添测量量标注
        /// </summary>
        public static void AddDimRotated(this List<Entity> ents, Point3d startPoint, Point3d endPoint, Point3d textPoint, double rotation)
        {
            ents.Add(AddDimRotated(startPoint, endPoint, textPoint, rotation));
        }

        /// <summary>
        /// 添测量量标注(偏移文字位置)
        /// </summary>
        public static void AddDimRotated(this List<Entity> ents, Point3d startPoint, Point3d endPoint, Point3d textPoint1, Point3d textPoint2, double rotation)
        {
            // The base factory still sets the measured points and the rotation, and textPoint1
            // places the dimension line; textPoint2 only moves the text.
            var dim = AddDimRotated(startPoint, endPoint, textPoint1, rotation);
            //偏移文字位置
            dim.UsingDefaultTextPosition = false;
            // Turning off the default position first lets textPoint2 take effect, instead of the
            // text being placed from the dimension line.
            dim.TextPosition = textPoint2;
            ents.Add(dim);
        }

        /// <summary>
        /// 添测量量标注(增加文字前缀和后缀)
        /// </summary>
        public static void AddDimRotated(this List<Entity> ents, Point3d startPoint, Point3d endPoint, Point3d textPoint, double rotation, string prefix, string suffix)
        {
            var dim = AddDimRotated(startPoint, endPoint, textPoint, rotation);
            // "<>" stands for the measured value, so a prefix of "L=" and a suffix of "mm" on a
            // length of 120 show L=120mm. An empty prefix and suffix leave just the measurement.
            dim.DimensionText = prefix + "<>" + suffix;
            ents.Add(dim);
        }

        /// <summary>
        /// 添加对齐标注
        /// </summary>
        public static AlignedDimension AddDimAligned(Point3d startPoint, Point3d endPoint, Point3d textPoint)
        {
            // An aligned dimension measures the true distance between the two points, so (0,0,0)
            // and (3,4,0) give 5. Its dimension line runs parallel to them and passes through
            // textPoint.
            AlignedDimension ad = new AlignedDimension();
            ad.Layer = "DIM";
            ad.XLine1Point = startPoint;
            ad.XLine2Point = endPoint;
            ad.DimLinePoint = textPoint;
            return ad;
        }

        /// <summary>
        /// 添加对齐标注
        /// </summary>
        public static void AddDimAligned(this List<Dimension> dims, Point3d startPoint, Point3d endPoint, Point3d textPoint)
        {
            dims.Add(AddDimAligned(startPoint, endPoint, textPoint));
        }

        /// <summary>
        /// 添加对齐标注
        /// </summary>
        public static void AddDimAligned(this List<Dimension> dims, Point3d startPoint, Point3d endPoint, Point3d textPoint, Matrix3d mt)
        {
            var dim = AddDimAligned(startPoint, endPoint, textPoint);
            // The transform runs after the points are set, so the points are given in local
            // coordinates and mt carries them into place. A translation by (10,0,0) moves a
            // startPoint of (0,0,0) to (10,0,0).
            dim.TransformBy(mt);
            dims.Add(dim);
        }

        /// <summary>
        /// 添加测量量标注
        /// </summary>
        public static RotatedDimension AddDimRotated(Point3d startPoint, Point3d endPoint, Point3d textPoint, double rotation)
        {

            // Only the distance projected onto the rotation direction is measured. For (0,0,0) to
            // (3,4,0), a rotation of 0 shows 3 and a rotation of π/2 shows 4.
            RotatedDimension rd = new RotatedDimension();
            rd.Layer = "DIM";
            rd.Rotation = rotation; //旋转角，相对x轴的弧度数  
            rd.XLine1Point = startPoint;
            rd.XLine2Point = endPoint;
            rd.DimLinePoint = textPoint;
            return rd;
        }

        /// <summary>
        /// 添加测量量标注
        /// </summary>
        public static void AddDimRotated(this List<Dimension> dims, Point3d startPoint, Point3d endPoint, Point3d textPoint, double rotation)
        {
            dims.Add(AddDimRotated(startPoint, endPoint, textPoint, rotation));
        }

        /// <summary>
        /// 添加测量量标注
        /// </summary>
        public static void AddDimRotated(this List<Dimension> dims, Point3d startPoint, Point3d endPoint, Point3d textPoint, double rotation, Matrix3d mt)
        {
            var dim = AddDimRotated(startPoint, endPoint, textPoint, rotation);
            dim.TransformBy(mt);
            dims.Add(dim);
        }

        /// <summary>
        /// 添加测量量标注
        /// </summary>
        public static void AddDimRotated(this List<Dimension> dims, Point3d startPoint, Point3d endPoint, Point3d textPoint, double rotation, int dimdec)
        {
            var dim = AddDimRotated(startPoint, endPoint, textPoint, rotation);
            // Dimdec sets the decimal places of the shown measurement on this dimension, so a
            // value of 2 shows 12.3456 as 12.35.
            dim.Dimdec = dimdec;
            dims.Add(dim);
        }

        /// <summary>
        /// 添加测量量标注
        /// </summary>
        public static void AddDimRotated(this List<Dimension> dims, Point3d startPoint, Point3d endPoint, Point3d textPoint, double rotation, string prefix, string suffix)
        {
            var dim = AddDimRotated(startPoint, endPoint, textPoint, rotation);
            dim.DimensionText = prefix + "<>" + suffix;
            dims.Add(dim);
        }

        /// <summary>
        /// 添加测量量标注
        /// </summary>
        public static void AddDimRotated(this List<Dimension> dims, Point3d startPoint, Point3d endPoint, Point3d textPoint, double rotation, string prefix, string suffix, Matrix3d mt)
        {
            var dim = AddDimRotated(startPoint, endPoint, textPoint, rotation);
            dim.DimensionText = prefix + "<>" + suffix;
            // The text override is set before the transform, and both are applied before the
            // dimension reaches the list, so the list only ever holds it fully set up.
            dim.TransformBy(mt);
            dims.Add(dim);
        }

        /// <summary>
        /// 添加测量半径标注
        /// </summary>
        public static RadialDimension AddDimRadial(Point3d center, Point3d chordPoint)
        {
            RadialDimension radDim = new RadialDimension();
            radDim.Layer = "DIM";
            // The radius is the distance from center to chordPoint, so (0,0,0) and (3,4,0) give 5.
            radDim.Center = center;
            radDim.ChordPoint = chordPoint;
            return radDim;
        }

        /// <summary>
        /// 添加测量半径标注
        /// </summary>
        public static void AddDimRadial(this List<Dimension> dims, Point3d center, Point3d chordPoint)
        {
            dims.Add(AddDimRadial(center, chordPoint));
        }

        /// <summary>
        /// 添加测量半径标注
        /// </summary>
        public static void AddDimRadial(this List<Dimension> dims, Point3d center, Point3d chordPoint, Matrix3d mt)
        {
            var dim = AddDimRadial(center, chordPoint);
            dim.TransformBy(mt);
            dims.Add(dim);
        }

        /// <summary>
        /// 添加测量直径标注
        /// </summary>
        public static DiametricDimension AddDimDiametric(Point3d chordPoint, Point3d farChordPoint)
        {
            DiametricDimension diaDim = new DiametricDimension();
            diaDim.Layer = "DIM";
            // The two points are opposite ends of a diameter, so their distance is the shown
            // value: (0,0,0) and (10,0,0) give 10.
            diaDim.ChordPoint = chordPoint;//弧线上的一点  
            diaDim.FarChordPoint = farChordPoint;
            return diaDim;
        }

        /// <summary>
        /// 添加测量直径标注
        /// </summary>
        public static void AddDimDiametric(this List<Dimension> dims, Point3d chordPoint, Point3d farChordPoint)
        {
            dims.Add(AddDimDiametric(chordPoint, farChordPoint));
        }

        /// <summary>
        /// 添加测量直径标注
        /// </summary>
        public static void AddDimDiametric(this List<Dimension> dims, Point3d chordPoint, Point3d farChordPoint, Matrix3d mt)
        {
            var dim = AddDimDiametric(chordPoint, farChordPoint);
            dim.TransformBy(mt);
            dims.Add(dim);
        }

        /// <summary>
        /// 添加测量直径标注
        /// </summary>
        public static void AddDimDiametric(this List<Dimension> dims, Point3d chordPoint, Point3d farChordPoint, int dimdec, Matrix3d mt)
        {
            var dim = AddDimDiametric(chordPoint, farChordPoint);
            // The diameter is measured from the transformed points, so a matrix that scales by 2
            // doubles the shown value; dimdec only controls how that value is rounded.
            dim.Dimdec = dimdec;
            dim.TransformBy(mt);
            dims.Add(dim);
        }

    }
}
