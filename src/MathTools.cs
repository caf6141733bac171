/*
 * Plain double arithmetic for 2D geometry: extremes of a list, overlap of two ranges, distances,
 * and tolerance tests for horizontal, vertical, collinear and right-angle configurations. It also
 * finds circle centres from three points, trapezoid measures and a B-spline basis value. Every
 * method is static and keeps no state, and points are passed as separate x and y values.
 * GetTangentCenterBy3Points builds on the right-angle test and GetAngleBy3Points. The tolerance
 * tests divide by a length, so their deviation is a ratio or a distance rather than a raw
 * difference.
 */
using System;
using ZwSoft.ZwCAD.Geometry;

namespace ZW.NET
{
    public static class MathTools
    {
        //获取n个数的最小值
        public static double Min(params double[] values)
        {
            // An empty array returns 0. Example: Min(3, -1, 2) starts at 3, meets -1 and returns
            // -1.
            if (values.Length > 0)
            {
                double min = values[0];
                for (int i = 0; i < values.Length; i++)
                {
                    if (min > values[i])
                    {
                        min = values[i];
                    }
                }
                return min;
            }
            return 0;
        }

        //获取n个数的最大值
        public static double Max(params double[] values)
        {
            // An empty array returns 0; Max(3, -1, 2) returns 3.
            if (values.Length > 0)
            {
                double max = values[0];
                for (int i = 0; i < values.Length; i++)
                {
                    if (max < values[i])
                    {
                        max = values[i];
                    }
                }
                return max;
            }
            return 0;
        }

        //线(a,b)与(c,d)是否有交集 a<=b c<=d
        public static double[] GetIntersection(double a, double b, double c, double d)
        {
            double[] iset = new double[2];
            // Disjoint ranges return {0, 0}. Otherwise the overlap runs from the larger start to
            // the smaller end. Example: (1,5) and (3,8) give {3, 5}, and ranges that only touch,
            // (1,3) and (3,5), give {3, 3}.
            if (a > d)
            {
                return iset;
            }
            else if (b < c)
            {
                return iset;
            }
            else
            {
                if (a >= c)
                {
                    if (b >= d)
                    {
                        iset[0] = a; iset[1] = d;
                    }
                    else
                    {
                        iset[0] = a; iset[1] = b;
                    }
                }
                else
                {
                    if (b >= d)
                    {
                        iset[0] = c; iset[1] = d;
                    }
                    else
                    {
                        iset[0] = c; iset[1] = b;
                    }
                }
                return iset;
            }
        }

        //获取两点之间的距离
        public static double GetDistance(double x1, double y1, double x2, double y2)
        {
            // Euclidean distance; (0,0) to (3,4) gives 5.
            return Math.Pow(Math.Pow(x1 - x2, 2) + Math.Pow(y1 - y2, 2), 0.5);
        }

        //获取点到直线的距离
        public static double GetDistance(double x1, double y1, double x2, double y2, double x3, double y3)
        {
            double A = 0;
            double B = 0;
            double C = 0;
            // The line through P1 and P2 is written as Ax + By + C = 0, and P3's distance is |Ax3
            // + By3 + C| / sqrt(A² + B²). Example: P1(0,0), P2(2,0), P3(1,3) give A 0, B -2, C 0
            // and distance 3. Coincident P1 and P2 give 0/0, which is NaN.
            A = y2 - y1;
            B = x1 - x2;
            C = x2 * y1 - x1 * y2;
            return Math.Abs((A * x3 + B * y3 + C) / Math.Pow(Math.Pow(A, 2) + Math.Pow(B, 2), 0.5));
        }

        //判断两点是否水平
        public static bool IsHorizontal(double x1, double y1, double x2, double y2, double deviation)
        {
            double d = Math.Pow(Math.Pow(x1 - x2, 2) + Math.Pow(y1 - y2, 2), 0.5);
            if (d > 0)
            {
                // Compares the sine of the segment's angle to the x axis with deviation. Example:
                // (0,0) to (10,0.05) gives about 0.005, so a deviation of 0.01 returns true.
                // Coincident points return false.
                if (Math.Abs(y1 - y2) / d < deviation)
                {
                    return true;
                }
                return false;
            }
            else
            {
                return false;
            }
        }

        //判断两点是否垂直
        public static bool IsVertical(double x1, double y1, double x2, double y2, double deviation)
        {
            double d = Math.Pow(Math.Pow(x1 - x2, 2) + Math.Pow(y1 - y2, 2), 0.5);
            if (d > 0)
            {

                // Same test using the x difference, that is, the cosine of that angle; coincident
                // points return false.
                if (Math.Abs(x1 - x2) / d < deviation)
                {
                    return true;
                }
                return false;
            }
            return false;
        }

