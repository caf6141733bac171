/*
 * Registers the plug-in's drawing commands with the CAD host. It runs most of them here and hands
 * the rest to helper classes and forms. Three batch commands share one pattern: pick a folder,
 * keep at most 1000 .DXF files, open each for writing in session context, edit it in one
 * transaction, and overwrite it as R12 DXF only when something changed, otherwise closing it
 * unsaved. Two commands walk a chain of touching lines from its rightmost point and replace sharp
 * corners with fillet arcs. The others edit the current selection in place, check or export
 * parts-list data, plot frames to PNG for upload, or measure outlines into an Excel sheet.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using ZwSoft.ZwCAD.ApplicationServices;
using ZwSoft.ZwCAD.DatabaseServices;
using ZwSoft.ZwCAD.EditorInput;
using ZwSoft.ZwCAD.Geometry;
using ZwSoft.ZwCAD.PlottingServices;
using ZwSoft.ZwCAD.Runtime;
using ZWCAD;
using Application = ZwSoft.ZwCAD.ApplicationServices.Application;
using FolderBrowserDialog = System.Windows.Forms.FolderBrowserDialog;
using Line = ZwSoft.ZwCAD.DatabaseServices.Line;
using MessageBox = System.Windows.Forms.MessageBox;
#pragma warning disable 219

namespace ZW.NET
{
    /// <summary>
    /// Host entry point. Each public method tagged with CommandMethod becomes a command named by
    /// its string. Through IExtensionApplication, the host calls Initialize and Terminate when the
    /// assembly is loaded and unloaded. The class has no fields, so commands share no state here
    /// between calls.
    /// </summary>
    public class Command : IExtensionApplication
    {
        //利用二维框选择图元创建带基点的同名块并插入和原图元相同的位置
        [CommandMethod("BLK", CommandFlags.UsePickSet)]
        public void BLK_Command()
        {
            Document doc = Application.DocumentManager.MdiActiveDocument; //当前文档
            Database db = doc.Database;
            Editor ed = doc.Editor;
            // The selection is taken before the transaction starts, and a cancelled selection ends
            // the command with nothing changed. With CommandFlags.UsePickSet, entities selected
            // before the command starts can serve as this selection.
            PromptSelectionResult psr = ed.GetSelection();
            if (psr.Status != PromptStatus.OK) return;
            List<Entity> EntityList = new List<Entity>();

            // The clones, erasures, new block and its reference all happen in this one
            // transaction. A cancel at the base point prompt returns before any change, and the
            // transaction is disposed without a commit.
            using (Transaction trans = db.TransactionManager.StartTransaction())
            {
                PromptPointOptions ppo = new PromptPointOptions("\n拾取基点");
                PromptPointResult ppr = ed.GetPoint(ppo);
                Point3d jdsj = new Point3d();

                if (ppr.Status == PromptStatus.OK)
                {
                    jdsj = ppr.Value;
                }
                else
                {
                    return;
                }

                // Moves the geometry so the picked base point becomes the block origin. Only X and
                // Y are shifted; the clones keep their Z. Example: base (100, 50) moves a vertex
                // at (120, 60) to (20, 10) inside the block definition.
                Matrix3d mtx = Matrix3d.Displacement(new Vector3d(-jdsj.X, -jdsj.Y, 0.0));

                foreach (ObjectId id in psr.Value.GetObjectIds())
                {
                    Entity entity = (Entity)trans.GetObject(id, OpenMode.ForWrite);
                    // The clone, not the original, goes into the block. The original is erased
                    // right after, so the drawing does not end up with two copies once the
                    // reference is inserted.
                    Entity new_entity = entity.Clone() as Entity;
                    new_entity.TransformBy(mtx);
                    EntityList.Add(new_entity);
                    entity.Erase();
                }

                // AddBlockTableRecord builds the definition from the moved clones and returns the
                // id used to create the reference below.
                var aid = BlockTools.AddBlockTableRecord(db, EntityList);
                // Inserting at the base point with unit scale and no rotation on layer "0" undoes
                // the displacement: the vertex stored at (20, 10) shows again at (120, 60).
                BlockTools.AddBlockReference(db.CurrentSpaceId, "0", aid, jdsj, new Scale3d(1), 0);

                trans.Commit();
            }
        }

        //读取标题栏及明细表创建BOM表
        [CommandMethod("BOM")]
        public void BOM_Command()
        {
            // All the work, reading the title block and parts list and building the table, is done
            // inside BomTools.NewBom.
            BomTools.NewBom();
        }

        //批量处理CREO输出的DXF文件，转换为ZWCAD标准格式并另存R12格式
        [CommandMethod("BDX", CommandFlags.Session)]
        public void BDX()
        {
            string Title = "CREO转DXF修正";
            Document doc = Application.DocumentManager.MdiActiveDocument;
            // CommandFlags.Session runs this command in application context. The active document
            // is therefore locked explicitly, and each file opened below gets its own lock before
            // it is edited.
            using (doc.LockDocument())
            {
                FolderBrowserDialog FBD = new FolderBrowserDialog();
                if (FBD.ShowDialog() != DialogResult.OK) return;
                // GetFiles receives the limit. If it returns more paths than the limit, the folder
                // is refused with an alert before any file is filtered or opened.
                int Max = 2000;
                List<string> FilePaths = FileTools.GetFiles(FBD.SelectedPath, Max);
                if (FilePaths.Count > Max)
                {
                    Application.ShowAlertDialog("文件个数超过" + Max.ToString() + "个,请重新选择");
                    return;
                }

                List<string> newpaths = new List<string>();
                for (int i = 0; i < FilePaths.Count; i++)
                {
                    // Keeps only paths whose last four characters are .DXF in any letter case, so
                    // part.dxf and PART.DXF both pass.
                    if (StringTools.Right(FilePaths[i], 4).ToUpper() == ".DXF")
                    {
                        newpaths.Add(FilePaths[i]);
                    }
                }
                FilePaths.Clear();
                FilePaths = newpaths;
                if (FilePaths.Count() == 0)
                {
                    MessageBox.Show("未找到DXF文件", Title);
                    return;
                }
                // A second, tighter limit of 1000 applies to the DXF files alone, after filtering.
                if (FilePaths.Count() > 1000)
                {
                    MessageBox.Show("DXF文件个数超过" + "1000" + ",请重新选择", Title);
                    return;
                }
                // No file is opened until the user answers Yes.
                if (MessageBox.Show("已选择 " + FilePaths.Count + " 个DXF文件,开始修正?", Title, MessageBoxButtons.YesNo,
                        MessageBoxIcon.Question) != DialogResult.Yes) return;

                // Files are handled one at a time. Each is opened, locked, edited in one
                // transaction, then saved as R12 or discarded before the next one is opened.
                for (int i = 0; i < FilePaths.Count; i++)
                {
                    // The second argument, false, opens the drawing for writing, which the later
                    // SaveAs over the same path needs.
                    Document newdoc = Application.DocumentManager.Open(FilePaths[i], false);
                    Database newdb = newdoc.Database;
                    bool ok = false;
                    using (newdoc.LockDocument())
                    {
                        using (Transaction acTrans = newdb.TransactionManager.StartTransaction())
                        {
                            // lines receives new Line objects built from the geometry, never the
                            // database entities, so the walk below cannot change the drawing.
                            // topoints records points taken from arcs and circles, whose originals
                            // stay in the file; those points mark chords that stand in for curves.
                            List<Line> lines = new List<Line>();
                            List<Point3d> points = new List<Point3d>();
                            List<Point3d> topoints = new List<Point3d>();
                            List<Arc> arcs = new List<Arc>();
                            List<Line> addlines = new List<Line>();
                            BlockTableRecord acBlkTblRec =
                                acTrans.GetObject(newdb.CurrentSpaceId, OpenMode.ForRead) as BlockTableRecord;
                            foreach (ObjectId objid in acBlkTblRec)
                            {
                                Entity acEnt = (Entity)acTrans.GetObject(objid, OpenMode.ForRead);
                                // Types are matched exactly, so classes derived from Line,
                                // Polyline, Arc or Circle are not collected.
                                if (acEnt.GetType() == typeof(Line))
                                {
                                    Line line = acEnt as Line;
                                    lines.Add(new Line(line.StartPoint, line.EndPoint));
                                }

                                if (acEnt.GetType() == typeof(Polyline))
                                {
                                    // Each pair of neighbouring vertices becomes one straight
                                    // segment. Bulges are not followed, and no segment runs from
                                    // the last vertex back to the first.
                                    var vts = PolylineTools.Vertices(acEnt as Polyline);
                                    for (int j = 0; j < vts.Count - 1; j++)
                                    {
                                        var ponit1 = vts[j];
                                        var ponit2 = vts[j + 1];
                                        lines.Add(new Line(ponit1, ponit2));
                                    }
                                }

                                if (acEnt.GetType() == typeof(Arc))
                                {
                                    Arc arc = acEnt as Arc;
                                    // Arc angles run counterclockwise, so a start angle above the
                                    // end angle means the arc passes the 0 radian direction.
                                    // Example: an arc from 300 to 60 degrees crosses angle 0, so
                                    // two chords are drawn through the point (Center.X + Radius,
                                    // Center.Y). That point, the arc's rightmost, then becomes
                                    // part of the chain.
                                    if (arc.StartAngle > arc.EndAngle)
                                    {
                                        var ponit1 = arc.StartPoint;
                                        var ponit2 = arc.EndPoint;
                                        var ponit3 = new Point3d(arc.Center.X + arc.Radius, arc.Center.Y, 0);
                                        lines.Add(new Line(ponit1, ponit3));
                                        lines.Add(new Line(ponit3, ponit2));
                                        topoints.Add(ponit1);
                                        topoints.Add(ponit2);
                                        topoints.Add(ponit3);
                                    }
                                    else
                                    {
                                        // An arc that does not cross angle 0 is replaced, for the
                                        // walk only, by one chord between its end points.
                                        var ponit1 = arc.StartPoint;
                                        var ponit2 = arc.EndPoint;
                                        lines.Add(new Line(ponit1, ponit2));
                                        topoints.Add(ponit1);
                                        topoints.Add(ponit2);
                                    }
                                }

                                if (acEnt.GetType() == typeof(Circle))
                                {
                                    Circle circle = acEnt as Circle;
                                    // A circle becomes a closed diamond of four chords through its
                                    // right, top, left and bottom points. All four go into
                                    // topoints, so none of them is filleted as a corner.
                                    var ponit1 = new Point3d(circle.Center.X + circle.Radius, circle.Center.Y, 0);
                                    var ponit2 = new Point3d(circle.Center.X, circle.Center.Y + circle.Radius, 0);
                                    var ponit3 = new Point3d(circle.Center.X - circle.Radius, circle.Center.Y, 0);
                                    var ponit4 = new Point3d(circle.Center.X, circle.Center.Y - circle.Radius, 0);
                                    lines.Add(new Line(ponit1, ponit2));
                                    lines.Add(new Line(ponit2, ponit3));
                                    lines.Add(new Line(ponit3, ponit4));
                                    lines.Add(new Line(ponit4, ponit1));
                                    topoints.Add(ponit1);
                                    topoints.Add(ponit2);
                                    topoints.Add(ponit3);
                                    topoints.Add(ponit4);
                                }
                            }

                            // The walk starts at an end of the segment with the largest X. The
                            // value -1e37 is below any real coordinate, so the first end read
                            // always replaces it.
                            var maxX = -1e37;
                            for (int i1 = 0; i1 < lines.Count; i1++)
                            {
                                if (lines[i1].StartPoint.X > maxX)
                                {
                                    maxX = lines[i1].StartPoint.X;
                                }

                                if (lines[i1].EndPoint.X > maxX)
                                {
                                    maxX = lines[i1].EndPoint.X;
                                }
                            }

                            // Exact equality works because maxX was copied from one of these same
                            // coordinates, so at least one end matches whenever lines is
                            // non-empty. The first match in list order wins.
                            for (int i1 = 0; i1 < lines.Count; i1++)
                            {
                                if (lines[i1].StartPoint.X == maxX)
                                {
                                    points.Add(lines[i1].StartPoint);
                                    break;
                                }
                                else if (lines[i1].EndPoint.X == maxX)
                                {
                                    points.Add(lines[i1].EndPoint);
                                    break;
                                }
                            }

                            // Holds one flag per segment, cleared once the walk has used that
                            // segment. Without it the walk would go back along the segment it just
                            // came from.
                            bool[] lineIsAvail = new bool[lines.Count];
                            for (int i2 = 0; i2 < lineIsAvail.Length; i2++)
                            {
                                lineIsAvail[i2] = true;
                            }

                            // Walk the contour: from the last point found, take the first unused
                            // line with an end within 0.1, and append its other end. Each line is
                            // used at most once, and the walk stops when no line connects. A file
                            // without lines, polylines, arcs or circles has no start point to walk.
                            bool Finding = points.Count > 0;
                            while (Finding)
                            {
                                // The walk always continues from the newest point, so points holds
                                // the chain in walk order, starting at the rightmost point.
                                var point = points[points.Count - 1];
                                Finding = false;
                                for (int i1 = 0; i1 < lines.Count; i1++)
                                {
                                    if (lineIsAvail[i1])
                                    {
                                        var p1 = lines[i1].StartPoint;
                                        var p2 = lines[i1].EndPoint;
                                        // The start end is tested first. When both ends lie within
                                        // 0.1 of the point, which happens for a segment shorter
                                        // than 0.2, the end point is appended.
                                        if (point.DistanceTo(p1) < 0.1)
                                        {
                                            Finding = true;
                                            lineIsAvail[i1] = false;
                                            points.Add(p2);
                                            break;
                                        }
                                        else if (point.DistanceTo(p2) < 0.1)
                                        {
                                            Finding = true;
                                            lineIsAvail[i1] = false;
                                            points.Add(p1);
                                            break;
                                        }
                                    }
                                }
                            }

                            // For each corner, fomatPoints holds where the outline arrives (the
                            // fillet start, or the corner itself) and fomatPoints2 where it leaves
                            // (the fillet end, or the same corner). Both lists grow in step, one
                            // entry per corner.
                            var fomatPoints = new List<Point3d>();
                            var fomatPoints2 = new List<Point3d>();
                            // More than three points are needed for a closed outline. A start and
                            // end closer than 0.1 means the walk returned to its start. A file
                            // whose outline does not close gets no fillets and is closed unchanged,
                            // and the batch goes on with the next file.
                            if (points.Count > 3)
                            {
                                if (points[0].DistanceTo(points[points.Count - 1]) < 0.1)
                                {
                                    // Appending the second point lets the closing corner be
                                    // handled like the others. With points P0..Pm and Pm at P0,
                                    // the loop visits P1..Pm, each with both neighbours, so every
                                    // corner is handled once.
                                    points.Add(points[1]);
                                    for (int ii = 1; ii < points.Count - 1; ii++)
                                    {
                                        Point3d p1 = points[ii - 1];
                                        Point3d p2 = points[ii];
                                        Point3d p3 = points[ii + 1];
                                        bool isok1 = true;
                                        // A corner that lies on an arc or circle point is not
                                        // filleted, because the curve it belongs to is still in
                                        // the drawing.
                                        for (int i5 = 0; i5 < topoints.Count; i5++)
                                        {
                                            if (p2.DistanceTo(topoints[i5]) < 0.1)
                                            {
                                                isok1 = false;
                                                break;
                                            }
                                        }

                                        // The result is treated as radians. Converted to degrees
                                        // and rounded to a whole number, corners of 150 degrees or
                                        // less are filleted and flatter ones are left.
                                        var anga = MathTools.GetAngleBy3Points(p1.X, p1.Y, p2.X, p2.Y, p3.X, p3.Y);
                                        if (Math.Round(anga * 180 / Math.PI, 0) <= 150)
                                        {
                                            // Fillet radius is 3. acr1 is the tangent length from
                                            // the corner to each touch point, and acr2 is the
                                            // distance from the corner to the fillet centre.
                                            // Example: a 90 degree corner gives acr1 = 3 / tan 45°
                                            // = 3 and acr2 = 3 / sin 45° ≈ 4.243.
                                            var r = 3;
                                            var acr1 = r / Math.Tan(anga / 2);
                                            var acr2 = r / Math.Sin(anga / 2);
                                            // The fillet is drawn only if each tangent length is
                                            // under half of its segment, so two fillets on one
                                            // segment cannot overlap. For the 90 degree corner,
                                            // both segments must be longer than 6.
                                            if (acr1 / p1.DistanceTo(p2) < 0.5 && acr1 / p2.DistanceTo(p3) < 0.5)
                                            {
                                                // newp1 and newp2 lie acr1 along each segment from
                                                // the corner. Example: corner (0,0) with neighbours
                                                // (10,0) and (0,10) gives newp1 (3,0) and newp2
                                                // (0,3).
                                                Point3d newp1 = new Point3d((p2.X + (p1.X - p2.X) * acr1 / (p2.DistanceTo(p1))),
                                                    (p2.Y + (p1.Y - p2.Y) * acr1 / (p2.DistanceTo(p1))), 0);
                                                Point3d newp2 = new Point3d((p2.X + (p3.X - p2.X) * acr1 / (p2.DistanceTo(p3))),
                                                    (p2.Y + (p3.Y - p2.Y) * acr1 / (p2.DistanceTo(p3))), 0);
                                                Point3d newp =
                                                    new Point3d((newp1.X + newp2.X) / 2, (newp1.Y + newp2.Y) / 2, 0);
                                                // newp3 is the middle point of the arc, found by
                                                // going from the corner toward the chord midpoint by
                                                // acr2 - r. In the example, the midpoint (1.5,1.5)
                                                // is 2.121 away, and 1.243 along that line gives
                                                // (0.879,0.879), which is 3 from the centre (3,3).
                                                Point3d newp3 = new Point3d((p2.X + (newp.X - p2.X) * (acr2 - r) / (p2.DistanceTo(newp))),
                                                    (p2.Y + (newp.Y - p2.Y) * (acr2 - r) / (p2.DistanceTo(newp))), 0);
                                                if (isok1)
                                                {
                                                    // The arc is drawn through its start, middle and end
                                                    // points on layer "0". Its start and end take the
                                                    // corner's place in the two lists.
                                                    arcs.Add(ArcTools.AddArc("0", newp1, newp3, newp2));
                                                    fomatPoints.Add(newp1);
                                                    fomatPoints2.Add(newp2);
                                                }
                                                else
                                                {
                                                    // A corner on an arc or circle point stays sharp, so
                                                    // the connecting lines still meet the curve where it
                                                    // is.
                                                    fomatPoints.Add(p2);
                                                    fomatPoints2.Add(p2);
                                                }
                                            }
                                            else
                                            {
                                                fomatPoints.Add(p2);
                                                fomatPoints2.Add(p2);
                                            }
                                        }
                                        else
                                        {
                                            fomatPoints.Add(p2);
                                            fomatPoints2.Add(p2);
                                        }
                                    }

                                    // Rebuilds the straight edges. Entry ii runs from where corner
                                    // ii is reached back to where the previous corner was left.
                                    // Entry 0 wraps to the last corner, which closes the outline.
                                    for (int ii = 0; ii < fomatPoints.Count; ii++)
                                    {
                                        Point3d p1 = new Point3d(), p2 = new Point3d();
                                        if (ii == 0)
                                        {
                                            p1 = fomatPoints[0];
                                            p2 = fomatPoints2[fomatPoints2.Count - 1];
                                        }
                                        else
                                        {
                                            p1 = fomatPoints[ii];
                                            p2 = fomatPoints2[ii - 1];
                                        }

                                        bool isok1 = true;
                                        bool isok2 = true;
                                        for (int i5 = 0; i5 < topoints.Count; i5++)
                                        {
                                            if (p1.DistanceTo(topoints[i5]) < 0.1)
                                            {
                                                isok1 = false;
                                                break;
                                            }
                                        }

                                        for (int i5 = 0; i5 < topoints.Count; i5++)
                                        {
                                            if (p2.DistanceTo(topoints[i5]) < 0.1)
                                            {
                                                isok2 = false;
                                                break;
                                            }
                                        }

                                        // A segment whose ends both lie on arc or circle points is
                                        // a chord standing in for a curve that is still drawn.
                                        // Only segments with at least one free end are recreated.
                                        if (isok1 || isok2)
                                        {
                                            addlines.Add(LineTools.AddLine("0", p1, p2));
                                        }
                                    }
                                }

                                // Originals are removed only when replacement lines exist. With
                                // none, the file keeps its geometry and only the arcs, if any, are
                                // added.
                                if (addlines.Count > 0)
                                {
                                    foreach (var objid in acBlkTblRec)
                                    {
                                        Entity acEnt = (Entity)acTrans.GetObject(objid, OpenMode.ForRead);
                                        // Lines with both ends on arc or circle points are kept.
                                        // Other lines are erased if either end lies within 0.1 of
                                        // any point of the walked chain.
                                        if (acEnt.GetType() == typeof(Line))
                                        {
                                            Line line = acEnt as Line;
                                            var ponit1 = line.StartPoint;
                                            var ponit2 = line.EndPoint;
                                            bool isok1 = true;
                                            bool isok2 = true;
                                            for (int i5 = 0; i5 < topoints.Count; i5++)
                                            {
                                                if (ponit1.DistanceTo(topoints[i5]) < 0.1)
                                                {
                                                    isok1 = false;
                                                    break;
                                                }
                                            }

                                            for (int i5 = 0; i5 < topoints.Count; i5++)
                                            {
                                                if (ponit2.DistanceTo(topoints[i5]) < 0.1)
                                                {
                                                    isok2 = false;
                                                    break;
                                                }
                                            }

                                            if (isok1 || isok2)
                                            {
                                                for (int ii = 0; ii < points.Count; ii++)
                                                {
                                                    if (ponit1.DistanceTo(points[ii]) < 0.1 || ponit2.DistanceTo(points[ii]) < 0.1)
                                                    {
                                                        // The line was opened for read, so UpgradeOpen must
                                                        // come before Erase. The break stops the scan once
                                                        // the line is gone.
                                                        line.UpgradeOpen();
                                                        line.Erase();
                                                        break;
                                                    }
                                                }

                                            }
                                        }

                                        // A polyline is erased as soon as one of its vertices lies
                                        // on the chain, since its segments were replaced by the
                                        // recreated lines.
                                        if (acEnt.GetType() == typeof(Polyline))
                                        {
                                            Polyline pl = acEnt as Polyline;
                                            var p = PolylineTools.Vertices(pl);
                                            for (int j = 0; j < p.Count; j++)
                                            {
                                                var po = p[j];
                                                for (int i5 = 0; i5 < points.Count; i5++)
                                                {
                                                    if (po.DistanceTo(points[i5]) < 0.1)
                                                    {
                                                        pl.UpgradeOpen();
                                                        pl.Erase();
                                                        break;
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }

                                // The new arcs and lines are added through
                                // BlockTools.AddToModelSpace, while the scanned entities came from
                                // CurrentSpaceId.
                                for (int ii = 0; ii < arcs.Count; ii++)
                                {
                                    BlockTools.AddToModelSpace(newdb, arcs[ii]);
                                }

                                for (int ii = 0; ii < addlines.Count; ii++)
                                {
                                    BlockTools.AddToModelSpace(newdb, addlines[ii]);
                                }

                                // A file is marked for saving only if it got at least one fillet
                                // arc. Added lines or erasures alone do not cause a save.
                                if (arcs.Count > 0) ok = true;
                                acTrans.Commit();
                            }
                            else
                            {
                                acTrans.Commit();
                            }
                        }
                    }

                    if (ok)
                    {
                        // Saving goes through the COM document, which can write R12 DXF. The file
                        // is overwritten at its own path and the document is closed.
                        IZcadDocument doc1 = newdoc.ZcadDocument as ZcadDocument;
                        doc1.SaveAs(FilePaths[i], ZcSaveAsType.zcR12_dxf, Type.Missing);
                        doc1.Close(Type.Missing, Type.Missing);
                    }
                    else
                    {
                        // Files not marked for saving are closed without saving and the wrapper is
                        // disposed, so the loop leaves no documents open.
                        newdoc.CloseAndDiscard();
                        newdoc.Dispose();
                    }
                }
                MessageBox.Show("转换完成");
            }
        }

        //检查明细表编码与编码库是否一致
        [CommandMethod("CDE")]
        public void CDE_Command()
        {
            // GetBomItem reads the title block and parts-list rows of the current drawing. An
            // empty list means neither was found.
            var bomItems = ZWTools.GetBomItem();
            if (bomItems.Count == 0)
            {
                MessageBox.Show("未发现标题栏和明细表", "编码检查");
                return;
            }

            for (int i = 0; i < bomItems.Count; i++)
            {
                // Index 0 is skipped here. Every later item needs a numeric IDS, and the first bad
                // one ends the command with a message.
                if (i > 0)
                {
                    string ids = bomItems[i].IDS;
                    if (!StringTools.IsNumeric(ids))
                    {
                        MessageBox.Show(string.Format("明细表序号{0}不是一个有效的序号", ids), "编码检查");
                        return;
                    }

                    // This is a text comparison, so only the exact string "0" is refused by this
                    // test.
                    if (ids == "0")
                    {
                        MessageBox.Show("明细表序号不能为0", "编码检查");
                        return;
                    }
                }
            }

            // Each non-blank symbol is compared, trimmed and case-insensitively, with every later
            // item, which takes quadratic time in the item count. The first duplicate found is
            // reported using its untrimmed text.
            for (int i = 0; i < bomItems.Count; i++)
            {
                if (bomItems[i].Symbol.Trim() != "")
                {
                    for (int j = i + 1; j < bomItems.Count; j++)
                    {
                        if (bomItems[i].Symbol.Trim().ToUpper() == bomItems[j].Symbol.Trim().ToUpper())
                        {
                            MessageBox.Show(string.Format("代号 {0} 出现重复", bomItems[i].Symbol), "编码检查");
                            return;
                        }
                    }
                }
            }

            // CheckBomItem returns the items whose codes differ from the code library. An empty
            // result means all codes agree, and a first item with ID -1 marks a failed database
            // connection.
            bomItems = ZWTools.CheckBomItem(bomItems);
            if (bomItems.Count == 0)
            {
                MessageBox.Show("已完成编码检查，未发现图纸编码与编码库不一致。", "编码检查");
                return;
            }
            else if (bomItems[0].ID == -1)
            {
                MessageBox.Show("无法连接编码表数据库", "编码检查");
                return;
            }
            else
            {
                // The mismatches are handed to the form, which is shown modally, so the command
                // waits until the form is closed.
                CDE_Form1 form = new CDE_Form1();
                form.BomItems = bomItems;
                Application.ShowModalDialog(form.Parent, form, false);
            }
        }

        //批量修正CREO输出的DXF文件，剔除中心线，转换为ZWCAD标准格式并另存R12格式
        [CommandMethod("CRE", CommandFlags.Session)]
        public void CRE_Command()
        {
            string Title = "CREO转DXF修正";
            Document doc = Application.DocumentManager.MdiActiveDocument;
            // Uses the same folder checks as the other batch commands: at most 2000 files from
            // GetFiles, then at most 1000 after keeping only .DXF files.
            using (doc.LockDocument())
            {
                FolderBrowserDialog FBD = new FolderBrowserDialog();
                if (FBD.ShowDialog() != DialogResult.OK) return;
                int Max = 2000;
                List<string> FilePaths = FileTools.GetFiles(FBD.SelectedPath, Max);
                if (FilePaths.Count > Max)
                {
                    Application.ShowAlertDialog("文件个数超过" + Max.ToString() + "个,请重新选择");
                    return;
                }

                List<string> newpaths = new List<string>();
                for (int i = 0; i < FilePaths.Count; i++)
                {
                    if (StringTools.Right(FilePaths[i], 4).ToUpper() == ".DXF")
                    {
                        newpaths.Add(FilePaths[i]);
                    }
                }
                FilePaths.Clear();
                FilePaths = newpaths;
                if (FilePaths.Count() == 0)
                {
                    MessageBox.Show("未找到DXF文件", Title);
                    return;
                }
                if (FilePaths.Count() > 1000)
                {
                    MessageBox.Show("DXF文件个数超过" + "1000" + ",请重新选择", Title);
                    return;
                }
                if (MessageBox.Show("已选择 " + FilePaths.Count + " 个DXF文件,开始修正?", Title, MessageBoxButtons.YesNo,
                        MessageBoxIcon.Question) !=
                    DialogResult.Yes) return;

                // Each file is opened for writing, scanned in one transaction, and then written
                // back or discarded before the next file is opened.
                for (int i = 0; i < FilePaths.Count; i++)
                {
                    Document newdoc = Application.DocumentManager.Open(FilePaths[i], false);
                    Database newdb = newdoc.Database;
                    bool ok = false;
                    using (newdoc.LockDocument())
                    {
                        using (Transaction acTrans = newdb.TransactionManager.StartTransaction())
                        {
                            BlockTableRecord acBlkTblRec =
                                acTrans.GetObject(newdb.CurrentSpaceId, OpenMode.ForRead) as BlockTableRecord;
                            // Every entity of the current space is read. Only plain Line objects
                            // whose linetype is exactly "CENTER" (case-sensitive) are changed.
                            foreach (ObjectId objid in acBlkTblRec)
                            {
                                Entity acEnt = acTrans.GetObject(objid, OpenMode.ForRead) as Entity;
                                if (acEnt.GetType() == typeof(Line) && acEnt.Linetype == "CENTER")
                                {
                                    // The line moves to layer "0" with linetype CONTINUOUS and
                                    // colour index 1, which is red in the standard colour index.
                                    // ok records that the file changed and must be saved.
                                    acEnt.UpgradeOpen();
                                    acEnt.Layer = "0";
                                    acEnt.Linetype = "CONTINUOUS";
                                    acEnt.ColorIndex = 1;
                                    acEnt.DowngradeOpen();
                                    ok = true;
                                }
                            }

                            // The transaction is committed even when nothing matched. The ok flag
                            // below decides whether the file is written.
                            acTrans.Commit();
                        }
                    }

                    if (ok)
                    {
                        IZcadDocument doc1 = newdoc.ZcadDocument as ZcadDocument;
                        doc1.SaveAs(FilePaths[i], ZcSaveAsType.zcR12_dxf, Type.Missing);
                        doc1.Close(Type.Missing, Type.Missing);
                    }
                    else
                    {
                        newdoc.CloseAndDiscard();
                        newdoc.Dispose();
                    }
                }
                MessageBox.Show("转换完成");
            }
        }

        //批量修正DXF文件中的样条曲线，以多段线代替并另存R12格式
        [CommandMethod("DXF", CommandFlags.Session)]
        public void DXF_Command()
        {
            string Title = "样条曲线修正";
            Document doc = Application.DocumentManager.MdiActiveDocument;
            using (doc.LockDocument())
            {
                FolderBrowserDialog FBD = new FolderBrowserDialog();
                if (FBD.ShowDialog() != DialogResult.OK) return;
                int Max = 2000;
                List<string> FilePaths = FileTools.GetFiles(FBD.SelectedPath, Max);
                if (FilePaths.Count > Max)
                {
                    Application.ShowAlertDialog("文件个数超过" + Max.ToString() + "个,请重新选择");
                    return;
                }

                List<string> newpaths = new List<string>();
                for (int i = 0; i < FilePaths.Count; i++)
                {
                    if (StringTools.Right(FilePaths[i], 4).ToUpper() == ".DXF")
                    {
                        newpaths.Add(FilePaths[i]);
                    }
                }
                FilePaths.Clear();
                FilePaths = newpaths;
                if (FilePaths.Count() == 0)
                {
                    MessageBox.Show("未找到DXF文件", Title);
                    return;
                }
                if (FilePaths.Count() > 1000)
                {
                    MessageBox.Show("DXF文件个数超过" + "1000" + ",请重新选择", Title);
                    return;
                }
                if (MessageBox.Show("已选择 " + FilePaths.Count + " 个DXF文件,开始修正?", Title, MessageBoxButtons.YesNo,
                        MessageBoxIcon.Question) !=
                    DialogResult.Yes) return;

                for (int i = 0; i < FilePaths.Count; i++)
                {
                    Document newdoc = Application.DocumentManager.Open(FilePaths[i], false);
                    Database newdb = newdoc.Database;
                    bool ok = false;
                    using (newdoc.LockDocument())
                    {
                        using (Transaction acTrans = newdb.TransactionManager.StartTransaction())
                        {
                            // New polylines are collected here and added after the scan, so the
                            // block record is not changed while it is being enumerated.
                            List<Entity> plines = new List<Entity>();
                            BlockTableRecord acBlkTblRec =
                                acTrans.GetObject(newdb.CurrentSpaceId, OpenMode.ForRead) as BlockTableRecord;
                            foreach (ObjectId objid in acBlkTblRec)
                            {
                                Entity acEnt = acTrans.GetObject(objid, OpenMode.ForRead) as Entity;
                                if (acEnt.GetType() == typeof(Spline))
                                {
                                    // The curve is P(u) = Σ N(i,k,u)·w(i)·P(i) / Σ N(i,k,u)·w(i) over the
                                    // knot range from knots[k] to knots[n], n control points. A spline
                                    // without weights has every weight 1.
                                    NurbsData nurbs = (acEnt as Spline).NurbsData;
                                    // Example: 5 control points of degree 3 give 9 knots, a
                                    // parameter range from knots[3] to knots[5], and 50 steps,
                                    // which make 51 vertices.
                                    int k = nurbs.Degree;
                                    double[] knots = nurbs.GetKnots().ToArray();
                                    Point3dCollection cps = nurbs.GetControlPoints();
                                    DoubleCollection weights = nurbs.GetWeights();
                                    double u0 = knots[k];
                                    double u1 = knots[cps.Count];
                                    // Takes ten samples per control point, so a spline with more
                                    // control points gets a finer polyline.
                                    int count = cps.Count * 10;
                                    Polyline pline = new Polyline();
                                    for (int j = 0; j <= count; j++)
                                    {
                                        // NurbsBase takes half-open spans, so the end point is taken
                                        // just before the last knot.
                                        double u = j < count ? u0 + (u1 - u0) * j / count : u1 - (u1 - u0) * 1e-9;
                                        double x = 0, y = 0, w = 0;
                                        for (int n = 0; n < cps.Count; n++)
                                        {
                                            // b is the weighted basis value. The code sums b·P and
                                            // b separately and divides, which gives the rational
                                            // point; with all weights 1 the division still
                                            // normalises the basis values.
                                            double b = MathTools.NurbsBase(n, k, u, knots) * (weights.Count > n ? weights[n] : 1);
                                            x += b * cps[n].X;
                                            y += b * cps[n].Y;
                                            w += b;
                                        }
                                        // Only X and Y are kept. Each vertex gets zero width and
                                        // zero bulge, so the polyline is made of straight
                                        // segments.
                                        pline.AddVertexAt(j, new Point2d(x / w, y / w), 0, 0, 0);
                                    }
                                    // The polyline takes the spline's layer. Colour, linetype and
                                    // other properties are not copied.
                                    pline.Layer = acEnt.Layer;
                                    plines.Add(pline);
                                    // The spline is erased in place, and its replacement is added
                                    // after the loop through AddToModelSpace.
                                    acEnt.UpgradeOpen();
                                    acEnt.Erase();
                                    acEnt.DowngradeOpen();
                                    ok = true;
                                }
                            }

                            // Called for every file, including files with no spline, in which case
                            // the list is empty.
                            BlockTools.AddToModelSpace(newdb, plines);
                            acTrans.Commit();
                        }
                    }

                    // Only files in which a spline was replaced are rewritten as R12. The others
                    // are closed unchanged.
                    if (ok)
                    {
                        IZcadDocument doc1 = newdoc.ZcadDocument as ZcadDocument;
                        doc1.SaveAs(FilePaths[i], ZcSaveAsType.zcR12_dxf, Type.Missing);
                        doc1.Close(Type.Missing, Type.Missing);
                    }
                    else
                    {
                        newdoc.CloseAndDiscard();
                        newdoc.Dispose();
                    }
                }
                MessageBox.Show("转换完成");
            }
        }

        //标注阶梯
        [CommandMethod("DYJ")]
        public void DYJ_Command()
        {
            Document doc = Application.DocumentManager.MdiActiveDocument; //当前文档
            Database db = doc.Database;
            // Edits the current drawing directly, unlike the batch commands. It uses the same
            // contour walk as the DXF fix command, but reads only Line entities, uses fillet
            // radius 5 and has no curve points.
            using (doc.LockDocument())
            {
                using (Transaction trans = db.TransactionManager.StartTransaction())
                {
                    List<Line> lines = new List<Line>();
                    List<Point3d> points = new List<Point3d>();
                    List<Line> addlines = new List<Line>();
                    BlockTableRecord acBlkTblRec =
                        trans.GetObject(db.CurrentSpaceId, OpenMode.ForRead) as BlockTableRecord;
                    foreach (ObjectId objid in acBlkTblRec)
                    {
                        Entity acEnt = (Entity)trans.GetObject(objid, OpenMode.ForRead);
                        // Only exact Line objects are collected, and copies are used so the walk
                        // never changes the drawing.
                        if (acEnt.GetType() == typeof(Line))
                        {
                            Line line = acEnt as Line;
                            lines.Add(new Line(line.StartPoint, line.EndPoint));
                        }
                    }

                    // Same start rule as the batch walk: the first segment end with the largest X.
                    var maxX = -1e37;
                    for (int i1 = 0; i1 < lines.Count; i1++)
                    {
                        if (lines[i1].StartPoint.X > maxX)
                        {
                            maxX = lines[i1].StartPoint.X;
                        }

                        if (lines[i1].EndPoint.X > maxX)
                        {
                            maxX = lines[i1].EndPoint.X;
                        }
                    }

                    for (int i1 = 0; i1 < lines.Count; i1++)
                    {
                        if (lines[i1].StartPoint.X == maxX)
                        {
                            points.Add(lines[i1].StartPoint);
                            break;
                        }
                        else if (lines[i1].EndPoint.X == maxX)
                        {
                            points.Add(lines[i1].EndPoint);
                            break;
                        }
                    }

                    bool[] lineIsAvail = new bool[lines.Count];
                    for (int i = 0; i < lineIsAvail.Length; i++)
                    {
                        lineIsAvail[i] = true;
                    }

                    // A drawing without lines has no start point to walk.
                    bool Finding = points.Count > 0;
                    while (Finding)
                    {
                        var point = points[points.Count - 1];
                        Finding = false;
                        for (int i1 = 0; i1 < lines.Count; i1++)
                        {
                            if (lineIsAvail[i1])
                            {
                                var p1 = lines[i1].StartPoint;
                                var p2 = lines[i1].EndPoint;
                                if (point.DistanceTo(p1) < 0.1)
                                {
                                    Finding = true;
                                    lineIsAvail[i1] = false;
                                    points.Add(p2);
                                    break;
                                }
                                else if (point.DistanceTo(p2) < 0.1)
                                {
                                    Finding = true;
                                    lineIsAvail[i1] = false;
                                    points.Add(p1);
                                    break;
                                }
                            }
                        }
                    }

                    var arcs = new List<Entity>();
                    var fomatPoints = new List<Point3d>();
                    var fomatPoints2 = new List<Point3d>();
                    // If there are too few points, or the chain does not return to its start, the
                    // command ends with nothing changed.
                    if (points.Count > 3)
                    {
                        if (points[0].DistanceTo(points[points.Count - 1]) < 0.1)
                        {
                            // Appending points[1] gives the closing corner its outgoing neighbour,
                            // so every corner of the closed chain is visited once.
                            points.Add(points[1]);
                            for (int ii = 1; ii < points.Count - 1; ii++)
                            {
                                Point3d p1 = points[ii - 1];
                                Point3d p2 = points[ii];
                                Point3d p3 = points[ii + 1];
                                var anga = MathTools.GetAngleBy3Points(p1.X, p1.Y, p2.X, p2.Y, p3.X, p3.Y);
                                if (Math.Round(anga * 180 / Math.PI, 0) <= 150)
                                {
                                    // Radius is 5. A 90 degree corner has tangent length 5 and
                                    // centre distance 7.071, so both segments must be longer than
                                    // 10 to get a fillet.
                                    var acr1 = 5 / Math.Tan(anga / 2);
                                    var acr2 = 5 / Math.Sin(anga / 2);
                                    if (acr1 / p1.DistanceTo(p2) < 0.5 && acr1 / p2.DistanceTo(p3) < 0.5)
                                    {
                                        Point3d newp1 = new Point3d((p2.X + (p1.X - p2.X) * acr1 / (p2.DistanceTo(p1))),
                                            (p2.Y + (p1.Y - p2.Y) * acr1 / (p2.DistanceTo(p1))), 0);
                                        Point3d newp2 = new Point3d((p2.X + (p3.X - p2.X) * acr1 / (p2.DistanceTo(p3))),
                                            (p2.Y + (p3.Y - p2.Y) * acr1 / (p2.DistanceTo(p3))), 0);
                                        Point3d newp =
                                            new Point3d((newp1.X + newp2.X) / 2, (newp1.Y + newp2.Y) / 2, 0);
                                        Point3d newp3 = new Point3d((p2.X + (newp.X - p2.X) * (acr2 - 5) / (p2.DistanceTo(newp))),
                                            (p2.Y + (newp.Y - p2.Y) * (acr2 - 5) / (p2.DistanceTo(newp))), 0);
                                        // These AddArc and AddLine overloads append to the shared
                                        // arcs list instead of returning one entity. arcs
                                        // therefore ends up holding every fillet and edge to add.
                                        ArcTools.AddArc(arcs, "0", newp1, newp3, newp2);
                                        fomatPoints.Add(newp1);
                                        fomatPoints2.Add(newp2);
                                    }
                                    else
                                    {
                                        fomatPoints.Add(p2);
                                        fomatPoints2.Add(p2);
                                    }
                                }
                                else
                                {
                                    fomatPoints.Add(p2);
                                    fomatPoints2.Add(p2);
                                }
                            }

                            // Each connecting line runs from where corner ii is entered to where
                            // the previous corner was left. Entry 0 wraps around to the last
                            // corner.
                            for (int ii = 0; ii < fomatPoints.Count; ii++)
                            {
                                if (ii == 0)
                                {
                                    LineTools.AddLine(arcs, "0", fomatPoints[0], fomatPoints2[fomatPoints2.Count - 1]);
                                }
                                else
                                {
                                    LineTools.AddLine(arcs, "0", fomatPoints[ii], fomatPoints2[ii - 1]);
                                }
                            }
                        }
                        else
                        {
                            trans.Commit();
                            return;
                        }
                    }
                    else
                    {
                        trans.Commit();
                        return;
                    }

                    // Erases every line, even one off the contour, that has an end within 0.1 of
                    // any chain point. Lines that only touch the outline are removed too.
                    foreach (var objid in acBlkTblRec)
                    {
                        Entity acEnt = (Entity)trans.GetObject(objid, OpenMode.ForRead);
                        if (acEnt.GetType() == typeof(Line))
                        {
                            Line line = acEnt as Line;
                            var ponit1 = line.StartPoint;
                            var ponit2 = line.EndPoint;
                            for (int ii = 0; ii < points.Count; ii++)
                            {
                                if (ponit1.DistanceTo(points[ii]) < 0.1 || ponit2.DistanceTo(points[ii]) < 0.1)
                                {
                                    line.UpgradeOpen();
                                    line.Erase();
                                    break;
                                }
                            }
                        }
                    }

                    // The fillets and connecting lines are added together through AddToModelSpace,
                    // then the transaction is committed.
                    BlockTools.AddToModelSpace(db, arcs);
                    trans.Commit();
                }
            }
        }

        //FTP文件上传
        [CommandMethod("FTP", CommandFlags.Session)]
        public void FTP_Command()
        {
            // Only the three listed Windows user names, compared in upper case, may run the
            // command. Anyone else gets a silent return.
            string username = Environment.UserName.ToUpper();
            if (username != "USER0001" && username != "USER0002" && username != "USER0003") return;
            string Title = "FTP上传";
            // PathTools.GetServer supplies the FTP host, and the literal is passed as its default.
            string ftphost = PathTools.GetServer("FTP", "ftp://203.0.113.78:21"); //FTP地址
            string path1 = "";
            string ftpUser = "<FTP_USER>";
            string pPassword = "<FTP_PASSWORD>";
            // Temporary PNGs go to an FTP folder under the user's temp path, which is created when
            // missing.
            string TempDir = Path.GetTempPath() + "FTP\\";
            if (!Directory.Exists(TempDir)) Directory.CreateDirectory(TempDir);
            Document doc = Application.DocumentManager.MdiActiveDocument;
            using (doc.LockDocument())
            {
                FolderBrowserDialog FBD = new FolderBrowserDialog();
                if (FBD.ShowDialog() != DialogResult.OK) return;
                int Max = 2000;
                List<string> FilePaths = FileTools.GetFiles(FBD.SelectedPath, Max);
                if (FilePaths.Count > Max)
                {
                    Application.ShowAlertDialog("文件个数超过" + Max.ToString() + "个,请重新选择");
                    return;
                }

                List<string> newpaths = new List<string>();
                for (int i = 0; i < FilePaths.Count; i++)
                {
                    // Only .DWG files, in any letter case, are kept for upload.
                    if (StringTools.Right(FilePaths[i], 4).ToUpper() == ".DWG")
                    {
                        newpaths.Add(FilePaths[i]);
                    }
                }
                FilePaths.Clear();
                FilePaths = newpaths;
                if (FilePaths.Count() == 0)
                {
                    MessageBox.Show("未找到可上传的DWG文件", Title);
                    return;
                }
                if (FilePaths.Count() > 1000)
                {
                    MessageBox.Show("DWG文件个数超过" + "1000" + ",请重新选择", Title);
                    return;
                }
                if
                    (MessageBox.Show("已选择 " + FilePaths.Count + " 个DWG文件,开始上传?", Title, MessageBoxButtons.YesNo,
                        MessageBoxIcon.Question) != DialogResult.Yes) return;

                // Checked before any plot setup: the command stops if the host reports a plot
                // already in progress.
                if (PlotFactory.ProcessPlotState != ProcessPlotState.NotPlotting)
                {
                    MessageBox.Show("已经有打印进程正在运行", Title);
                    return;
                }

                PlotSettingsValidator pv = PlotSettingsValidator.Current;
                // Index 1 takes the second device in the host's list, so the list must hold at
                // least two entries.
                string strDevice = pv.GetPlotDeviceList()[1];
                PlotConfigManager.SetCurrentConfig(strDevice);
                PlotSettings ps = new PlotSettings(true);
                pv.SetPlotConfigurationName(ps, strDevice, null);
                //注意，虚拟打印机是不支持后台打印的，所以将后台打印设为CAD里面的0.  
                Application.SetSystemVariable("BACKGROUNDPLOT", 0);

                // One publish engine serves the whole batch. BeginPlot is called once here, and
                // the matching EndPlot is in the outer finally.
                PlotEngine pe = PlotFactory.CreatePublishEngine();
                pe.BeginPlot(null, null);
                try
                {
                    for (int i = 0; i < FilePaths.Count; i++)
                    {
                        // Each drawing is loaded, its frames are printed, and it is closed without
                        // saving, so the source DWG files are never changed, also when a frame
                        // fails to plot or upload.
                        var newdoc = ZWTools.LoadTemplate(FilePaths[i], true);
                        Database newdb = newdoc.Database;
                        try
                        {
                            using (newdoc.LockDocument())
                            {
                                using (Transaction trans = newdb.TransactionManager.StartTransaction())
                                {
                                    // A drawing with a blank symbol is skipped: nothing is plotted
                                    // or uploaded, and it is still closed unchanged.
                                    var symbol = PlotTools.GetSymbol(newdb).Trim().ToUpper();
                                    if (symbol != "")
                                    {
                                        // Each frame returned by GetFrame is plotted to its own
                                        // PNG on an A1 sheet without rotation.
                                        var frames = PlotTools.GetFrame(newdb);
                                        for (int j = 0; j < frames.Count; j++)
                                        {
                                            // A new Guid per frame keeps temporary PNGs from clashing.
                                            // Each one is deleted right after upload, or after a failure.
                                            string tempPNG = TempDir + Guid.NewGuid() + ".png";
                                            try
                                            {
                                                PlotTools.PrintFrame(pe, "ZWCAD Virtual PNG Plotter.pc5", "A1", frames[j],
                                                    PlotRotation.Degrees000, tempPNG);
                                                // The remote folder is named by the MD5 of the
                                                // trimmed, upper-cased symbol, so every drawing with
                                                // the same symbol writes to the same folder. MakeDir
                                                // runs again for each frame.
                                                path1 = ftphost + "//img//" + StringTools.GetMD5(symbol);
                                                FtpTools.MakeDir(path1, ftpUser,pPassword);
                                                // Pads the 1-based frame number to three digits.
                                                // Frame 1 takes 2 characters of "000" plus "1",
                                                // giving P001.png; frame 12 gives P012.png; frame
                                                // 100 gives P100.png.
                                                path1 = ftphost + "//img//" + StringTools.GetMD5(symbol) + "//P" +
                                                        StringTools.Left("000", 3 - (j + 1).ToString().Length) + (j + 1) + ".png";
                                                // If the upload throws, finally still deletes the
                                                // PNG. The exception then ends the batch after the
                                                // drawing is closed and the engine is shut down.
                                                FtpTools.UploadFile(tempPNG, path1, ftpUser, pPassword);
                                            }
                                            finally
                                            {
                                                File.Delete(tempPNG);
                                            }
                                        }
                                    }

                                    trans.Commit();
                                }
                            }
                        }
                        finally
                        {
                            // The drawing is closed without saving on every path, including
                            // exceptions, so each iteration starts with no leftover document.
                            newdoc.CloseAndDiscard();
                            newdoc.Dispose();
                        }
                    }
                }
                finally
                {
                    // The plot engine is opened once for the whole batch and closed after every
                    // file is done, or when one fails, so that later plots can start.
                    pe.EndPlot(null);
                    pe.Destroy();
                }
            }
            // Shown after the lock is released. The early returns above skip it.
            MessageBox.Show("上传完成");
        }

        //利用DXF文件批量统计轮廓长度及内孔数量
        [CommandMethod("LJLK")]
        public void LJLK_Command()
        {
            // GetTempFileName creates an empty file and returns its path. DxfIn uses that path as
            // its log file.
            var tempDXF = Path.GetTempFileName();
            OpenFileDialog FBD = new OpenFileDialog();
            FBD.Filter = "DXF (*.dxf)|*.dxf";
            FBD.Multiselect = true;
            if (FBD.ShowDialog() != DialogResult.OK) return;
            Cursor.Current = Cursors.WaitCursor;
            // One row per chosen file: folder, file name, rounded outline length and hole count,
            // in the column order written to Excel.
            object[,] values = new object[FBD.FileNames.Count(), 4];
            for (int i = 0; i < FBD.FileNames.Count(); i++)
            {
                // A fresh database with no default drawing and no document is built for each file,
                // so each DXF is read on its own and disposed at the end of the iteration.
                using (Database db = new Database(false, true))
                using (Transaction trans = db.TransactionManager.StartTransaction())
                {
                    double length = 0;
                    int neikong = 0;
                    var filename = FBD.FileNames[i];
                    db.DxfIn(filename, tempDXF);
                    var space = (BlockTableRecord) trans.GetObject(db.CurrentSpaceId, OpenMode.ForRead, false);
                    var ext = new Extents3d();
                    ext.AddBlockExtents(space);
                    // bian is the side of a square with the same area as the bounding box.
                    // Example: a 200 by 50 extent gives sqrt(10000) = 100.
                    var bian = Math.Sqrt(Math.Abs((ext.MaxPoint.X - ext.MinPoint.X) * (ext.MaxPoint.Y - ext.MinPoint.Y)));
                    var lines = new List<Line>();
                    var circles = new List<Circle>();
                    // Arcs and polylines add their length directly. Lines and circles are kept for
                    // merging first, so their totals come from the merged lists.
                    foreach (var id in space)
                    {
                        Entity ent = (Entity) trans.GetObject(id, OpenMode.ForRead);
                        if (ent.GetType() == typeof(Line))
                        {
                            Line line = (Line) ent;
                            lines.Add(line);
                        }

                        if (ent.GetType() == typeof(Circle))
                        {
                            Circle circle = (Circle) ent;
                            circles.Add(circle);
                        }

                        if (ent.GetType() == typeof(Arc))
                        {
                            Arc arcEntity = (Arc) ent;
                            length += arcEntity.Length;
                        }

                        if (ent.GetType() == typeof(Polyline))
                        {
                            Polyline pline = (Polyline) ent;
                            length += pline.Length;
                        }
                    }

                    // The totals use the lists Merge returns, not the raw entities. The second
                    // argument to LineTools.Merge is passed as false.
                    lines = LineTools.Merge(lines, false);
                    circles = CircleTools.Merge(circles);
                    for (int j = 0; j < lines.Count; j++)
                    {
                        length += lines[j].Length;
                    }

                    for (int j = 0; j < circles.Count; j++)
                    {
                        length += circles[j].Circumference;
                        // A circle counts as a hole only when its diameter is below 95% of bian.
                        // Example: a 100 by 100 plate gives bian 100, so a 20 hole counts, while a
                        // round outline of diameter 100, whose box side is also 100, does not.
                        if (circles[j].Diameter < bian * 0.95)
                        {
                            neikong++;
                        }
                    }

                    values[i, 0] = StringTools.GetFilePath(filename);
                    values[i, 1] = StringTools.GetShortName(filename);
                    // Rounded to two decimals before export.
                    values[i, 2] = Math.Round(length, 2);
                    values[i, 3] = neikong;
                    trans.Commit();
                }
            }

            Cursor.Current = Cursors.Default;
            // GetExcelApplication supplies the Excel instance, and a new workbook receives the
            // data in its first sheet.
            NetOffice.ExcelApi.Application Excel = ExcelTools.GetExcelApplication();
            var workbook = Excel.Workbooks.Add();
            var Worksheet1 = (NetOffice.ExcelApi.Worksheet) workbook.Sheets[1];
            Excel.ScreenUpdating = false;
            // Data start in row 2, under the headers. n files fill A2 to D(n+1), so 3 files give
            // A2:D4, written as one block from the array.
            var s = "A2:D" + (values.GetLength(0) + 1);
            Worksheet1.Range(s).Value = values;
            Worksheet1.Cells[1, 1].Value = "文件路径";
            Worksheet1.Cells[1, 2].Value = "文件名";
            Worksheet1.Cells[1, 3].Value = "轮廓长度";
            Worksheet1.Cells[1, 4].Value = "内孔数量";
            Worksheet1.Cells.HorizontalAlignment = NetOffice.ExcelApi.Enums.XlHAlign.xlHAlignCenter;
            Worksheet1.Cells.VerticalAlignment = NetOffice.ExcelApi.Enums.XlVAlign.xlVAlignCenter;
            Worksheet1.Cells.RowHeight = 20;
            Worksheet1.Columns.AutoFit();
            Worksheet1.Cells.ShrinkToFit = true;
            //使表头和标题栏始终显示
            Worksheet1.Activate();
            // Selecting A2 before setting FreezePanes fixes row 1, so the headers stay visible
            // while scrolling.
            Worksheet1.Range("A2").Select();
            Excel.ActiveWindow.FreezePanes = true;
            Excel.ScreenUpdating = true;
            Excel.Visible = true;
            Excel.WindowState = NetOffice.ExcelApi.Enums.XlWindowState.xlMaximized;

            workbook.Activate();
            // Brings the Excel window in front, then Dispose releases the NetOffice wrapper
            // objects.
            ProcessTools.SetForegroundWindow(new IntPtr(Excel.Hwnd));
            Excel.Dispose();
        }

        //显示阶梯轴示意图
        [CommandMethod("LSZ", CommandFlags.NoHistory)]
        public void LSZ_Command()
        {
            // FormTools.Show receives the form type and the command name as a key string.
            FormTools.Show(typeof(LSZ_Form1), "LSZ");
        }

        //批量定义属性
        [CommandMethod("PLDY", CommandFlags.Session)]
        public void PLDY_Command()
        {
            // Registered with CommandFlags.Session, so it runs in application context, unlike LSZ
            // and SWE. The form is opened through FormTools.Show.
            FormTools.Show(typeof(PLDY_Form1), "PLDY");
        }

        //命名视图导出excel
        [CommandMethod("SWE")]
        public void SWE_Command()
        {
            FormTools.Show(typeof(SWE_Form1), "SWE");
        }

        //标准化图层
        [CommandMethod("STL")]
        public void STL_Command()
        {
            Editor ed = Application.DocumentManager.MdiActiveDocument.Editor;
            // BLOCKEDITOR reads 1 while the block editor is open, and the command refuses to run
            // there. The system variable comes back boxed as a short, hence the cast.
            if ((short) Application.GetSystemVariable("BLOCKEDITOR") == 1)
            {
                ed.WriteMessage("** 不允许在块编辑器中使用 STL 命令。** ");
                return;
            }

            // All the layer work is done inside LayerTools.StandardLayer.
            LayerTools.StandardLayer();
        }

        [CommandMethod("TEST", CommandFlags.UsePickSet)]
	    public void TEST_Command()
        {
        	
        }
        
        //用测量值重写尺寸文字
        [CommandMethod("XGCC", CommandFlags.UsePickSet)]
        public void XGCC_Command()
        {
            Document doc = Application.DocumentManager.MdiActiveDocument; //当前文档
            Database db = doc.Database;
            Editor ed = doc.Editor;
            using (Transaction trans = db.TransactionManager.StartTransaction())
            {
                List<Entity> EntityList = new List<Entity>();
                // A selection made before the command (pick-first, enabled by UsePickSet) is used
                // first. Otherwise the user is prompted.
                PromptSelectionResult psr = ed.SelectImplied();
                if (psr.Status == PromptStatus.OK)
                {
                    SelectionSet set = psr.Value;
                    for (int i = 0; i < set.Count; i++)
                    {
                        Entity entity = (Entity)trans.GetObject(set[i].ObjectId, OpenMode.ForRead);
                        // Only entities whose direct base class is Dimension are kept. Everything
                        // else in the selection is ignored.
                        if (entity.GetType().BaseType == typeof(Dimension))
                        {
                            EntityList.Add(entity);
                        }
                    }
                }
                else
                {
                    psr = ed.GetSelection();
                    if (psr.Status == PromptStatus.OK)
                    {
                        // Setting the picked set as the implied selection leaves it selected after
                        // the command ends.
                        ed.SetImpliedSelection(psr.Value.GetObjectIds());
                        SelectionSet set = psr.Value;
                        for (int i = 0; i < set.Count; i++)
                        {
                            Entity entity = (Entity)trans.GetObject(set[i].ObjectId, OpenMode.ForRead);
                            if (entity.GetType().BaseType == typeof(Dimension))
                            {
                                EntityList.Add(entity);
                            }
                        }
                    }
                    else
                    {
                        return;
                    }
                }

                for (int i = 0; i < EntityList.Count; i++)
                {
                    Dimension dim = EntityList[i] as Dimension;
                    // The text is read once, and every check below tests this original value, so
                    // text just filled from the measurement is not rewritten again.
                    var DimensionText = dim.DimensionText;
                    if (dim.GetType() == typeof(AlignedDimension) || dim.GetType() == typeof(RotatedDimension) ||
                        dim.GetType() == typeof(ArcDimension))
                    {
                        // Empty text means the plain measured value, so it is replaced by the
                        // measurement rounded to Dimdec places. Example: 25.4567 with Dimdec 2
                        // gives "25.46". Math.Round rounds halves to even, so 2.5 with 0 places
                        // gives "2".
                        if (DimensionText == "" || DimensionText == null)
                        {
                            dim.UpgradeOpen();
                            // ToString uses the current culture, so the decimal separator follows
                            // the system settings.
                            dim.DimensionText = (Math.Round(dim.Measurement, dim.Dimdec)).ToString();
                            dim.DowngradeOpen();
                        }

                        // "<>" marks the measured value inside user text, and each occurrence is
                        // replaced, so "<>H7" becomes "25.46H7".
                        if (DimensionText.Contains("<>"))
                        {
                            dim.UpgradeOpen();
                            dim.DimensionText =
                                DimensionText.Replace("<>", (Math.Round(dim.Measurement, dim.Dimdec)).ToString());
                            dim.DowngradeOpen();
                        }
                    }

                    if (dim.GetType() == typeof(DiametricDimension))
                    {
                        if (DimensionText == "" || DimensionText == null)
                        {
                            dim.UpgradeOpen();
                            // %%C is the control code drawn as the diameter sign, so a measurement
                            // of 12 is written as %%C12.
                            dim.DimensionText = "%%C" + (Math.Round(dim.Measurement, dim.Dimdec)).ToString();
                            dim.DowngradeOpen();
                        }

                        if (DimensionText.Contains("<>"))
                        {
                            dim.UpgradeOpen();
                            dim.DimensionText = DimensionText.Replace("<>",
                                "%%C" + (Math.Round(dim.Measurement, dim.Dimdec)).ToString());
                            dim.DowngradeOpen();
                        }
                    }

                    if (dim.GetType() == typeof(RadialDimension) || dim.GetType() == typeof(RadialDimensionLarge))
                    {
                        if (DimensionText == "" || DimensionText == null)
                        {
                            dim.UpgradeOpen();
                            // Radius values get an R prefix: 6 gives R6, and "<> TYP" becomes "R6
                            // TYP".
                            dim.DimensionText = "R" + (Math.Round(dim.Measurement, dim.Dimdec)).ToString();
                            dim.DowngradeOpen();
                        }

                        if (DimensionText.Contains("<>"))
                        {
                            dim.UpgradeOpen();
                            dim.DimensionText = DimensionText.Replace("<>",
                                "R" + (Math.Round(dim.Measurement, dim.Dimdec)).ToString());
                            dim.DowngradeOpen();
                        }
                    }
                }

                trans.Commit();
            }
        }

        [CommandMethod("XSCD")]
        public void XSCD_Command()
        {
            // Opening the palette is done entirely by PrivateTools.AddPalette.
            PrivateTools.AddPalette();
        }

        [CommandMethod("YDSF", CommandFlags.UsePickSet)]
        public void YDSF_Command()
        {
            Document doc = Application.DocumentManager.MdiActiveDocument; //当前文档
            Database db = doc.Database;
            Editor ed = doc.Editor;
            using (Transaction trans = db.TransactionManager.StartTransaction())
            {
                List<Entity> EntityList = new List<Entity>();
                // Uses the same selection rule as XGCC, but keeps every selected entity, not just
                // dimensions.
                PromptSelectionResult psr = ed.SelectImplied();
                if (psr.Status == PromptStatus.OK)
                {
                    SelectionSet set = psr.Value;
                    for (int i = 0; i < set.Count; i++)
                    {
                        Entity entity = (Entity)trans.GetObject(set[i].ObjectId, OpenMode.ForRead);
                        EntityList.Add(entity);
                    }
                }
                else
                {
                    psr = ed.GetSelection();
                    if (psr.Status == PromptStatus.OK)
                    {
                        ed.SetImpliedSelection(psr.Value.GetObjectIds());
                        SelectionSet set = psr.Value;
                        for (int i = 0; i < set.Count; i++)
                        {
                            Entity entity = (Entity)trans.GetObject(set[i].ObjectId, OpenMode.ForRead);
                            EntityList.Add(entity);
                        }
                    }
                    else
                    {
                        return;
                    }
                }

                PromptPointOptions ppo = new PromptPointOptions("\n指定第一个角点");
                PromptPointResult ppr = ed.GetPoint(ppo);
                Point3d point1 = new Point3d();

                if (ppr.Status == PromptStatus.OK)
                {
                    point1 = ppr.Value;
                }
                else
                {
                    return;
                }

                // GetCorner draws a rubber-band rectangle from the first corner. The two corners
                // may come in any order, since width and height use absolute values.
                PromptCornerOptions pco = new PromptCornerOptions("\n指定第二个角点", point1);
                PromptPointResult ppr2 = ed.GetCorner(pco);
                Point3d point2 = new Point3d();

                if (ppr2.Status == PromptStatus.OK)
                {
                    point2 = ppr2.Value;
                }
                else
                {
                    return;
                }

                var width = Math.Abs(point1.X - point2.X);
                var height = Math.Abs(point1.Y - point2.Y);
                // pointz is the centre of the target box: the selection is moved there and scaled
                // about it.
                Point3d pointz = new Point3d((point1.X + point2.X) / 2, (point1.Y + point2.Y) / 2, 0);
                var xlist = new List<double>();
                var ylist = new List<double>();
                for (int i = 0; i < EntityList.Count; i++)
                {
                    // Entities whose extents cannot be computed are skipped silently and do not
                    // affect the fit.
                    try
                    {
                        Extents3d extents = EntityList[i].GeometricExtents;
                        xlist.Add(extents.MinPoint.X);
                        xlist.Add(extents.MaxPoint.X);
                        ylist.Add(extents.MinPoint.Y);
                        ylist.Add(extents.MaxPoint.Y);
                    }
                    catch
                    {
                    }
                }

                // The bounding box of all collected extents gives the content size, and point3 is
                // its centre.
                var width2 = xlist.Max() - xlist.Min();
                var height2 = ylist.Max() - ylist.Min();
                var point3 = new Point3d((xlist.Min() + xlist.Max()) / 2, (ylist.Min() + ylist.Max()) / 2, 0);
                var bili = 1.0;
                // Compares aspect ratios. If the target box is relatively taller than the content,
                // width limits the fit; otherwise height does. Example: a 200 by 100 box (0.5) and
                // 50 by 50 content (1.0) give scale 0.95 × 100 / 50 = 1.9, so the content becomes
                // 95 by 95.
                if (height / width > height2 / width2)
                {
                    bili = 0.95 * width / width2;
                }
                else
                {
                    bili = 0.95 * height / height2;
                }

                // The move is applied before the scale. After the move the content centre sits on
                // pointz, so scaling about pointz keeps it centred and leaves 5% of the limiting
                // side free.
                Matrix3d mtx = Matrix3d.Displacement(new Vector3d(pointz.X - point3.X, pointz.Y - point3.Y, 0.0));
                Matrix3d mtx1 = Matrix3d.Scaling(bili, pointz);
                for (int i = 0; i < EntityList.Count; i++)
                {
                    Entity entity = EntityList[i];
                    // Entities were opened for read, so each one is upgraded for the two
                    // transforms and then downgraded again.
                    entity.UpgradeOpen();
                    entity.TransformBy(mtx);
                    entity.TransformBy(mtx1);
                    entity.DowngradeOpen();
                }

                trans.Commit();
            }
        }

        /// <summary>
        /// The host calls this when the assembly loads. All set-up is done in
        /// PrivateTools.Initialize.
        /// </summary>
        public void Initialize()
        {
            PrivateTools.Initialize();
        }

        /// <summary>
        /// The host calls this on unload. All clean-up is done in PrivateTools.Terminate.
        /// </summary>
        public void Terminate()
        {
            PrivateTools.Terminate();
        }
    }
}
