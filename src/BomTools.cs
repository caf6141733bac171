/*
 * Turns the item list returned by ZWTools.GetBomItem into a bill-of-materials workbook in Excel.
 * NewBom runs as the BOM command and passes the items to ShowBomSheet. ShowBomSheet first
 * refreshes three .ini files from a shared server folder into the application folder. It then
 * copies the items into an 11-column string table and runs fixed stages in order: material-code
 * lookup, merging rows with the same code, attribute lookup from an .ini file, unit cleanup, and
 * quantity conversion for specific codes. The finished table is written to a new worksheet
 * starting at row 2.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;

using System.Windows.Forms;

using ZwSoft.ZwCAD.ApplicationServices;
using ZwSoft.ZwCAD.DatabaseServices;
using ZwSoft.ZwCAD.Geometry;
using ZwSoft.ZwCAD.EditorInput;
using ZwSoft.ZwCAD.Runtime;

namespace ZW.NET
{
    public static class BomTools
    {
        [CommandMethod("BOM")]
        public static void NewBom()
        {
            List<BomItem> BomItems = ZWTools.GetBomItem();

            // An empty list ends the command with a message box, and Excel is never started.
            if (BomItems.Count == 0)
            {
                MessageBox.Show("未发现要生成BOM的内容", "BOM");
                return;
            }

            ShowBomSheet(BomItems);
        }

        /// <summary>
        /// Later stages read columns filled by earlier ones, so the stage order matters. Merging
        /// needs the codes found by the lookup, and the unit cleanup needs the unit column set by
        /// the attribute stage.
        /// </summary>
        public static void ShowBomSheet(List<BomItem> bomItems)
        {
            string dir = PathTools.GetServer("SHARE", "\\\\192.168.0.7\\") + "sap编码数据\\";
            string dirPZ = dir + "配置\\";

            // The .ini files are copied into PathTools.AppPath. The attribute stage below reads
            // the local copy, so this copy must happen first.
            FileTools.UpdateFile(dirPZ + "SAP11.ini", PathTools.AppPath + "SAP11.ini", FileAttributes.ReadOnly);
            FileTools.UpdateFile(dirPZ + "SAP21.ini", PathTools.AppPath + "SAP21.ini", FileAttributes.ReadOnly);
            FileTools.UpdateFile(dirPZ + "SAP81.ini", PathTools.AppPath + "SAP81.ini", FileAttributes.ReadOnly);

            // Column layout: 0 level, 1 code, 2 symbol, 3 name, 4 material, 5 quantity, 6 unit, 7
            // total weight, 8 merge mark, 9 and 10 remark flags.
            string[,] bomArray = new string[bomItems.Count, 11];


            #region 写入物料清单

            for (int i = 0; i < bomItems.Count; i++)
            {
                // The first item gets level "1" and every other item gets "2". The lookup and
                // merge stages skip row 0.
                if (i == 0)
                {
                    bomArray[i, 0] = "1";
                }
                else
                {
                    bomArray[i, 0] = "2";
                }

                bomArray[i, 1] = bomItems[i].Code;
                bomArray[i, 2] = bomItems[i].Symbol;
                bomArray[i, 3] = bomItems[i].Name;
                bomArray[i, 4] = bomItems[i].Material;
                bomArray[i, 5] = bomItems[i].NUM.ToString();
                bomArray[i, 6] = "";
                // Column 7 holds the row's total weight. For NUM 4 and unit weight 2.5 it is "10".
                bomArray[i, 7] = (bomItems[i] .NUM * bomItems[i].Weight).ToString();
                bomArray[i, 8] = "";

                // "直发" sets column 9 to Y and takes precedence, so a remark containing both
                // markers flags only column 9. Otherwise "清点" sets column 10.
                if (bomItems[i].Remark.Contains("直发"))
                {
                    bomArray[i, 9] = "Y";
                    bomArray[i, 10] = "";
                }
                else
                {
                    if (bomItems[i].Remark.Contains("清点"))
                    {
                        bomArray[i, 9] = "";
                        bomArray[i, 10] = "Y";
                    }
                    else
                    {
                        bomArray[i, 9] = "";
                        bomArray[i, 10] = "";
                    }
                }
            }

            #endregion

            #region 匹配物资编码

            // If the material file is missing, LoadMaterial returns an empty list and every lookup
            // below returns an empty code.
            List<DataTools.Material_Item> ListMaterial = DataTools.LoadMaterial(PathTools.GetServer("SHARE", "\\\\192.168.0.7\\") + "sap应用\\自动绘图\\BOM\\Material.dat");

            for (int i = 0; i < bomArray.GetLength(0); i++)
            {
                // Only rows after the first that have no code yet but do name a material are
                // looked up, so codes already on an item are kept.
                if (i > 0 && bomArray[i, 1] == "" && bomArray[i, 4] != "")
                {
                    // A name containing "花纹" with material Q235A or Q235B (compared trimmed and
                    // uppercased) is looked up under the material text "花纹钢板" instead. The
                    // continue skips the normal lookup even when this special lookup finds
                    // nothing.
                    if (bomArray[i, 3].Contains("花纹"))
                    {
                        if (bomArray[i, 4].Trim().ToUpper() == "Q235A" || bomArray[i, 4].Trim().ToUpper() == "Q235B")
                        {
                            bomArray[i, 1] = ListMaterial.LinqToMaterial(bomArray[i, 3], "花纹钢板");
                            continue;
                        }
                    }

                    bomArray[i, 1] = ListMaterial.LinqToMaterial(bomArray[i, 3], bomArray[i, 4]);
                }
            }

            #endregion

            #region 整理BOM

            // num and weight are reloaded from each row before its scan, so no totals carry over
            // between rows.
            int num = 0;
            double weight = 0;

            for (int i = 0; i < bomArray.GetLength(0); i++)
            {
                // An unabsorbed row (column 8 empty) with a 10-character code collects every later
                // row with the same code. Their quantities and weights are added to this row and
                // each of them is marked X. Example: three rows sharing a code with quantities 2,
                // 3 and 1 leave the first row at 6 and mark the other two. A value that fails to
                // parse counts as 0.
                if (i > 0 && bomArray[i, 1].Length == 10 && bomArray[i, 8] == "")
                {
                    int.TryParse(bomArray[i, 5], out num);
                    double.TryParse(bomArray[i, 7], out weight);

                    for (int j = i + 1; j < bomArray.GetLength(0); j++)
                    {
                        if (bomArray[i, 1] == bomArray[j, 1])
                        {
                            if (bomArray[j, 8] == "")
                            {
                                int num1 = 0;
                                double weight1 = 0;

                                int.TryParse(bomArray[j, 5], out num1);
                                double.TryParse(bomArray[j, 7], out weight1);

                                num = num + num1;
                                weight = weight + weight1;

                                bomArray[j, 8] = "X";
                            }
                        }
                    }

                    bomArray[i, 5] = num.ToString();
                    bomArray[i, 7] = weight.ToString();
                }
            }

            // Rows marked X are dropped by copying the rest into a list and rebuilding the table
            // at the new row count, with the original order kept.
            List<System.Collections.ArrayList> ArrayBom = new List<System.Collections.ArrayList>();

            for (int i = 0; i < bomArray.GetLength(0); i++)
            {
                if (bomArray[i, 8] == "")
                {
                    System.Collections.ArrayList Array = new System.Collections.ArrayList();

                    for (int j = 0; j < 11; j++)
                    {
                        Array.Add(bomArray[i, j]);
                    }
                    ArrayBom.Add(Array);
                }
            }

            bomArray = new string[ArrayBom.Count, 11];

            for (int i = 0; i < ArrayBom.Count; i++)
            {
                System.Collections.ArrayList Array = ArrayBom[i];

                for (int j = 0; j < 11; j++)
                {
                    // A null cell throws on ToString and is caught, so that cell stays null in the
                    // rebuilt table.
                    try
                    {
                        bomArray[i, j] = Array[j].ToString();
                    }
                    catch
                    {

                    }
                }
            }

            #endregion

            #region 匹配属性

            // INITools keeps the file name as static state, so it is set here before the
            // GetValueOfKey calls read the local copy refreshed at the start.
            INITools.IniFileName = PathTools.AppPath + "SAP11.ini";

            for (int i = 0; i < bomArray.GetLength(0); i++)
            {
                // For a code starting with "11", the code is copied into the symbol column and
                // NAME and UNIT are read for it. If no NAME is found, both code and symbol are
                // cleared, so the row gets no name or unit here.
                if (StringTools.Left(bomArray[i, 1], 2) == "11")
                {
                    bomArray[i, 2] = bomArray[i, 1];
                    string strName = "";
                    string strUnit = "";

                    INITools.GetValueOfKey("NAME", bomArray[i, 1], out strName);
                    INITools.GetValueOfKey("UNIT", bomArray[i, 1], out strUnit);

                    if (strName == "")
                    {
                        bomArray[i, 1] = "";
                        bomArray[i, 2] = "";
                    }
                    else
                    {
                        bomArray[i, 3] = strName;
                        bomArray[i, 6] = strUnit;
                    }
                }

                // Codes starting with "21" get the unit PC.
                if (StringTools.Left(bomArray[i, 1], 2) == "21")
                {
                    bomArray[i, 6] = "PC";
                }
            }

            for (int i = 0; i < bomArray.GetLength(0); i++)
            {
                // Quantity and weight are kept by unit. For KG, M, M2 or M3 the quantity is
                // cleared and the weight stays. For any other non-empty unit the weight is
                // cleared. Rows with no unit keep both. A weight left as "0" is then blanked.
                if (bomArray[i, 6] == "KG" || bomArray[i, 6] == "M" || bomArray[i, 6] == "M2" || bomArray[i, 6] == "M3")
                {
                    bomArray[i, 5] = "";
                }
                else if (bomArray[i, 6] != "")
                {
                    bomArray[i, 7] = "";
                }

                if (bomArray[i, 7] == "0")
                {
                    bomArray[i, 7] = "";
                }
            }

            #endregion

            #region 整理角钢数量

            // For each listed code, the quantity becomes the accumulated weight divided by that
            // code's factor, rounded to two places, and the weight is cleared. Example: code
            // 1100000379 with weight 27.14 gets quantity 20 (27.14 / 1.357).
            for (int i = 0; i < bomArray.GetLength(0); i++)
            {
                if (bomArray[i, 1] == "1100000379")
                {
                    bomArray[i, 5] = Math.Round(StringTools.ToDouble(bomArray[i, 7]) / 1.357, 2).ToString();
                    bomArray[i, 7] = "";
                }

                if (bomArray[i, 1] == "1100000380")
                {
                    bomArray[i, 5] = Math.Round(StringTools.ToDouble(bomArray[i, 7]) / 1.76, 2).ToString();
                    bomArray[i, 7] = "";
                }

                if (bomArray[i, 1] == "1100000381")
                {
                    bomArray[i, 5] = Math.Round(StringTools.ToDouble(bomArray[i, 7]) / 2.554, 2).ToString();
                    bomArray[i, 7] = "";
                }

                if (bomArray[i, 1] == "1100000383")
                {
                    bomArray[i, 5] = Math.Round(StringTools.ToDouble(bomArray[i, 7]) / 3.56, 2).ToString();
                    bomArray[i, 7] = "";
                }

                if (bomArray[i, 1] == "1100000384")
                {
                    bomArray[i, 5] = Math.Round(StringTools.ToDouble(bomArray[i, 7]) / 4.1, 2).ToString();
                    bomArray[i, 7] = "";
                }

                if (bomArray[i, 1] == "1100000385")
                {
                    bomArray[i, 5] = Math.Round(StringTools.ToDouble(bomArray[i, 7]) / 5.607, 2).ToString();
                    bomArray[i, 7] = "";
                }

                if (bomArray[i, 1] == "1100000377")
                {
                    bomArray[i, 5] = Math.Round(StringTools.ToDouble(bomArray[i, 7]) / 7.536, 2).ToString();
                    bomArray[i, 7] = "";
                }

                if (bomArray[i, 1] == "1100011048")
                {
                    bomArray[i, 5] = Math.Round(StringTools.ToDouble(bomArray[i, 7]) / 8.88, 2).ToString();
                    bomArray[i, 7] = "";
                }

                if (bomArray[i, 1] == "1100000388")
                {
                    bomArray[i, 5] = Math.Round(StringTools.ToDouble(bomArray[i, 7]) / 11.53, 2).ToString();
                    bomArray[i, 7] = "";
                }

                if (bomArray[i, 1] == "1100000389")
                {
                    bomArray[i, 5] = Math.Round(StringTools.ToDouble(bomArray[i, 7]) / 15.942, 2).ToString();
                    bomArray[i, 7] = "";
                }

                if (bomArray[i, 1] == "1100000390")
                {
                    bomArray[i, 5] = Math.Round(StringTools.ToDouble(bomArray[i, 7]) / 19.27, 2).ToString();
                    bomArray[i, 7] = "";
                }

                if (bomArray[i, 1] == "1100000391")
                {
                    bomArray[i, 5] = Math.Round(StringTools.ToDouble(bomArray[i, 7]) / 36.12, 2).ToString();
                    bomArray[i, 7] = "";
                }
            }

            #endregion

            #region 填写Excel工作表

            // A new workbook is added and its first sheet is filled. The table is copied into an
            // object array so that Range.Value can write the whole block in one call.
            NetOffice.ExcelApi.Application objApp = ExcelTools.GetExcelApplication();

            NetOffice.ExcelApi.Worksheet objSheet = (NetOffice.ExcelApi.Worksheet)objApp.Workbooks.Add().Sheets[1];

            object[,] outArray = new object[bomArray.GetLength(0), 11];

            for (int i = 0; i < bomArray.GetLength(0); i++)
            {
                for (int j = 0; j < 11; j++)
                {
                    outArray[i, j] = bomArray[i, j];
                }
            }

            // Screen updating stays off while the block is written and formatted, and is turned
            // back on before the window is shown.
            objApp.ScreenUpdating = false;

            string strRange = "";
            // Data starts below row 1. For 3 rows the range is A2:K4, eleven columns to match the
            // table width.
            strRange = "A" + (2).ToString() + ":" + "K" + (bomArray.GetLength(0) + 1).ToString();

            objSheet.Range(strRange).Value = outArray;

            ExcelTools.FormatWorkSheet(objSheet);

            objApp.ScreenUpdating = true;

            objApp.Visible = true;
            objApp.WindowState = NetOffice.ExcelApi.Enums.XlWindowState.xlMaximized;

            // Excel's main window handle is passed to ProcessTools.SetForegroundWindow.
            ProcessTools.SetForegroundWindow(new IntPtr(objApp.Hwnd));

            objApp.Dispose();

            #endregion
        }
    }
}