        //判断三点是否共一条线
        public static bool IsCollinear(double x1, double y1, double x2, double y2, double x3, double y3, double deviation)
        {
            double l1 = Math.Pow(Math.Pow(x1 - x2, 2) + Math.Pow(y1 - y2, 2), 0.5);
            double l2 = Math.Pow(Math.Pow(x1 - x3, 2) + Math.Pow(y1 - y3, 2), 0.5);
            double l3 = Math.Pow(Math.Pow(x2 - x3, 2) + Math.Pow(y2 - y3, 2), 0.5);
            double l = Math.Max(Math.Max(l1, l2), l3);
            // The cross product is twice the triangle's area, so dividing by the longest side
            // gives the height to that side and deviation acts as a distance. Example: (0,0),
            // (10,0), (5,0.1) give 1 / 10 = 0.1. If all three points coincide, 0/0 is NaN and the
            // result is false.
            if (Math.Abs((x3 - x1) * (y2 - y1) - (x2 - x1) * (y3 - y1)) / l < deviation)
            {
                return true;
            }
            return false;
        }

        //判断三点连线是否垂直
        public static bool IsVertical(double x1, double y1, double x2, double y2, double x3, double y3, double deviation)
        {
            double l1 = Math.Pow(Math.Pow(x1 - x2, 2) + Math.Pow(y1 - y2, 2), 0.5);
            double l2 = Math.Pow(Math.Pow(x2 - x3, 2) + Math.Pow(y2 - y3, 2), 0.5);
            double l3 = Math.Pow(Math.Pow(x1 - x3, 2) + Math.Pow(y1 - y3, 2), 0.5);
            // Example: P1(0,1), P2(0,0), P3(1,0) give l1 = l2 = 1 and l3 = √2, so the tested root
            // is 0 and the result is true.
            double l = Math.Max(Math.Max(l1, l2), l3);
            // l3² − l1² − l2² is zero when the angle at P2 is a right angle; it is positive for an
            // obtuse angle and negative for an acute one, so its size is tested.
            if (Math.Pow(Math.Abs(Math.Pow(l3, 2) - Math.Pow(l1, 2) - Math.Pow(l2, 2)), 0.5) / l < deviation)
            {
                return true;
            }
            return false;
        }

        //通过三点计算圆心,不重合,不共线返回true,否则返回false
        public static bool GetCenterBy3Points(double x1, double y1, double x2, double y2, double x3, double y3, out double x, out double y)
        {
            //判断是否共线
            x = 0;
            y = 0;
            // Collinearity is tested on the raw cross product against a fixed 0.000001, not scaled
            // by length. Otherwise x and y are the circumcentre, equally far from all three
            // points. Example: (1,0), (0,1), (-1,0) give (0,0).
            if (Math.Abs((x3 - x1) * (y2 - y1) - (x2 - x1) * (y3 - y1)) < 0.000001)
            {
                return false;
            }
            x = ((y2 - y1) * (y3 * y3 - y1 * y1 + x3 * x3 - x1 * x1) - (y3 - y1) * (y2 * y2 - y1 * y1 + x2 * x2 - x1 * x1)) / (2 * (x3 - x1) * (y2 - y1) - 2 * ((x2 - x1) * (y3 - y1)));
            y = ((x2 - x1) * (x3 * x3 - x1 * x1 + y3 * y3 - y1 * y1) - (x3 - x1) * (x2 * x2 - x1 * x1 + y2 * y2 - y1 * y1)) / (2 * (y3 - y1) * (x2 - x1) - 2 * ((y2 - y1) * (x3 - x1)));
            return true;
        }

        //通过三点计算圆心,不重合,不共线返回true,否则返回false
        public static bool GetTangentCenterBy3Points(double x1, double y1, double x2, double y2, double x3, double y3, out double x, out double y)
        {
            x = 0;
            y = 0;
            //判断是否垂直，防止分母为0
            if (IsVertical(x1, y1, x2, y2, x3, y3, 0.000001))
            {
                return false;
            }
            // The result lies on the line through P2 and P1 at distance |P2P3| / (2 cos θ) from
            // P2, where θ is the angle at P2, so it is equally far from P2 and P3. Example:
            // P1(4,0), P2(0,0), P3(2,2) give θ 45°, distance 2 and point (2,0). An obtuse θ makes
            // the distance negative and puts the point on the side of P2 away from P1.
            double dis12 = Math.Pow(Math.Pow(x1 - x2, 2) + Math.Pow(y1 - y2, 2), 0.5);
            double dis23 = Math.Pow(Math.Pow(x2 - x3, 2) + Math.Pow(y2 - y3, 2), 0.5);
            double angle = GetAngleBy3Points(x1, y1, x2, y2, x3, y3);
            double dis = dis23 / (2 * Math.Cos(angle));
            x = x2 + (x1 - x2) * dis / dis12;
            y = y2 + (y1 - y2) * dis / dis12;
            return true;
        }

