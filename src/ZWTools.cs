/*
 * Turns the block references in the current space of the active drawing into BomItems, checks
 * their codes against the code database through DataTools, and writes unit weights back into the
 * 单重 attribute. GetBomItem and the int overload of SetWeight pick parts-list rows by the same
 * test: a reference whose tags include both 序号 and 代号. That overload gathers the matching rows in
 * its own read transaction, then hands each one to the ObjectId overload, which locks the document
 * and writes in a transaction of its own. CheckBomItem reads only the list it is given, never the
 * drawing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ZwSoft.ZwCAD.ApplicationServices;
using ZwSoft.ZwCAD.DatabaseServices;
using Application = ZwSoft.ZwCAD.ApplicationServices.Application;

namespace ZW.NET
{
    /// <summary>
    /// Reads and writes the title block and parts list of the active drawing. The title block is
    /// the block PlotTools.GetSymbol finds (ZwmFrameMain_编码标题栏 or PC_TITLE_BLOCK with the
    /// 图样代号 attribute). A parts-list row is a block reference whose attributes carry 序号, 代号,
    /// 名称, 数量, 材料, 单重, 备注 and 物料编码.
    /// </summary>
    public static class ZWTools
    {
        //命令运行中为true，由文档锁定事件设置
        public static bool IsLocked { get; set; }

        //读取标题栏及明细表
        public static List<BomItem> GetBomItem()
        {
            List<BomItem> items = new List<BomItem>();
            Document doc = Application.DocumentManager.MdiActiveDocument;
            Database db = doc.Database;
            BomItem title = null;
            List<BomItem> rows = new List<BomItem>();
            using (Transaction trans = db.TransactionManager.StartTransaction())
            {
                BlockTableRecord space = (BlockTableRecord)trans.GetObject(db.CurrentSpaceId, OpenMode.ForRead);
                foreach (ObjectId id in space)
                {
                    BlockReference br = trans.GetObject(id, OpenMode.ForRead) as BlockReference;
                    if (br == null)
                    {
                        continue;
                    }
                    // Tags are read once per reference and used by both tests below; a reference
                    // without attributes gives an empty list and is neither the title nor a row.
                    List<string> tags = GetTags(trans, br);
                    // The first title block found is item 0, as in GetSymbol.
                    if (title == null && tags.Contains("图样代号")
                        && (br.Name.ToUpper() == "ZwmFrameMain_编码标题栏".ToUpper() || br.Name.ToUpper() == "PC_TITLE_BLOCK".ToUpper()))
                    {
                        // Names match ignoring case because both sides are upper-cased. The title
                        // keeps ID 0 and gets NUM 1, and any later title block falls through to
                        // the row test.
                        title = new BomItem();
                        title.Symbol = id.GetAttribute("图样代号").Trim();
                        title.Name = id.GetAttribute("图样名称").Trim();
                        title.Code = id.GetAttribute("物料编码").Trim();
                        title.Material = id.GetAttribute("材料").Trim();
                        title.Weight = StringTools.ToDouble(id.GetAttribute("重量"));
                        title.NUM = 1;
                    }
                    else if (tags.Contains("序号") && tags.Contains("代号"))
                    {
                        BomItem row = new BomItem();
                        row.IDS = id.GetAttribute("序号").Trim();
                        // ID, the number form of 序号, is the sort key used when the list is built
                        // below.
                        row.ID = StringTools.ToInt(row.IDS);
                        row.Symbol = id.GetAttribute("代号").Trim();
                        row.Name = id.GetAttribute("名称").Trim();
                        row.NUM = StringTools.ToInt(id.GetAttribute("数量").Trim());
                        row.Material = id.GetAttribute("材料").Trim();
                        row.Weight = StringTools.ToDouble(id.GetAttribute("单重").Trim());
                        row.Remark = id.GetAttribute("备注").Trim();
                        row.Code = id.GetAttribute("物料编码").Trim();
                        rows.Add(row);
                    }
                }
                trans.Commit();
            }
            //没有标题栏时返回空表
            if (title != null)
            {
                items.Add(title);
                // OrderBy is stable, so rows with the same ID keep the order they were met in the
                // space: rows met as 3, 1, 3 follow the title as 1, 3, 3.
                items.AddRange(rows.OrderBy(row => row.ID));
            }
            return items;
        }

        //与编码库比对，返回不一致的项
        public static List<BomItem> CheckBomItem(List<BomItem> bomItems)
        {
            List<BomItem> items = new List<BomItem>();
            // Codes are trimmed and deduplicated so that each one is asked for once: " A1", "A1"
            // and "" give the single code A1.
            List<string> codes = bomItems.Where(item => item.Code.Trim() != "").Select(item => item.Code.Trim()).Distinct().ToList();
            if (codes.Count == 0)
            {
                return items;
            }
            List<DataTools.Code_Item> codeItems = DataTools.GetCodeItems(codes);
            // The server answers every request with at least a Message line, so an empty batch
            // answer is checked once more with a single request to tell "no code known" from "no
            // server".
            if (codeItems.Count == 0 && DataTools.GetCodeItem(codes[0]).Message == "")
            {
                // This blank item is returned alone, so a caller must test items[0].ID before
                // treating the list as differing rows.
                BomItem item = new BomItem();
                item.ID = -1;
                items.Add(item);
                return items;
            }
            // The title item is checked too when it has a code, and differing items are added as
            // the same objects, not as copies.
            for (int i = 0; i < bomItems.Count; i++)
            {
                if (bomItems[i].Code.Trim() == "")
                {
                    continue;
                }
                // A row differs when its code is unknown, not valid, or described with another name.
                List<DataTools.Code_Item> found = codeItems.Where(p => p.Code == bomItems[i].Code.Trim()).ToList();
                // Only the first answer for a code counts. Valid must be exactly Y, and a null
                // Description compares as an empty string, with FormatString applied to both
                // sides.
                if (found.Count == 0 || found[0].Valid != "Y"
                    || StringTools.FormatString(found[0].Description ?? "") != StringTools.FormatString(bomItems[i].Name))
                {
                    items.Add(bomItems[i]);
                }
            }
            return items;
        }

        //把单重写入选中的明细表行
        public static void SetWeight(ObjectId id, double weight)
        {
            Document doc = Application.DocumentManager.MdiActiveDocument;
            using (doc.LockDocument())
            {
                using (Transaction trans = doc.Database.TransactionManager.StartTransaction())
                {
                    BlockReference br = trans.GetObject(id, OpenMode.ForRead) as BlockReference;
                    if (br != null)
                    {
                        foreach (ObjectId attId in br.AttributeCollection)
                        {
                            AttributeReference att = (AttributeReference)trans.GetObject(attId, OpenMode.ForRead);
                            if (att.Tag == "单重")
                            {
                                // The attribute is opened for read, raised to write for the change
                                // and lowered again; every attribute tagged 单重 on the reference is
                                // written.
                                att.UpgradeOpen();
                                att.TextString = weight.ToString();
                                att.DowngradeOpen();
                            }
                        }
                    }
                    trans.Commit();
                }
            }
        }

        //把单重写入序号为id的明细表行
        public static void SetWeight(int id, double weight)
        {
            Database db = Application.DocumentManager.MdiActiveDocument.Database;
            // Matches are collected first and written only after this transaction commits, each
            // one by the ObjectId overload.
            List<ObjectId> rows = new List<ObjectId>();
            using (Transaction trans = db.TransactionManager.StartTransaction())
            {
                BlockTableRecord space = (BlockTableRecord)trans.GetObject(db.CurrentSpaceId, OpenMode.ForRead);
                foreach (ObjectId objId in space)
                {
                    BlockReference br = trans.GetObject(objId, OpenMode.ForRead) as BlockReference;
                    List<string> tags = br == null ? new List<string>() : GetTags(trans, br);
                    // Every row whose 序号 converts to id gets the weight, so two rows with the same
                    // number are both written.
                    if (tags.Contains("序号") && tags.Contains("代号") && StringTools.ToInt(objId.GetAttribute("序号").Trim()) == id)
                    {
                        rows.Add(objId);
                    }
                }
                trans.Commit();
            }
            rows.ForEach(row => SetWeight(row, weight));
        }

        //块参照的属性标记
        private static List<string> GetTags(Transaction trans, BlockReference br)
        {
            List<string> tags = new List<string>();
            foreach (ObjectId attId in br.AttributeCollection)
            {
                tags.Add(((AttributeReference)trans.GetObject(attId, OpenMode.ForRead)).Tag);
            }
            return tags;
        }

        //以文档方式打开图纸
        public static Document LoadTemplate(string fileName, bool readOnly)
        {
            // readOnly is passed to DocumentManager.Open as it is, and the opened Document is
            // returned to the caller.
            return Application.DocumentManager.Open(fileName, readOnly);
        }
    }
}
