/*
 * Normalises the active drawing to a fixed set of eight layers. StandardLayer unlocks layers and
 * gathers top-level and block-definition entities. It moves each entity onto a standard layer
 * chosen from its linetype or colour, resets colour, linetype and lineweight to ByLayer, flattens
 * some geometry to Z 0 and restyles dimensions. It then purges the drawing and calls
 * StandardLayerInitialize again. StandardLayerInitialize loads linetypes and creates or corrects
 * the layers through AddLayer, which looks linetypes up with GetLineType. These helpers open
 * objects with ObjectId.GetObject, so they need a transaction already open on the database.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using ZwSoft.ZwCAD.Colors;
using ZwSoft.ZwCAD.DatabaseServices;
using ZwSoft.ZwCAD.EditorInput;
using ZwSoft.ZwCAD.Geometry;
using ZWCAD;

namespace ZW.NET
{
    public static partial class LayerTools
    {
        //标准图层
        public static void StandardLayer()
        {

            ZwSoft.ZwCAD.ApplicationServices.Document doc = ZwSoft.ZwCAD.ApplicationServices.Application.DocumentManager.MdiActiveDocument;
            ZwSoft.ZwCAD.DatabaseServices.Database db = doc.Database;
            Editor ed = doc.Editor;

            // Scratch points reused by the Z-flattening step for every line, circle, arc and block
            // reference.
            ZwSoft.ZwCAD.Geometry.Point3d originalStart = new ZwSoft.ZwCAD.Geometry.Point3d();
            ZwSoft.ZwCAD.Geometry.Point3d originalEnd = new ZwSoft.ZwCAD.Geometry.Point3d();
            using (ZwSoft.ZwCAD.ApplicationServices.DocumentLock docLock = doc.LockDocument())
            {
                // All edits below go through this one outer transaction under the document lock;
                // an exception before Commit rolls back the entity and layer changes made through
                // it.
                using (Transaction trans = db.TransactionManager.StartTransaction())
                {
                    //声明是否存在Defpoints层
                    bool isDefpoints = false;
                    //初始化标准图层
                    StandardLayerInitialize();
                    //获取层表
                    LayerTable lt = db.LayerTableId.GetObject(OpenMode.ForRead) as LayerTable;
                    //存储被锁定的图层
                    List<string> lockList = new List<string>();
                    //解锁所有被锁定的图层并记录
                    foreach (ObjectId id in lt)
                    {
                        LayerTableRecord ltr = trans.GetObject(id, OpenMode.ForRead) as LayerTableRecord;
                        if (ltr.Name != "0" || ltr.Name != "1" || ltr.Name != "2" || ltr.Name != "3" || ltr.Name != "4" || ltr.Name != "5" || ltr.Name != "Defpoints" || ltr.Name != "DIM")
                        {
                            // Locked layers are unlocked so that entities on them can be opened
                            // for write later; their names are kept so the same layers can be
                            // locked again after purging.
                            if (ltr.IsLocked)
                            {
                                ltr.UpgradeOpen();
                                ltr.IsLocked = false;
                                ltr.DowngradeOpen();
                                lockList.Add(ltr.Name);
                            }
                        }
                    }
                    //当前图层不是标准图层时切换到0层
                    if (db.Clayer.IsNull)
                    {
                        db.Clayer = db.LayerZero;
                    }
                    else
                    {
                        LayerTableRecord ltr = trans.GetObject(db.Clayer, OpenMode.ForRead) as LayerTableRecord;
                        // The current layer moves to 0 unless it is one of the eight standard
                        // names, because a layer that is current cannot be purged later.
                        if (ltr.Name != "0" && ltr.Name != "1" && ltr.Name != "2" && ltr.Name != "3" && ltr.Name != "4" && ltr.Name != "5" && ltr.Name != "Defpoints" && ltr.Name != "DIM")
                        {
                            db.Clayer = db.LayerZero;
                        }
                    }


                    //收集图面所有实体，含块内实体以及块外实体
                    List<Entity> allEnts = new List<Entity>();
                    // Block definition ids taken from the block references found; they are used to
                    // reach the entities inside those definitions.
                    List<ObjectId> blocks = new List<ObjectId>();
                    //收集图面所有实体
                    PromptSelectionResult selRes = ed.SelectAll();
                    if (selRes.Status == PromptStatus.OK)
                    {
                        for (int i = 0; i < selRes.Value.Count; i++)
                        {
                            Entity ent = (Entity)trans.GetObject(selRes.Value[i].ObjectId, OpenMode.ForRead);
                            // This is an exact type comparison, so classes derived from
                            // BlockReference are not treated as blocks and go through the else
                            // branch as ordinary entities.
                            if (ent.GetType() == typeof(BlockReference))
                            {
                                BlockReference br = (BlockReference)ent;
                                // References with this block name are erased and not collected, so
                                // they take no part in the layer conversion.
                                if (br.Name.ToUpper() == "PCCAD_TEMPLATE")//删除PCCAD图框
                                {
                                    ent.UpgradeOpen();
                                    ent.Erase();
                                    ent.DowngradeOpen();
                                }
                                else
                                {
                                    allEnts.Add(ent);
                                    blocks.Add(br.BlockTableRecord);
                                }
                            }
                            else if (ent.GetType() != typeof(ProxyEntity))
                            {
                                // Proxy entities are left out of the conversion.
                                allEnts.Add(ent);
                            }
                        }
                    }
                    //收集图面所有块内实体
                    blocks = BlockTools.GetBlockTableRecords(blocks);
                    // Every entity inside each returned definition is collected, so a change
                    // applies once per definition rather than once per reference.
                    for (int i = 0; i < blocks.Count; i++)
                    {
                        BlockTableRecord btr = (BlockTableRecord)trans.GetObject(blocks[i], OpenMode.ForRead);
                        foreach (ObjectId id in btr)
                        {
                            Entity ent = (Entity)trans.GetObject(id, OpenMode.ForRead);
                            allEnts.Add(ent);
                        }
                    }

                    //图层转换
                    for (int i = 0; i < allEnts.Count; i++)
                    {
                        Entity ent = allEnts[i];
                        //提升使用写入等级
                        ent.UpgradeOpen();
                        //转换图层
                        if (ent.Layer != "0" && ent.Layer != "1" && ent.Layer != "2" && ent.Layer != "3" && ent.Layer != "4" && ent.Layer != "5" && ent.Layer != "Defpoints" && ent.Layer != "DIM")
                        {
                            // The entity's effective linetype and colour are resolved first. A
                            // ByLayer linetype falls back to the layer's linetype name in upper
                            // case, and colour index 256 (ByLayer) falls back to the layer's
                            // colour index.
                            string lineType = "";
                            int color = 0;
                            //图层线型和颜色
                            LayerTableRecord ltr = trans.GetObject(GetLayer(db, ent.Layer), OpenMode.ForRead) as LayerTableRecord;
                            LinetypeTableRecord ltyr = trans.GetObject(ltr.LinetypeObjectId, OpenMode.ForRead) as LinetypeTableRecord;
                            //实体线型
                            if (ent.Linetype.ToUpper() == "BYLAYER")
                            {
                                lineType = ltyr.Name.ToUpper();
                            }
                            else
                            {
                                lineType = ent.Linetype;
                            }
                            //实体颜色
                            if (ent.ColorIndex == 256)
                            {
                                color = ltr.Color.ColorIndex;
                            }
                            else
                            {
                                color = ent.ColorIndex;
                            }

                            // Linetype takes precedence over colour. The checks run in order, so a
                            // name matching several keys ends on the last matching layer. Example:
                            // a ByLayer entity on a layer that uses DASHED2 resolves to DASHED2
                            // and moves to layer 3, while a CONTINUOUS entity of colour 4 falls to
                            // the switch and moves to DIM.
                            if (lineType.Contains("CENTER") || lineType.Contains("HIDDEN") || lineType.Contains("DASHED") || lineType.Contains("PHANTOM"))
                            {
                                if (lineType.Contains("CENTER"))
                                {
                                    ent.Layer = "2";
                                }
                                if (lineType.Contains("HIDDEN") || lineType.Contains("DASHED"))
                                {
                                    ent.Layer = "3";
                                }
                                if (lineType.Contains("PHANTOM"))
                                {
                                    ent.Layer = "4";
                                }
                            }
                            else
                            {
                                // Colour map: 3 goes to layer 1, 2 to layer 5, 4 to DIM, and every
                                // other index, including ByBlock 0, goes to layer 0.
                                switch (color)
                                {
                                    case 3:
                                        ent.Layer = "1"; break;
                                    case 2:
                                        ent.Layer = "5"; break;
                                    case 4:
                                        ent.Layer = "DIM"; break;
                                    default:
                                        ent.Layer = "0"; break;
                                }
                            }
                        }

                        // This runs before the linetype is reset to ByLayer below. An entity
                        // already on layer 0, or just sent there, therefore still moves to 2, 3 or
                        // 4 by its own linetype name, and this test is case-sensitive.
                        if (ent.Layer == "0")
                        {
                            if (ent.Linetype.Contains("CENTER"))
                            {
                                ent.Layer = "2";
                            }
                            if (ent.Linetype.Contains("HIDDEN") || ent.Linetype.Contains("DASHED"))
                            {
                                ent.Layer = "3";
                            }
                            if (ent.Linetype.Contains("PHANTOM"))
                            {
                                ent.Layer = "4";
                            }
                        }

                        // Only an entity of exact type DBText on DIM with colour 3 keeps its
                        // explicit colour. Every other entity takes ByLayer colour (256), so its
                        // appearance now comes from the standard layer definition.
                        if (ent.Layer == "DIM" && ent.ColorIndex == 3 && ent.GetType() == typeof(DBText))
                        {
                        }
                        else
                        {
                            ent.ColorIndex = 256;
                        }
                        //如果实体图层是"DIM"，并且颜色为绿色3，而且是文本类型，不为ByLayer

                        ent.Linetype = "ByLayer";
                        // With linetype and lineweight also set to ByLayer, the layer settings
                        // from StandardLayerInitialize decide how the entity draws.
                        ent.LineWeight = LineWeight.ByLayer;


                        // Records that some processed entity sits on Defpoints, so the user is
                        // warned once after the loop.
                        if (ent.Layer.ToUpper() == "Defpoints".ToUpper())
                        {
                            isDefpoints = true;
                        }

                        //重置对象的Z坐标为0
                        if (ent.GetType() == typeof(BlockReference))
                        {
                            BlockReference br = ent as BlockReference;
                            originalStart = br.Position;
                            originalStart = new ZwSoft.ZwCAD.Geometry.Point3d(originalStart.X, originalStart.Y, 0);
                            br.Position = originalStart;
                        }
                        if (ent.GetType() == typeof(Line))
                        {
                            Line line = ent as Line;
                            originalStart = line.StartPoint;
                            originalEnd = line.EndPoint;
                            originalStart = new ZwSoft.ZwCAD.Geometry.Point3d(originalStart.X, originalStart.Y, 0);
                            originalEnd = new ZwSoft.ZwCAD.Geometry.Point3d(originalEnd.X, originalEnd.Y, 0);
                            line.StartPoint = originalStart;
                            line.EndPoint = originalEnd;
                        }
                        if (ent.GetType() == typeof(Circle))
                        {
                            Circle cir = ent as Circle;
                            originalStart = cir.Center;
                            originalStart = new ZwSoft.ZwCAD.Geometry.Point3d(originalStart.X, originalStart.Y, 0);
                            cir.Center = originalStart;
                        }
                        if (ent.GetType() == typeof(Arc))
                        {
                            Arc arc = ent as Arc;
                            originalStart = arc.Center;
                            originalStart = new ZwSoft.ZwCAD.Geometry.Point3d(originalStart.X, originalStart.Y, 0);
                            arc.Center = originalStart;
                        }
                        // BaseType matches only classes derived directly from Dimension, and every
                        // such dimension is forced onto DIM, overriding the layer chosen above.
                        if (ent.GetType().BaseType == typeof(Dimension))
                        {
                            Dimension dim = ent as Dimension;
                            dim.Layer = "DIM";
                            // Decimal places and length factor are saved before the style change
                            // and written back after it, so the switch to TH_GBDIM keeps the
                            // dimension's own precision and scale. If the assignment throws, the
                            // dimension keeps its old style.
                            int Dimdec = dim.Dimdec;
                            double Dimlfac = dim.Dimlfac;
                            if (dim.DimensionStyleName.ToUpper() != "TH_GBDIM")
                            {
                                try
                                {
                                    dim.DimensionStyleName = "TH_GBDIM";
                                    dim.Dimdec = Dimdec;
                                    dim.Dimlfac = Dimlfac;
                                }
                                catch
                                {

                                }
                            }
                        }
                        //恢复实体层次
                        ent.DowngradeOpen();
                    }
                    //转换标准线型
                    double DIMSCALE = (double)ZwSoft.ZwCAD.ApplicationServices.Application.GetSystemVariable("DIMSCALE");
                    // Linetype scale is set equal to the dimension scale, so DIMSCALE 50 gives
                    // LTSCALE 50. GetSystemVariable returns a boxed double here, hence the cast.
                    ZwSoft.ZwCAD.ApplicationServices.Application.SetSystemVariable("LTSCALE", DIMSCALE);


                    //清理图层
                    ZcadDocument currentDoc = (ZwSoft.ZwCAD.ApplicationServices.Application.ZcadApplication as ZcadApplication).ActiveDocument;

                    // The purge runs through the COM document object. It is repeated because one
                    // pass frees only unreferenced objects, and removing them can leave others
                    // unreferenced for the next pass, such as a linetype used only by a purged
                    // layer.
                    currentDoc.PurgeAll();
                    currentDoc.PurgeAll();
                    currentDoc.PurgeAll();



                    // Called again because purging can remove standard layers and linetypes that
                    // no entity uses; afterwards all eight layers exist with their set colours and
                    // linetypes.
                    StandardLayerInitialize();

                    //恢复被锁定的图层
                    if (lockList.Count > 0)
                    {
                        // The layer table is walked again because layers may have been purged.
                        // Only surviving, non-erased layers whose names were recorded are locked
                        // again.
                        foreach (ObjectId id in lt)
                        {
                            LayerTableRecord ltr = trans.GetObject(id, OpenMode.ForRead) as LayerTableRecord;
                            if (!ltr.IsErased)
                            {
                                for (int i = 0; i < lockList.Count; i++)
                                {
                                    if (ltr.Name == lockList[i])
                                    {
                                        ltr.UpgradeOpen();
                                        ltr.IsLocked = true;
                                        ltr.DowngradeOpen();
                                        break;
                                    }
                                }
                            }
                        }
                    }

                    if (isDefpoints)
                    {
                        MessageBox.Show("图形中存在Defpoints层", "标准图层", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    }
                    // Nothing done through this transaction persists until this commit. That
                    // includes the layers and linetypes added by the nested transactions in
                    // StandardLayerInitialize.
                    trans.Commit();
                }
            }
        }

        //初始化标准图层
        public static void StandardLayerInitialize()
        {
            // Works on the working database, so it affects whichever drawing is current when it is
            // called.
            Database db = HostApplicationServices.WorkingDatabase;
            //添加标准线型
            db.StandardLineType();
            //添加标准图层：0层、1层、2层、3层、4层、5层、Defpoints、DIM 
            AddLayer(db, "0", 7, "CONTINUOUS");
            // Each call creates the layer or corrects it to the colour index and linetype given
            // here; for example, layer 2 gets colour 1 with CENTER.
            AddLayer(db, "1", 3, "CONTINUOUS");
            AddLayer(db, "2", 1, "CENTER");
            AddLayer(db, "3", 6, "HIDDEN");
            AddLayer(db, "4", 4, "PHANTOM");
            AddLayer(db, "5", 2, "CONTINUOUS");
            AddLayer(db, "Defpoints", 7, "CONTINUOUS");
            AddLayer(db, "DIM", 4, "CONTINUOUS");

        }
        //添加标准线型到db
        public static void StandardLineType(this Database db)
        {
            // Runs in its own transaction, which becomes nested when a caller already has one
            // open, as StandardLayer does.
            using (Transaction tr = db.TransactionManager.StartTransaction())
            {
                LinetypeTable lt = db.LinetypeTableId.GetObject(OpenMode.ForRead) as LinetypeTable;

                // LoadLineTypeFile throws when the linetype is already loaded or cannot be loaded.
                // Each load has its own try, so one failure does not stop the others, and repeated
                // calls leave loaded linetypes as they are.
                try
                {
                    db.LoadLineTypeFile("CENTER", "zwcadiso.lin");
                }
                catch
                {
                }
                try
                {
                    db.LoadLineTypeFile("HIDDEN", "zwcadiso.lin");
                }
                catch
                {
                }
                try
                {
                    db.LoadLineTypeFile("PHANTOM", "zwcadiso.lin");
                }
                catch
                {
                }
                tr.Commit();
            }
        }

        //添加图层
        public static ObjectId AddLayer(this Database db, string layerName, short colorIndex, string lineTypeName)
        {
            // Stays ObjectId.Null when any step throws, because the catch below discards the
            // error, so callers receive Null rather than an exception.
            ObjectId layerId = ObjectId.Null;
            try
            {
                ObjectId lineTypeId = GetLineType(db, lineTypeName);
                //记录是否已存在图层。若存在，只修改颜色和线型
                bool isExisted = false;
                // ObjectId.GetObject opens through the database's top transaction, so a
                // transaction must already be open when AddLayer runs.
                LayerTable lt = db.LayerTableId.GetObject(OpenMode.ForRead) as LayerTable;
                foreach (ObjectId id in lt)
                {
                    if (!id.IsErased)
                    {
                        LayerTableRecord ltr = id.GetObject(OpenMode.ForRead) as LayerTableRecord;
                        // The name comparison is case-sensitive and stops at the first live record
                        // with that name.
                        if (ltr.Name == layerName)//若存在
                        {
                            layerId = id;
                            // An existing layer is opened for write only when its colour index or
                            // linetype differs, so a matching layer stays unmodified.
                            if (ltr.Color.ColorIndex != colorIndex || ltr.LinetypeObjectId != lineTypeId)
                            {
                                ltr.UpgradeOpen();
                                ltr.Color = Color.FromColorIndex(ColorMethod.ByAci, colorIndex);
                                ltr.LinetypeObjectId = lineTypeId;
                                ltr.DowngradeOpen();
                            }
                            isExisted = true;
                            break;
                        }
                    }
                }

                if (!isExisted)//如果图层不存在
                {
                    LayerTableRecord ltr = new LayerTableRecord();
                    ltr.Name = layerName;
                    ltr.Color = Color.FromColorIndex(ColorMethod.ByAci, colorIndex);
                    ltr.LinetypeObjectId = lineTypeId;
                    lt.UpgradeOpen();
                    layerId = lt.Add(ltr);
                    // Registering the new record with the transaction manager makes it commit or
                    // roll back together with the open transaction.
                    db.TransactionManager.AddNewlyCreatedDBObject(ltr, true);
                    lt.DowngradeOpen();
                }
            }
            catch
            {
            }
            return layerId;
        }

        //获取数据库中已有的线型
        public static ObjectId GetLineType(this Database db, string lineTypeName)
        {
            // The name is compared without regard to case, as linetype names are. ObjectId.Null
            // is returned when the linetype is not loaded.
            ObjectId lineTypeId = ObjectId.Null;
            // Opens records through the top transaction and skips erased ids.
            LinetypeTable lt = db.LinetypeTableId.GetObject(OpenMode.ForRead) as LinetypeTable;
            foreach (ObjectId id in lt)
            {
                if (!id.IsErased)
                {
                    LinetypeTableRecord ltr = id.GetObject(OpenMode.ForRead) as LinetypeTableRecord;
                    if (ltr.Name.ToUpper() == lineTypeName.ToUpper())
                    {
                        lineTypeId = id;
                        break;
                    }
                }
            }
            return lineTypeId;
        }

        //获取数据库中已有的图层
        public static ObjectId GetLayer(this Database db, string layerName)
        {
            ObjectId layerId = ObjectId.Null;
            ObjectId layerTableId = db.LayerTableId;
            LayerTable lt = layerTableId.GetObject(OpenMode.ForRead) as LayerTable;
            foreach (ObjectId id in lt)
            {
                if (!id.IsErased)
                {
                    LayerTableRecord ltr = id.GetObject(OpenMode.ForRead) as LayerTableRecord;
                    // Unlike GetLineType, this name test is case-sensitive; ObjectId.Null is
                    // returned when no live layer matches.
                    if (ltr.Name == layerName)
                    {
                        layerId = id;
                        break;
                    }
                }
            }
            return layerId;
        }
    }
}
