/*
 * Data helpers for the BOM code. They send code queries to a server through CodeServer, load
 * tab-separated material and index files, and provide lookup extension methods over the loaded
 * lists. LoadMaterial feeds LinqToMaterial, which ShowBomSheet uses to fill missing codes.
 * LoadIndex feeds LinqToIndex and LinqToMxb, which match a set of search words in any order. The
 * nested structs are the row types these methods produce and read.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;

using System.Windows.Forms;
using System.Runtime.InteropServices;

using ZwSoft.ZwCAD.ApplicationServices;
using ZwSoft.ZwCAD.DatabaseServices;
using ZwSoft.ZwCAD.Geometry;
using ZwSoft.ZwCAD.EditorInput;
using ZwSoft.ZwCAD.Runtime;

namespace ZW.NET
{
    public static class DataTools
    {
        #region 编码查询

        /// <summary>
        /// Sends one request made of a fresh GUID, the procedure line, a Code line and a closing
        /// "#". It then reads the four fields from the reply by name through SocketTools.GetValue.
        /// </summary>
        public static Code_Item GetCodeItem(string code)
        {
            Code_Item codeItem = new Code_Item();

            List<string> listResult = CodeServer.SendMsg(new List<string>() { Guid.NewGuid().ToString(), "PR\tDB_By_Code", "Code\t" + code, "#" });

            codeItem.Code = SocketTools.GetValue(listResult, "Code");
            codeItem.Description = SocketTools.GetValue(listResult, "Description");
            codeItem.Valid = SocketTools.GetValue(listResult, "Valid");
            codeItem.Message = SocketTools.GetValue(listResult, "Message");

            return codeItem;
        }

        /// <summary>
        /// Unlike the single query, the codes follow the "#" line, one entry each. Each reply item
        /// is split on tabs into alternating key and value fields. For "Code\tA1\tValid\tY",
        /// positions 0 and 2 are keys, so Code is A1 and Valid is Y. Items with fewer than two
        /// fields are skipped, and unknown keys are ignored.
        /// </summary>
        public static List<Code_Item> GetCodeItems(List<string> codes)
        {
            List<Code_Item> listCodeItem = new List<Code_Item>();
            List<string> listSend = new List<string>();

            listSend.Add(Guid.NewGuid().ToString());
            listSend.Add("PR\tDB_By_Codes");
            listSend.Add("#");

            for (int i = 0; i < codes.Count; i++)
            {
                listSend.Add(codes[i]);
            }

            List<string> listItems = SocketTools.GetItems(CodeServer.SendMsg(listSend));

            for (int i = 0; i < listItems.Count; i++)
            {
                Code_Item codeItem = new Code_Item();
                string[] fields = listItems[i].Split("\t".ToCharArray());

                if (fields.Length >= 2)
                {
                    for (int j = 0; j < fields.Length; j++)
                    {
                        if (j % 2 == 0)
                        {
                            if (fields[j] == "Code")
                            {
                                codeItem.Code = fields[j + 1];
                            }

                            if (fields[j] == "Description")
                            {
                                codeItem.Description = fields[j + 1];
                            }

                            if (fields[j] == "Valid")
                            {
                                codeItem.Valid = fields[j + 1];
                            }
                        }
                    }

                    listCodeItem.Add(codeItem);
                }
            }

            return listCodeItem;
        }

        #endregion

        #region 读取数据文件

        /// <summary>
        /// Reads the whole file in the system default code page and skips the first line as a
        /// header. The first three tab-separated fields become code, name and material, each passed
        /// through StringTools.FormatString.
        /// </summary>
        public static List<Material_Item> LoadMaterial(string materialFileName)
        {
            List<Material_Item> listMaterial = new List<Material_Item>();

            if (!File.Exists(materialFileName))
            {
                return listMaterial;
            }

            StreamReader reader = new StreamReader(materialFileName, Encoding.Default);
            string line;
            List<string> listLine = new List<string>();

            while ((line = reader.ReadLine()) != null)
            {
                listLine.Add(line);
            }

            reader.Close();
            reader.Dispose();

            for (int i = 1; i < listLine.Count; i++)
            {
                string[] fields = listLine[i].Split("\t".ToCharArray());

                Material_Item materialItem = new Material_Item();
                materialItem.Code = "";
                materialItem.Name = "";
                materialItem.Material = "";

                // A line with fewer than three fields throws partway through and the exception is
                // caught. Fields read before that point are kept and the rest stay empty.
                try
                {
                    materialItem.Code = StringTools.FormatString(fields[0]);
                    materialItem.Name = StringTools.FormatString(fields[1]);
                    materialItem.Material = StringTools.FormatString(fields[2]);
                }
                catch
                {

                }

                // Rows with an empty code or a code of "#" are left out.
                if (materialItem.Code != "" && materialItem.Code != "#")
                {
                    listMaterial.Add(materialItem);
                }
            }

            return listMaterial;
        }

        /// <summary>
        /// Skips the header line. The first field of each line is the result value, and the
        /// remaining fields are search words stored as one combined key, so lookups can match the
        /// words in any order.
        /// </summary>
        public static List<Index_Item> LoadIndex(string indexFileName)
        {
            List<Index_Item> listIndex = new List<Index_Item>();

            if (!File.Exists(indexFileName))
            {
                return listIndex;
            }

            StreamReader reader = new StreamReader(indexFileName, Encoding.Default);
            string line;
            List<string> listLine = new List<string>();

            while ((line = reader.ReadLine()) != null)
            {
                listLine.Add(line);
            }

            reader.Close();
            reader.Dispose();

            for (int i = 1; i < listLine.Count; i++)
            {
                string[] fields = listLine[i].Split("\t".ToCharArray());
                string search = "";

                if (fields.Count() > 0)
                {
                    List<string> listKey = new List<string>();

                    for (int j = 1; j < fields.Count(); j++)
                    {
                        // Every search key is uppercased, as LinqToIndex uppercases the keys it
                        // looks up.
                        string key = fields[j].Trim().ToUpper();

                        if (key != "")
                        {
                            listKey.Add(key);
                        }
                    }

                    // Sorting and joining with a trailing tab makes the key independent of column
                    // order: "b" and " A" both give "A\tB\t". LinqToIndex builds its key the same
                    // way, so the two must stay in step.
                    listKey.Sort();

                    for (int k = 0; k < listKey.Count; k++)
                    {
                        search = search + listKey[k] + "\t";
                    }
                }

                // Lines with no search words or an empty result value are dropped.
                if (search != "" && fields[0].Trim() != "")
                {
                    Index_Item indexItem = new Index_Item();
                    indexItem.Index = fields[0].Trim();
                    indexItem.Search = search;
                    listIndex.Add(indexItem);
                }
            }

            return listIndex;
        }

        #endregion

        #region 查询

        /// <summary>
        /// Returns the code of the first list entry whose name and material both match, or an empty
        /// string if none does. The query name and material are normalized with FormatString and
        /// every X is replaced by ×, so "PL10X200" is compared as "PL10×200".
        /// </summary>
        public static string LinqToMaterial(this List<Material_Item> listMaterial, string name, string material)
        {
            string code = "";

            name = StringTools.FormatString(name).Replace("X", "×");
            material = StringTools.FormatString(material).Replace("X", "×");

            for (int i = 0; i < listMaterial.Count; i++)
            {
                bool nameMatched = false;
                bool materialMatched = false;

                // An entry's name and material fields may hold several alternatives separated by
                // /. One matching alternative is enough for each field.
                string[] names = listMaterial[i].Name.Split("/".ToCharArray());
                string[] materials = listMaterial[i].Material.Split("/".ToCharArray());

                foreach (string itemName in names)
                {
                    // Name alternatives use # as a wildcard. "#ABC" matches a query name that
                    // starts with ABC, "ABC#" one that ends with ABC, and text without # matches
                    // anywhere in the query name.
                    if (StringTools.Left(itemName, 1) == "#")
                    {
                        if (StringTools.Left(name, itemName.Length - 1) == StringTools.Right(itemName, itemName.Length - 1))
                        {
                            nameMatched = true;
                        }
                    }
                    else if (StringTools.Right(itemName, 1) == "#")
                    {
                        if (StringTools.Right(name, itemName.Length - 1) == StringTools.Left(itemName, itemName.Length - 1))
                        {
                            nameMatched = true;
                        }
                    }
                    else if (name.Contains(itemName))
                    {
                        nameMatched = true;
                    }
                }

                foreach (string itemMaterial in materials)
                {
                    // A material must equal one alternative exactly after normalization.
                    if (material == itemMaterial)
                    {
                        materialMatched = true;
                    }
                }

                // Entries are tried in file order, so an earlier, broader entry wins over a later,
                // more specific one.
                if (nameMatched & materialMatched)
                {
                    code = listMaterial[i].Code;
                    break;
                }
            }

            return code;
        }

        /// <summary>
        /// Builds the search key exactly as LoadIndex does (trimmed, uppercased, blanks dropped,
        /// sorted, tab-terminated). It returns the Index of the first entry with an equal key.
        /// All-blank input returns an empty string without searching.
        /// </summary>
        public static string LinqToIndex(this List<Index_Item> listIndex, string[] searchArray)
        {
            List<string> listKey = new List<string>();

            for (int i = 0; i < searchArray.Count(); i++)
            {
                if (searchArray[i].Trim().ToUpper() != "")
                {
                    listKey.Add(searchArray[i].Trim().ToUpper());
                }
            }

            listKey.Sort();

            string search = "";

            for (int i = 0; i < listKey.Count; i++)
            {
                search = search + listKey[i] + "\t";
            }

            if (search == "")
            {
                return "";
            }

            IEnumerable<Index_Item> result = listIndex.Where(p => p.Search == search);

            if (result.Count() > 0)
            {
                return result.First().Index;
            }

            return "";
        }

        /// <summary>
        /// The matched Index value holds the BOM fields separated by ◆ in this order: code, symbol,
        /// name, quantity, material, unit weight, remark. A value with fewer parts throws at the
        /// first missing part and is caught, leaving the later fields at their defaults. With no
        /// match, the empty string gives an empty Code only.
        /// </summary>
        public static BomItem LinqToMxb(this List<Index_Item> listIndex, string[] searchArray)
        {
            BomItem bomItem = new BomItem();

            string[] fields = LinqToIndex(listIndex, searchArray).Split("◆".ToCharArray());

            try
            {
                bomItem.Code = fields[0];
                bomItem.Symbol = fields[1];
                bomItem.Name = fields[2];
                bomItem.NUM = StringTools.ToInt(fields[3]);
                bomItem.Material = fields[4];
                bomItem.Weight = StringTools.ToDouble(fields[5]);
                bomItem.Remark = fields[6];
            }
            catch
            {

            }

            return bomItem;
        }

        #endregion

        #region 结构体

        /// <summary>
        /// One menu entry in UserControl3. Text is the caption and Tag is the command sent to the
        /// CAD command line; an empty Tag marks a group heading.
        /// </summary>
        public struct Command_Item
        {
            public string Text;
            public string Tag;
        }

        /// <summary>
        /// Index is the value returned on a match. Search is the sorted, tab-terminated key built
        /// by LoadIndex.
        /// </summary>
        public struct Index_Item
        {
            public string Index;
            public string Search;
        }

        /// <summary>
        /// Name and Material may each hold /-separated alternatives, and Name may use the #
        /// wildcards read by LinqToMaterial.
        /// </summary>
        public struct Material_Item
        {
            public string Code;
            public string Name;
            public string Material;
        }

        /// <summary>
        /// Fields parsed from a code-server reply. Message is filled only by GetCodeItem.
        /// </summary>
        public struct Code_Item
        {
            public string Code;
            public string Description;
            public string Valid;
            public string Message;
        }

        #endregion
    }
}
