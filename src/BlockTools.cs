/*
 * Creates block references and block definitions and puts entities into the model space of a
 * Database. The single-entity AddToModelSpace and GetBlockTableRecords start and commit their own
 * transaction. The other methods open objects through ObjectId.GetObject or the
 * TransactionManager, so the caller must have a transaction running and commit it. Wblock turns a
 * DWG file into a block definition, which the name-based AddBlockReference then inserts, and
 * Explode undoes an insert.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Windows;
using System.Linq;

using ZwSoft.ZwCAD.DatabaseServices;
using ZwSoft.ZwCAD.Geometry;
using StringTools = ZW.NET.StringTools;
using PointTools = ZW.NET.PointTools;

namespace ZW.NET {
  public static class BlockTools {
    public static int TabCount = 0;
    public static BlockReference AddBlockReference(string layer, ObjectId btrId, Point3d position, Scale3d scale, double rotateAngle) {
      BlockReference brf = new BlockReference(position, btrId) {
        Layer = layer,
        ScaleFactors = scale,
        Rotation = rotateAngle
      };

      return brf;
    }

    /// <summary>
    /// Only the Database of spaceId is used: the reference always goes to model space through the
    /// single-entity AddToModelSpace, which commits in its own transaction.
    /// </summary>
    public static ObjectId AddBlockReference(this ObjectId spaceId, string layer, ObjectId btrId, Point3d position, Scale3d scale, double rotateAngle) {
      BlockReference brf = AddBlockReference(layer, btrId, position, scale, rotateAngle);

      return spaceId.Database.AddToModelSpace(brf);
    }

    /// <summary>
    /// blockName is passed to Wblock as a DWG file path, so the file is read into a new definition
    /// unless a definition with the generated name already exists.
    /// </summary>
    public static ObjectId AddBlockReference(this ObjectId spaceId, string layer, string blockName, Point3d position, Scale3d scale, double rotateAngle) {
      ObjectId btrId = spaceId.Database.Wblock(blockName);

      return spaceId.AddBlockReference(layer, btrId, position, scale, rotateAngle);
    }

    /// <summary>
    /// Unlike the other overloads, the reference goes into the space given by spaceId. Each
    /// attribute definition of the block gets a reference placed through the block transform. Its
    /// text is replaced when attNameValues holds the tag in upper case, so keys must be upper case
    /// to match; otherwise the definition's default stays. attNameValues is read only when the
    /// block has attribute definitions.
    /// </summary>
    public static ObjectId AddBlockReference(this ObjectId spaceId, string layer, ObjectId btrId, Point3d position, Scale3d scale, double rotateAngle, Dictionary<string, string> attNameValues) {
      Database db = spaceId.Database;
      BlockTableRecord spaceBtr = spaceId.GetObject(OpenMode.ForWrite) as BlockTableRecord;
      BlockTableRecord blockBtr = btrId.GetObject(OpenMode.ForRead) as BlockTableRecord;
      BlockReference brf = AddBlockReference(layer, btrId, position, scale, rotateAngle);

      spaceBtr.AppendEntity(brf);
      spaceBtr.DowngradeOpen();

      if (blockBtr.HasAttributeDefinitions) {
        foreach (ObjectId attId in blockBtr) {
          if (attId.GetObject(OpenMode.ForRead) is AttributeDefinition attDef) {
            AttributeReference attRef = new AttributeReference();
            attRef.SetAttributeFromBlock(attDef, brf.BlockTransform);
            attRef.Position = attDef.Position.TransformBy(brf.BlockTransform);
            attRef.Rotation = attDef.Rotation;
            attRef.AdjustAlignment(db);

            if (attNameValues.ContainsKey(attDef.Tag.ToUpper())) {

              attRef.TextString = attNameValues[attDef.Tag.ToUpper()];
            }

            brf.AttributeCollection.AppendAttribute(attRef);
            db.TransactionManager.AddNewlyCreatedDBObject(attRef, true);
          }
        }
      }

      db.TransactionManager.AddNewlyCreatedDBObject(brf, true);

      return brf.ObjectId;
    }

    public static void AddBlockReference(this List<Entity> ents, string layer, ObjectId btrId, Point3d position, Scale3d scale, double rotateAngle) {
      ents.Add(AddBlockReference(layer, btrId, position, scale, rotateAngle));
    }

    /// <summary>
    /// The entities are appended to a new record named by StringTools.BLK_NAME before the record
    /// joins the block table.
    /// </summary>
    public static ObjectId AddBlockTableRecord(this Database db, List<Entity> ents) {
      ObjectId btrId = ObjectId.Null;
      BlockTable bt = db.BlockTableId.GetObject(OpenMode.ForWrite) as BlockTable;
      BlockTableRecord btr = new BlockTableRecord() {
        Name = StringTools.BLK_NAME()
      };

      ents.ForEach(ent => {
        btr.AppendEntity(ent);
      });

      btrId = bt.Add(btr);
      db.TransactionManager.AddNewlyCreatedDBObject(btr, true);
      bt.DowngradeOpen();

      return btrId;
    }

    /// <summary>
    /// Returns the existing definition when the block table already has the name, without reading
    /// the file. Otherwise an empty record is added first, so the file's current-space entities can
    /// be cloned into it as owner. With DuplicateRecordCloning.Ignore, layers, styles and other
    /// symbol records whose names already exist in db are kept and not overwritten.
    /// </summary>
    public static ObjectId Wblock(this Database db, string fileName, bool useDefaultName = false) {
      ObjectId btrId = ObjectId.Null;

      BlockTable bt = db.BlockTableId.GetObject(OpenMode.ForWrite) as BlockTable;
      string name = StringTools.BLK_NAME();
      if (useDefaultName) {
        name = StringTools.GetMainName(fileName);
      }

      if (bt.Has(name)) {
        btrId = bt[name];

        bt.DowngradeOpen();
      } else {
        BlockTableRecord btr = new BlockTableRecord() {
          Name = name
        };

        btrId = bt.Add(btr);
        db.TransactionManager.AddNewlyCreatedDBObject(btr, true);
        bt.DowngradeOpen();

        // The side database has no document and is read only for cloning, then disposed, also when
        // reading or cloning fails.
        using (Database extDb = new Database(false, true)) {
          extDb.ReadDwgFile(fileName, FileShare.Read, true, null);
          ObjectIdCollection ids = new ObjectIdCollection();
          using (Transaction ts = extDb.TransactionManager.StartTransaction()) {
            BlockTableRecord extBtr = (BlockTableRecord)ts.GetObject(extDb.CurrentSpaceId, OpenMode.ForRead);
            foreach (ObjectId id in extBtr) {
              ids.Add(id);
            }

            IdMapping mapping = new IdMapping();
            extDb.WblockCloneObjects(ids, btrId, mapping, DuplicateRecordCloning.Ignore, false);
            ts.Commit();
          }
        }
      }

      return btrId;
    }

    /// <summary>
    /// Works in its own transaction, so the entity is committed to model space when this returns.
    /// </summary>
    public static ObjectId AddToModelSpace(this Database db, Entity ent) {
      ObjectId entId = ObjectId.Null;
      using (Transaction ts = db.TransactionManager.StartTransaction()) {
        BlockTable bt = ts.GetObject(db.BlockTableId, OpenMode.ForRead) as BlockTable;
        BlockTableRecord space = ts.GetObject(bt[BlockTableRecord.ModelSpace], OpenMode.ForWrite) as BlockTableRecord;
        entId = space.AppendEntity(ent);
        ts.AddNewlyCreatedDBObject(ent, true);
        ts.Commit();
      }

      return entId;
    }

    /// <summary>
    /// Opens model space through the TransactionManager and adds each entity to the caller's
    /// running transaction; nothing is committed here. The List overload below does the same.
    /// </summary>
    public static ObjectIdCollection AddToModelSpace(this Database db, params Entity[] ents) {
      ObjectIdCollection entIds = new ObjectIdCollection();
      TransactionManager tm = db.TransactionManager;
      BlockTableRecord btr = (BlockTableRecord)tm.GetObject(SymbolUtilityServices.GetBlockModelSpaceId(db), OpenMode.ForWrite);
      foreach (var ent in ents) {
        entIds.Add(btr.AppendEntity(ent));
        tm.AddNewlyCreatedDBObject(ent, true);
      }
      btr.DowngradeOpen();

      return entIds;
    }

    public static ObjectIdCollection AddToModelSpace(this Database db, List<Entity> ents) {
      ObjectIdCollection entIds = new ObjectIdCollection();
      TransactionManager tm = db.TransactionManager;
      BlockTableRecord btr = (BlockTableRecord)tm.GetObject(SymbolUtilityServices.GetBlockModelSpaceId(db), OpenMode.ForWrite);
      foreach (var ent in ents) {
        entIds.Add(btr.AppendEntity(ent));
        tm.AddNewlyCreatedDBObject(ent, true);
      }
      btr.DowngradeOpen();

      return entIds;
    }

    /// <summary>
    /// Each id must be a block table record in the working database. Each round collects the
    /// definitions of BlockReference entities inside the last round's new definitions and keeps
    /// only ones not seen yet. It ends when a round finds none or after 1000 rounds. Example: A
    /// holds a reference to B, and B to C and A; the rounds find B, then C, then nothing new,
    /// giving A, B, C.
    /// </summary>
    public static List<ObjectId> GetBlockTableRecords(this List<ObjectId> ids) {
      List<ObjectId> res = new List<ObjectId>();

      Database db = HostApplicationServices.WorkingDatabase;
      using (Transaction ts = db.TransactionManager.StartTransaction()) {
        ids = ids.Distinct().ToList();
        List<ObjectId> rows = new List<ObjectId>();
        List<ObjectId> newIds = new List<ObjectId>();
        rows = ids;
        newIds = ids;

        for (int i = 0; newIds.Count > 0 && i < 1000; i++) {
          List<ObjectId> tempIds = new List<ObjectId>();
          for (int j = 0; j < newIds.Count; j++) {
            BlockTableRecord space = (BlockTableRecord)ts.GetObject(newIds[j], OpenMode.ForRead);
            foreach (ObjectId id in space) {
              var ent = (Entity)ts.GetObject(id, OpenMode.ForRead);
              // Exact type match, so objects of types derived from BlockReference are not
              // followed.
              if (ent.GetType() == typeof(BlockReference)) {
                BlockReference block = (BlockReference)ent;
                tempIds.Add(block.BlockTableRecord);
              }
            }
          }

          tempIds = tempIds.Distinct().ToList();
          tempIds = tempIds.Except(rows).ToList();
          // rows is rebuilt before newIds is cleared, because in the first round ids, rows and
          // newIds are one list, and clearing it first would drop the starting ids.
          rows = rows.Union(tempIds).ToList();
          newIds.Clear();
          newIds = tempIds;
        }

        res = rows.Distinct().ToList();

        ts.Commit();
      }

      return res;
    }

    /// <summary>
    /// The tag is compared case-sensitively. If several attributes match, the last one's text is
    /// returned, and an empty string when none does.
    /// </summary>
    public static string GetAttribute(this ObjectId brId, string tag) {
      string s = "";
      BlockReference brf = (BlockReference)brId.GetObject(OpenMode.ForRead);
      foreach (ObjectId attId in brf.AttributeCollection) {
        AttributeReference att = (AttributeReference)attId.GetObject(OpenMode.ForRead);
        if (att.Tag == tag) {
          s = att.TextString;
        }
      }

      return s;
    }

    public static void Explode(this ObjectId brId) {
      Database db = HostApplicationServices.WorkingDatabase;
      BlockReference br = (BlockReference)brId.GetObject(OpenMode.ForWrite);

      // The pieces go into the space that owns the reference, and only then is the reference
      // erased.
      br.ExplodeToOwnerSpace();
      br.Erase();

      BlockTable bt = (BlockTable)db.BlockTableId.GetObject(OpenMode.ForWrite);
      // Reading the name after Erase still works because the object stays open in the transaction.
      // The definition goes only with its last reference; other references keep it.
      ObjectId id = bt[br.Name];
      BlockTableRecord btr = (BlockTableRecord)id.GetObject(OpenMode.ForWrite);
      if (btr.GetBlockReferenceIds(true, false).Count == 0) {
        btr.Erase();
      }
      bt.DowngradeOpen();
    }
  }
}