        //通过三点计算夹角，返回角度值
        public static double GetAngleBy3Points(double x1, double y1, double x2, double y2, double x3, double y3)
        {
            double l1 = Math.Pow(Math.Pow(x1 - x2, 2) + Math.Pow(y1 - y2, 2), 0.5);
            double l2 = Math.Pow(Math.Pow(x2 - x3, 2) + Math.Pow(y2 - y3, 2), 0.5);
            double l3 = Math.Pow(Math.Pow(x1 - x3, 2) + Math.Pow(y1 - y3, 2), 0.5);
            // Law of cosines for the angle at P2, returned in radians as Math.Acos gives it.
            // Example: P1(1,0), P2(0,0), P3(0,1) give π/2.
            return Math.Acos((Math.Pow(l1, 2) + Math.Pow(l2, 2) - Math.Pow(l3, 2)) / (2 * l1 * l2));
        }

        //获取镜像对称点
        public static void GetMirrorPoint(double x1, double y1, double x2, double y2, double x3, double y3, out double x, out double y)
        {
            x = 0;
            y = 0;
            // Reflects P3 across the line through P1 and P2 when that line is exactly vertical or
            // horizontal; for any other line both outputs stay 0.
            if (x1 == x2)
            {
                x = 2 * x1 - x3;
                y = y3;
                return;
            }
            if (y1 == y2)
            {
                x = x3;
                y = 2 * y1 - y3;
                return;
            }
        }

        //求切线偏移的长度
        public static double GetParallelLineOffest(double height, double width, double distance)
        {
            double result = 0;
            double b = 0;
            double c = 0;
            b = Math.Pow(distance, 2) / Math.Pow(width, 2) - 1;//未知项
            c = -2 * height * Math.Pow(distance, 2) / Math.Pow(width, 2);//未知项
            //y=x*x/(2*P)切线是:y=height+cx+d;
            //切线乘2得:2y=2height+2cx+2d;
            //从而可得:c*c*x*x+(2cd-x)x+d*d-2P*height=0; 
            double d = (Math.Pow(distance, 2) * Math.Pow(height, 2) / Math.Pow(width, 2) + Math.Pow(distance, 2));//未知项
            // Solves b·x² + c·x + d = 0, taking the plus-sign root when it is positive and the
            // minus-sign root otherwise. A negative discriminant makes the result NaN, and
            // distance equal to width makes b zero.
            if ((-c + Math.Pow(Math.Pow(c, 2) - 4 * b * d, 0.5)) / (2 * b) > 0)
            {
                result = (-c + Math.Pow(Math.Pow(c, 2) - 4 * b * d, 0.5)) / (2 * b);
            }
            else
            {
                result = (-c - Math.Pow(Math.Pow(c, 2) - 4 * b * d, 0.5)) / (2 * b);
            }
            return result;
        }

        public static double TrapezoidBottom(double upWidth, double downWidth, double totalHeight, double height, double offset)
        {
            // l is the length of the slanted side. The width at depth height grows linearly from
            // upWidth, and offset·l/totalHeight is the horizontal shift of a side moved offset
            // perpendicular to itself. Example: upWidth 2, downWidth 6, totalHeight 4, height 2,
            // offset 0 give 2 + 2·1 = 4.
            double l = Math.Pow(Math.Pow(totalHeight, 2) + Math.Pow((downWidth - upWidth) / 2, 2), 0.5);
            double halfUpWidth = height * (downWidth - upWidth) / (2 * totalHeight);
            return upWidth + 2 * halfUpWidth + 2 * (offset * l / totalHeight);
        }

        //求梯形对角线长度
        public static double TrapzoidDiagonal(double upWidth, double downWidth, double totalHeight, double offset)
        {
            // Example: upWidth 2, downWidth 4, totalHeight 4, offset 0 give sqrt(9 + 16) = 5.
            return Math.Pow(Math.Pow(upWidth / 2 + downWidth / 2, 2) + Math.Pow(totalHeight, 2) - Math.Pow(offset, 2), 0.5);
        }

        //Nurbs
        public static double NurbsBase(int i, int k, double u, double[] nodeVectors)
        {
            //当k==0时
            if (k == 0)
            {
                if (u >= nodeVectors[i] && u < nodeVectors[i + 1])
                {
                    return 1;
                }
                return 0;
            }
            // Recursion on the degree k. A zero-width span would give 0/0, so its denominator
            // becomes 1, and because the lower-degree value it multiplies is 0 there, that term
            // drops out. nodeVectors needs at least i + k + 2 entries. Example: knots {0,1,2}, i
            // 0, k 1, u 0.5 give 0.5·1 + 1.5·0 = 0.5.
            double d = nodeVectors[i + k] - nodeVectors[i];
            double e = nodeVectors[i + k + 1] - nodeVectors[i + 1];
            if (d == 0)
            {
                d = 1;
            }
            if (e == 0)
            {
                e = 1;
            }
            return (u - nodeVectors[i]) / d * NurbsBase(i, k - 1, u, nodeVectors) + (nodeVectors[i + k + 1] - u) / e * NurbsBase(i + 1, k - 1, u, nodeVectors);
        }
    }
}
