/*
 * Finds rectangular drawing borders in a ZwCAD drawing and plots a chosen window to a file.
 * GetFrame collects the ids of the current space or of a selection and gathers near-horizontal and
 * near-vertical segments from lines, polylines and nested block references, mapped to
 * current-space coordinates. It then repeatedly pairs two equal horizontal segments with two
 * vertical ones to form rectangles. Small rectangles are dropped, and the rest are shifted by the
 * TARGET system variable, merged by MergeFrame where they overlap, and ordered by SortFrame into
 * rows from top to bottom and left to right. PrintFrame plots one such extents through a plot
 * engine the caller supplies, and GetSymbol reads one attribute from a title block reference.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ZwSoft.ZwCAD.DatabaseServices;
using ZwSoft.ZwCAD.Geometry;
using ZwSoft.ZwCAD.PlottingServices;
using ZwSoft.ZwCAD.ApplicationServices;
using ZwSoft.ZwCAD.EditorInput;

namespace ZW.NET
{
    public static class PlotTools
    {
        /// <summary>
        /// ZwPlotEngine打印范围内的图片
        /// </summary>
        /// <param name="plotEngine"></param>
        /// <param name="device"></param>
        /// <param name="media"></param>
        /// <param name="ext"></param>
        /// <param name="degree"></param>
        /// <param name="fileName"></param>
        public static void PrintFrame(PlotEngine plotEngine, string device, string media, Extents2d ext, PlotRotation degree, string fileName)
        {
            // The true argument makes these model-space plot settings; they reach the plot only
            // through PlotInfo.OverrideSettings below and are not written to the layout.
            PlotSettings settings = new PlotSettings(true);
            PlotSettingsValidator pSetValidator = PlotSettingsValidator.Current;

            // The media list read below depends on the configuration, so the device has to be set
            // before it.
            pSetValidator.SetPlotConfigurationName(settings, device, null);
            pSetValidator.SetPlotType(settings, PlotType.Extents);
            // The window area is set before the plot type becomes Window, so an area is already in
            // place when Window is selected.
            pSetValidator.SetPlotWindowArea(settings, ext);
            pSetValidator.SetPlotType(settings, PlotType.Window);
            // The requested media is compared with the localized display name of each canonical
            // name, and the first match sets the canonical name. If nothing matches, the media
            // setting is left as it is.
            var medias = pSetValidator.GetCanonicalMediaNameList(settings);
            foreach (string mediaName in medias)
            {
                if (media == pSetValidator.GetLocaleMediaName(settings, mediaName))
                {
                    pSetValidator.SetCanonicalMediaName(settings, mediaName);
                    break;
                }
            }
            pSetValidator.SetPlotRotation(settings, degree);
            pSetValidator.SetPlotCentered(settings, true);
            pSetValidator.SetUseStandardScale(settings, true);
            pSetValidator.SetStdScaleType(settings, StdScaleType.ScaleToFit);
            pSetValidator.SetCurrentStyleSheet(settings, "monochrome.ctb");

            LayoutManager manager = LayoutManager.Current;
            ObjectId id = manager.GetLayoutId(manager.CurrentLayout);
            PlotInfo plotInfo1 = new PlotInfo();
            plotInfo1.Layout = id;
            plotInfo1.OverrideSettings = settings;

            // With MatchEnabled the validator may pick a matching media when the requested one is
            // not available as is. Validate runs before BeginDocument, which takes the validated
            // PlotInfo.
            PlotInfoValidator plotInfoValidator = new PlotInfoValidator();
            plotInfoValidator.MediaMatchingPolicy = MatchingPolicy.MatchEnabled;
            plotInfoValidator.Validate(plotInfo1);

            // Plots one copy straight to fileName, because plotToFile is true.
            plotEngine.BeginDocument(plotInfo1, "", null, 1, true, fileName);
            PlotPageInfo pageInfo = new PlotPageInfo();
            // The begin and end calls nest as document, page and graphics, then close in reverse.
            // Only one page is made, and neither BeginPlot nor EndPlot is called, so any such
            // calls on plotEngine happen outside this method.
            plotEngine.BeginPage(pageInfo, plotInfo1, true, null);
            plotEngine.BeginGenerateGraphics(null);
            plotEngine.EndGenerateGraphics(null);
            plotEngine.EndPage(null);
            plotEngine.EndDocument(null);
        }

        /// <summary>
        /// 获取模型空间的图片边框
        /// </summary>
        /// <param name="db"></param>
        /// <returns></returns>
        public static List<Extents2d> GetFrame(this Database db)
        {
            List<Extents2d> exts = new List<Extents2d>();
            ObjectIdCollection idCollection = new ObjectIdCollection();

            using (Transaction trans = db.TransactionManager.StartTransaction())
            {
                ZwSoft.ZwCAD.DatabaseServices.BlockTableRecord curSpace = trans.GetObject(db.CurrentSpaceId, OpenMode.ForRead, false) as ZwSoft.ZwCAD.DatabaseServices.BlockTableRecord;
                foreach (ObjectId id in curSpace)
                {
                    idCollection.Add(id);
                }

                // The current space is only read to list its ids. The collection overload does the
                // work and opens its own transaction inside this one.
                exts = GetFrame(db, idCollection);

                trans.Commit();
            }

            return exts;
        }

        /// <summary>
        /// 获取所有图片边框
        /// </summary>
        /// <param name="db"></param>
        /// <param name="ss"></param>
        /// <returns></returns>
        public static List<Extents2d> GetFrame(this Database db, SelectionSet ss)
        {
            // Copies each selected object's id, so a selection takes the same path as a full-space
            // scan.
            ObjectIdCollection idCollection = new ObjectIdCollection();
            for (int i = 0; i < ss.Count; i++)
            {
                idCollection.Add(ss[i].ObjectId);
            }

            return GetFrame(db, idCollection);
        }

        /// <summary>
        /// 获取所有图片边框
        /// </summary>
        /// <param name="db"></param>
        /// <param name="ids"></param>
        /// <returns></returns>
        public static List<Extents2d> GetFrame(this Database db, ObjectIdCollection ids)
        {
            List<Extents2d> exts = new List<Extents2d>();
            // entities holds block references that wait to be expanded one nesting level at a
            // time. hLines and vLines collect candidate border edges in current-space coordinates.
            List<Entity_Item> entities = new List<Entity_Item>();
            List<Entity> selectedEntities = new List<Entity>();
            List<Line_Item> hLines = new List<Line_Item>();//横线列表
            List<Line_Item> vLines = new List<Line_Item>();//竖线列表

            // TARGET is read once here, and the borders kept at the end are shifted by it, so
            // results are relative to this point.
            Point3d point = (Point3d)Application.GetSystemVariable("TARGET");

            using (Transaction trans = db.TransactionManager.StartTransaction())
            {
                foreach (ObjectId id in ids)
                {
                    Entity e = trans.GetObject(id, OpenMode.ForRead) as Entity;
                    // Each id passed in is highlighted on screen as it is read.
                    e.Highlight();
                    selectedEntities.Add(e);
                    // Types are compared exactly with GetType, so only objects whose runtime type
                    // is BlockReference, Line or Polyline count; derived types and other curves
                    // are skipped.
                    if (e.GetType() == typeof(BlockReference))
                    {
                        Entity_Item item;
                        item.Entity = e;
                        // Top-level references start with the identity matrix. Their own
                        // BlockTransform is applied when their contents are read in the expansion
                        // loop.
                        item.Matrix3d = Matrix3d.Identity;
                        entities.Add(item);
                    }
                    if (e.GetType() == typeof(Line))
                    {
                        Line line = e as Line;
                        Point3d startPoint = line.StartPoint;
                        Point3d endPoint = line.EndPoint;
                        // The horizontal and vertical tests are separate ifs, so a segment that
                        // passes both goes into both lists. Segments of zero length are removed
                        // before matching.
                        if (MathTools.IsHorizontal(startPoint.X, startPoint.Y, endPoint.X, endPoint.Y, 0.01))
                        {
                            Line_Item line_item;
                            // Ordering by X makes StartPoint the left end, which the matching step
                            // relies on when it compares left ends and right ends.
                            if (startPoint.X < endPoint.X)
                            {
                                line_item.StartPoint = startPoint;
                                line_item.EndPoint = endPoint;
                            }
                            else
                            {
                                line_item.StartPoint = endPoint;
                                line_item.EndPoint = startPoint;
                            }
                            line_item.Length = PointTools.Distance2dTo(startPoint, endPoint);
                            hLines.Add(line_item);
                        }
                        if (MathTools.IsVertical(startPoint.X, startPoint.Y, endPoint.X, endPoint.Y, 0.01))
                        {
                            Line_Item line_item;
                            // Ordering by Y makes StartPoint the bottom end, which the y1 and y2
                            // checks in the matching step rely on.
                            if (startPoint.Y < endPoint.Y)
                            {
                                line_item.StartPoint = startPoint;
                                line_item.EndPoint = endPoint;
                            }
                            else
                            {
                                line_item.StartPoint = endPoint;
                                line_item.EndPoint = startPoint;
                            }
                            line_item.Length = PointTools.Distance2dTo(startPoint, endPoint);
                            vLines.Add(line_item);
                        }
                    }
                    if (e.GetType() == typeof(Polyline))
                    {
                        // Each pair of consecutive vertices forms one segment, taken as a straight
                        // chord. No segment from the last vertex back to the first is built here.
                        List<Point3d> vertices = (e as Polyline).Vertices();
                        for (int i = 0; i < vertices.Count - 1; i++)
                        {
                            Point3d startPoint = vertices[i];
                            Point3d endPoint = vertices[i + 1];
                            if (MathTools.IsHorizontal(startPoint.X, startPoint.Y, endPoint.X, endPoint.Y, 0.01))
                            {
                                Line_Item line_item;
                                if (startPoint.X < endPoint.X)
                                {
                                    line_item.StartPoint = startPoint;
                                    line_item.EndPoint = endPoint;
                                }
                                else
                                {
                                    line_item.StartPoint = endPoint;
                                    line_item.EndPoint = startPoint;
                                }
                                line_item.Length = PointTools.Distance2dTo(startPoint, endPoint);
                                hLines.Add(line_item);
                            }
                            if (MathTools.IsVertical(startPoint.X, startPoint.Y, endPoint.X, endPoint.Y, 0.01))
                            {
                                Line_Item line_item;
                                if (startPoint.Y < endPoint.Y)
                                {
                                    line_item.StartPoint = startPoint;
                                    line_item.EndPoint = endPoint;
                                }
                                else
                                {
                                    line_item.StartPoint = endPoint;
                                    line_item.EndPoint = startPoint;
                                }
                                line_item.Length = PointTools.Distance2dTo(startPoint, endPoint);
                                vLines.Add(line_item);
                            }
                        }
                    }
                }

                int count = 0;
                // Works breadth-first: each pass expands the references found in the previous pass
                // and collects those nested one level deeper. count caps this at 1000 passes,
                // after which any references still pending are ignored.
                while (entities.Count > 0 && count < 1000)
                {
                    List<Entity_Item> newEntities = new List<Entity_Item>();
                    for (int k = 0; k < entities.Count; k++)
                    {
                        BlockReference blockRef = entities[k].Entity as BlockReference;
                        foreach (ObjectId id in trans.GetObject(blockRef.BlockTableRecord, OpenMode.ForRead) as BlockTableRecord)
                        {
                            Entity e = trans.GetObject(id, OpenMode.ForRead) as Entity;
                            if (e.GetType() == typeof(BlockReference))
                            {
                                Entity_Item item;
                                item.Entity = e;
                                // The nested reference stores the product of its parent's matrix
                                // and the parent's BlockTransform, and its own transform is added
                                // when it is expanded. Example: a reference at offset (100,0) that
                                // holds one at (10,0) gives the inner one a matrix that moves by
                                // 100, so its contents end up moved by 110 in all.
                                item.Matrix3d = entities[k].Matrix3d * blockRef.BlockTransform;
                                newEntities.Add(item);
                            }
                            if (e.GetType() == typeof(Line))
                            {
                                Line line = e as Line;
                                Point3d startPoint = line.StartPoint;
                                Point3d endPoint = line.EndPoint;
                                // Points come in block-definition coordinates. The same product
                                // maps them into current-space coordinates before the direction
                                // tests, so a rotated block's lines are classified by their final
                                // direction.
                                startPoint = startPoint.TransformBy(entities[k].Matrix3d * blockRef.BlockTransform);
                                endPoint = endPoint.TransformBy(entities[k].Matrix3d * blockRef.BlockTransform);
                                if (MathTools.IsHorizontal(startPoint.X, startPoint.Y, endPoint.X, endPoint.Y, 0.01))
                                {
                                    Line_Item line_item;
                                    if (startPoint.X < endPoint.X)
                                    {
                                        line_item.StartPoint = startPoint;
                                        line_item.EndPoint = endPoint;
                                    }
                                    else
                                    {
                                        line_item.StartPoint = endPoint;
                                        line_item.EndPoint = startPoint;
                                    }
                                    line_item.Length = PointTools.Distance2dTo(startPoint, endPoint);
                                    hLines.Add(line_item);
                                }
                                if (MathTools.IsVertical(startPoint.X, startPoint.Y, endPoint.X, endPoint.Y, 0.01))
                                {
                                    Line_Item line_item;
                                    if (startPoint.Y < endPoint.Y)
                                    {
                                        line_item.StartPoint = startPoint;
                                        line_item.EndPoint = endPoint;
                                    }
                                    else
                                    {
                                        line_item.StartPoint = endPoint;
                                        line_item.EndPoint = startPoint;
                                    }
                                    line_item.Length = PointTools.Distance2dTo(startPoint, endPoint);
                                    vLines.Add(line_item);
                                }
                            }
                            if (e.GetType() == typeof(Polyline))
                            {
                                List<Point3d> vertices = (e as Polyline).Vertices();
                                for (int i = 0; i < vertices.Count - 1; i++)
                                {
                                    Point3d startPoint = vertices[i];
                                    Point3d endPoint = vertices[i + 1];
                                    startPoint = startPoint.TransformBy(entities[k].Matrix3d * blockRef.BlockTransform);
                                    endPoint = endPoint.TransformBy(entities[k].Matrix3d * blockRef.BlockTransform);
                                    if (MathTools.IsHorizontal(startPoint.X, startPoint.Y, endPoint.X, endPoint.Y, 0.01))
                                    {
                                        Line_Item line_item;
                                        if (startPoint.X < endPoint.X)
                                        {
                                            line_item.StartPoint = startPoint;
                                            line_item.EndPoint = endPoint;
                                        }
                                        else
                                        {
                                            line_item.StartPoint = endPoint;
                                            line_item.EndPoint = startPoint;
                                        }
                                        line_item.Length = PointTools.Distance2dTo(startPoint, endPoint);
                                        hLines.Add(line_item);
                                    }
                                    if (MathTools.IsVertical(startPoint.X, startPoint.Y, endPoint.X, endPoint.Y, 0.01))
                                    {
                                        Line_Item line_item;
                                        if (startPoint.Y < endPoint.Y)
                                        {
                                            line_item.StartPoint = startPoint;
                                            line_item.EndPoint = endPoint;
                                        }
                                        else
                                        {
                                            line_item.StartPoint = endPoint;
                                            line_item.EndPoint = startPoint;
                                        }
                                        line_item.Length = PointTools.Distance2dTo(startPoint, endPoint);
                                        vLines.Add(line_item);
                                    }
                                }
                            }
                        }
                    }
                    // The next pass works only on references found one level down, and the loop
                    // ends when none remain.
                    entities.Clear();
                    entities = newEntities;
                    count++;
                }

                // Dropping zero-length segments keeps the length ratios below from dividing by
                // zero. Sorting longest first lets the matching loops stop at the first candidate
                // that is too short.
                hLines = hLines.Where(line => line.Length > 0).ToList();
                hLines = hLines.OrderByDescending(line => line.Length).ToList();
                vLines = vLines.Where(line => line.Length > 0).ToList();
                vLines = vLines.OrderByDescending(line => line.Length).ToList();
                // Each pass finds at most one border, starting from the longest remaining
                // horizontal lines, records it and removes the lines near it. The loop stops when
                // a pass finds nothing or 300 borders are recorded.
                while (exts.Count < 300)
                {
                    //系统假定：符合图框要求的边框是长宽都比较大的
                    Point3d minPoint = new Point3d();
                    Point3d maxPoint = new Point3d();
                    bool isExt = false;
                    for (int i = 0; i < hLines.Count; i++)
                    {
                        for (int j = i + 1; j < hLines.Count; j++)
                        {
                            // Because the list is sorted, the first partner that is more than 1%
                            // shorter ends the search for i. Example: lengths 1000 and 985 give
                            // 15/1000 = 0.015, so the scan for j stops there.
                            if ((hLines[i].Length - hLines[j].Length) / hLines[i].Length > 0.01)
                            {
                                break;
                            }
                            // Both end tolerances are 1% of line i's length, so with a 1000-unit
                            // line the ends must differ by less than 10 units in X.
                            if (Math.Abs(hLines[i].StartPoint.X - hLines[j].StartPoint.X) / hLines[i].Length < 0.01)//第一条横线的左右端点
                            {
                                if (Math.Abs(hLines[i].EndPoint.X - hLines[j].EndPoint.X) / hLines[i].Length < 0.01)
                                {
                                    double y1, y2;
                                    // y1 becomes the lower horizontal line and y2 the upper one,
                                    // so y2 - y1 is the border height.
                                    if (hLines[i].StartPoint.Y < hLines[j].StartPoint.Y)
                                    {
                                        y1 = hLines[i].StartPoint.Y;
                                        y2 = hLines[j].StartPoint.Y;
                                    }
                                    else
                                    {
                                        y1 = hLines[j].StartPoint.Y;
                                        y2 = hLines[i].StartPoint.Y;
                                    }
                                    for (int k = 0; k < vLines.Count; k++)
                                    {
                                        // A vertical candidate more than 1% shorter than the
                                        // height ends the scan, since every later one is shorter
                                        // still. Longer ones pass this test and are judged by
                                        // their ends. Example: height 500 and length 490 give
                                        // 0.02, which stops the scan.
                                        if ((y2 - y1 - vLines[k].Length) / (y2 - y1) > 0.01)
                                        {
                                            break;
                                        }
                                        // The left vertical must lie within 1% of the width from
                                        // the left ends of the horizontal lines, and its bottom
                                        // and top within 1% of the height from y1 and y2.
                                        if (Math.Abs(vLines[k].StartPoint.X - hLines[i].StartPoint.X) / hLines[i].Length < 0.01)//第一条竖线的上下端点
                                        {
                                            if (Math.Abs(vLines[k].StartPoint.Y - y1) / (y2 - y1) < 0.01)
                                            {
                                                if (Math.Abs(vLines[k].EndPoint.Y - y2) / (y2 - y1) < 0.01)
                                                {
                                                    // The right vertical is searched from the start of
                                                    // the list again. It must lie at the right ends of
                                                    // the horizontal lines and pass the same end checks.
                                                    for (int l = 0; l < vLines.Count; l++)
                                                    {
                                                        if ((y2 - y1 - vLines[l].Length) / (y2 - y1) > 0.01)
                                                        {
                                                            break;
                                                        }
                                                        if (Math.Abs(vLines[l].StartPoint.X - hLines[i].EndPoint.X) / hLines[i].Length < 0.01)//第二条竖线的上下端点
                                                        {
                                                            if (Math.Abs(vLines[l].StartPoint.Y - y1) / (y2 - y1) < 0.01)
                                                            {
                                                                if (Math.Abs(vLines[l].EndPoint.Y - y2) / (y2 - y1) < 0.01)
                                                                {
                                                                    // The rectangle takes its X range from line i and
                                                                    // its Y range from the two horizontal lines; Z is
                                                                    // dropped.
                                                                    isExt = true;
                                                                    minPoint = new Point3d(hLines[i].StartPoint.X, y1, 0);
                                                                    maxPoint = new Point3d(hLines[i].EndPoint.X, y2, 0);
                                                                    exts.Add(new Extents2d(new Point2d(minPoint.X, minPoint.Y), new Point2d(maxPoint.X, maxPoint.Y)));
                                                                    break;
                                                                }
                                                            }
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                        // isExt carries the hit out through each enclosing loop,
                                        // so only one border is recorded per pass.
                                        if (isExt)
                                        {
                                            break;
                                        }
                                    }
                                }
                            }
                            if (isExt)
                            {
                                break;
                            }
                        }
                        // Each horizontal line, longest first, is tried as the first edge of a
                        // border, until one is found.
                        if (isExt)
                        {
                            break;
                        }
                    }
                    if (!isExt)
                    {
                        break;
                    }

                    // Lines that touch the border grown by 1% on each side are removed, lines
                    // inside it included. Horizontal lines are judged by their start Y and
                    // vertical ones by their start X. Example: for a border from (0,0) to
                    // (1000,500) the margin is 10 in X and 5 in Y, so a full-width horizontal line
                    // at Y 503 is removed and one at Y 510 is kept.
                    double width = maxPoint.X - minPoint.X;
                    double height = maxPoint.Y - minPoint.Y;
                    hLines = hLines.Where(line => line.EndPoint.X < minPoint.X - 0.01 * width
                        || line.StartPoint.X > maxPoint.X + 0.01 * width
                        || line.StartPoint.Y < minPoint.Y - 0.01 * height
                        || line.StartPoint.Y > maxPoint.Y + 0.01 * height).ToList();
                    vLines = vLines.Where(line => line.EndPoint.Y < minPoint.Y - 0.01 * height
                        || line.StartPoint.Y > maxPoint.Y + 0.01 * height
                        || line.StartPoint.X < minPoint.X - 0.01 * width
                        || line.StartPoint.X > maxPoint.X + 0.01 * width).ToList();
                }
                // The first border found is built from the longest horizontal lines that form
                // one, so its area serves as the reference. Borders smaller than 10% of it are
                // thrown away as inner boxes.
                if (exts.Count > 0)
                {
                    // Example: a first border of 1000 by 500 gives 500000, so a 200 by 200 border
                    // (40000) falls below 50000 and is dropped.
                    double max = (exts[0].MaxPoint.X - exts[0].MinPoint.X) * (exts[0].MaxPoint.Y - exts[0].MinPoint.Y);
                    exts = exts.Where(ext => (ext.MaxPoint.X - ext.MinPoint.X) * (ext.MaxPoint.Y - ext.MinPoint.Y) > 0.1 * max).ToList();

                    //计算相对图幅内建筑坐标点的实际坐标
                    for (int i = 0; i < exts.Count; i++)
                    {
                        Extents2d ext = exts[i];
                        // Subtracting TARGET moves each border into coordinates relative to that
                        // point. Merging and sorting then work in these shifted coordinates.
                        ext = new Extents2d(new Point2d(ext.MinPoint.X - point.X, ext.MinPoint.Y - point.Y), new Point2d(ext.MaxPoint.X - point.X, ext.MaxPoint.Y - point.Y));
                        exts[i] = ext;
                    }

                    //合并相互重叠的图幅矩形
                    exts = exts.MergeFrame();
                    //对图幅排序
                    exts = exts.SortFrame();
                }

                trans.Commit();
            }
            return exts;
        }

        /// <summary>
        /// 合并相互重叠的图幅矩形
        /// </summary>
        /// <param name="exts"></param>
        /// <returns></returns>
        public static List<Extents2d> MergeFrame(this List<Extents2d> exts)
        {
            // isUsed marks rectangles that have been absorbed into an earlier one; these are left
            // out of the result.
            List<Extents2d> newExts = new List<Extents2d>();
            List<bool> isUsed = new List<bool>();
            for (int i = 0; i < exts.Count; i++)
            {
                isUsed.Add(false);
            }
            for (int i = 0; i < exts.Count; i++)
            {
                for (int j = i + 1; j < exts.Count; j++)
                {
                    // Only pairs where neither rectangle is absorbed are compared. Rectangle i
                    // grows as it absorbs later ones, and the following j are tested against the
                    // grown box.
                    if (!isUsed[i] && !isUsed[j])
                    {
                        double x1 = exts[i].MaxPoint.X;
                        double y1 = exts[i].MaxPoint.Y;
                        double x2 = exts[i].MinPoint.X;
                        double y2 = exts[i].MinPoint.Y;
                        double x3 = exts[j].MaxPoint.X;
                        double y3 = exts[j].MaxPoint.Y;
                        double x4 = exts[j].MinPoint.X;
                        double y4 = exts[j].MinPoint.Y;
                        //判断下面两个条件是否成立，如果都成立，则认为i和j两个矩形相互重叠
                        double distance12 = Math.Abs((x1 + x2) - (x3 + x4));
                        // Comparing the doubled distance between centers with the sum of widths is
                        // the same as asking whether the X ranges overlap, and the same holds for
                        // Y. Equality counts, so rectangles that only touch are merged. Example: X
                        // ranges 0–10 and 5–20 give |10 − 25| = 15 against 10 + 15 = 25, so they
                        // overlap in X.
                        double distance12Target = Math.Abs(x1 - x2) + Math.Abs(x3 - x4);
                        double distance34 = Math.Abs((y1 + y2) - (y3 + y4));
                        double distance34Target = Math.Abs(y1 - y2) + Math.Abs(y3 - y4);
                        if (distance12 <= distance12Target && distance34 <= distance34Target)
                        {
                            double minX = new double[] { x1, x2, x3, x4 }.Min();
                            double minY = new double[] { y1, y2, y3, y4 }.Min();
                            double maxX = new double[] { x1, x2, x3, x4 }.Max();
                            double maxY = new double[] { y1, y2, y3, y4 }.Max();
                            // The union is written into exts[i] of the list passed in, so the
                            // caller's list changes as well.
                            exts[i] = new Extents2d(minX, minY, maxX, maxY);
                            isUsed[j] = true;
                        }
                    }
                }
            }
            for (int i = 0; i < exts.Count; i++)
            {
                if (!isUsed[i])
                {
                    newExts.Add(exts[i]);
                }
            }
            return newExts;
        }

        /// <summary>
        /// 对图幅矩形进行排序
        /// </summary>
        /// <param name="exts"></param>
        /// <returns></returns>
        public static List<Extents2d> SortFrame(this List<Extents2d> exts)
        {
            List<Extents2d> retExts = new List<Extents2d>();
            List<Extents2d> tmpExts = new List<Extents2d>();
            List<List<Extents2d>> groups = new List<List<Extents2d>>();

            //按面积从大到小排序
            tmpExts = exts.OrderByDescending(p => (p.MaxPoint.X - p.MinPoint.X) * (p.MaxPoint.Y - p.MinPoint.Y)).ToList();
            // Each pass builds one row around the largest remaining rectangle, tmpExts[0], and
            // keeps the others for the next pass.
            while (tmpExts.Count > 0)
            {
                List<Extents2d> row = new List<Extents2d>();
                List<Extents2d> remainder = new List<Extents2d>();
                for (int i = 0; i < tmpExts.Count; i++)
                {
                    double minY1 = tmpExts[0].MinPoint.Y;
                    double maxY1 = tmpExts[0].MaxPoint.Y;
                    double minY2 = tmpExts[i].MinPoint.Y;
                    double maxY2 = tmpExts[i].MaxPoint.Y;
                    double[] minMax = MathTools.GetIntersection(minY1, maxY1, minY2, maxY2);
                    // A rectangle joins the row when the span between the two values returned by
                    // MathTools.GetIntersection is more than half its own height. Example: if
                    // spans 0–500 and 200–600 yield 200 and 500, the ratio is 300/400 = 0.75, so
                    // it joins.
                    if ((minMax[1] - minMax[0]) / (maxY2 - minY2) > 0.5)
                    {
                        row.Add(tmpExts[i]);
                    }
                    else
                    {
                        remainder.Add(tmpExts[i]);
                    }
                }
                tmpExts.Clear();
                tmpExts = remainder;
                // Within a row, rectangles run left to right by MinPoint.X.
                row = row.OrderBy(p => p.MinPoint.X).ToList();
                groups.Add(row);
            }
            //从上到下排列每一行图幅
            groups = groups.OrderByDescending(p => p[0].MaxPoint.Y).ToList();
            // Rows are ordered by the top edge of their leftmost rectangle, top row first, then
            // flattened into one list.
            for (int i = 0; i < groups.Count; i++)
            {
                List<Extents2d> extss = groups[i];
                for (int j = 0; j < extss.Count; j++)
                {
                    retExts.Add(extss[j]);
                }
            }
            return retExts;
        }

        public static string GetSymbol(this Database db)
        {
            // Returns the trimmed text of the first attribute with the given tag on a reference to
            // either title block name, or the empty string if none is found. Block names compare
            // case-insensitively through ToUpper, while the tag compares exactly.
            string symbol = "";
            using (Transaction trans = db.TransactionManager.StartTransaction())
            {
                ZwSoft.ZwCAD.DatabaseServices.BlockTableRecord curSpace = trans.GetObject(db.CurrentSpaceId, OpenMode.ForRead, false) as ZwSoft.ZwCAD.DatabaseServices.BlockTableRecord;
                foreach (ObjectId id in curSpace)
                {
                    Entity e = trans.GetObject(id, OpenMode.ForRead) as Entity;
                    // Only references placed directly in the current space are checked; title
                    // blocks nested inside other blocks are not reached.
                    if (e.GetType() == typeof(BlockReference))
                    {
                        BlockReference br = e as BlockReference;
                        if (br.Name.ToUpper() == "ZwmFrameMain_编码标题栏".ToUpper()
                            || br.Name.ToUpper() == "PC_TITLE_BLOCK".ToUpper())
                        {
                            foreach (ObjectId attId in br.AttributeCollection)
                            {
                                AttributeReference att = attId.GetObject(OpenMode.ForRead) as AttributeReference;
                                if (att.Tag == "图样代号")
                                {
                                    symbol = att.TextString.Trim();
                                    return symbol;
                                }
                            }
                        }
                    }
                }
                trans.Commit();
            }
            return symbol;
        }

        /// <summary>
        /// 块内图元及其到当前空间的变换
        /// </summary>
        public struct Entity_Item
        {
            /// <summary>
            /// Read inside the GetFrame transaction, so it is used only while that transaction is
            /// open.
            /// </summary>
            public Entity Entity;
            /// <summary>
            /// The accumulated transform of the references that enclose this one, without its own
            /// BlockTransform; it is the identity at the top level.
            /// </summary>
            public Matrix3d Matrix3d;
        }

        /// <summary>
        /// 边框候选线段，横线从左到右，竖线从下到上
        /// </summary>
        public struct Line_Item
        {
            /// <summary>
            /// The left end of a horizontal segment or the bottom end of a vertical one, in
            /// current-space coordinates.
            /// </summary>
            public Point3d StartPoint;
            public Point3d EndPoint;
            /// <summary>
            /// Taken from PointTools.Distance2dTo on the two endpoints. Zero-length items are
            /// filtered out before matching.
            /// </summary>
            public double Length;
        }
    }
}
