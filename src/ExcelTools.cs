/*
 * Provides two helpers for Excel automation through NetOffice: one that gets an Excel application
 * object and one that lays out a bill-of-materials sheet. GetExcelApplication prefers a running
 * Excel instance and starts a hidden one only when that fails. FormatWorkSheet writes a fixed
 * header row and applies sheet-wide formatting.
 */
using NetOffice.ExcelApi;

namespace ZW.NET
{
    public static class ExcelTools
    {
        /// <summary>
        /// 获取Excel应用程序
        /// </summary>
        public static NetOffice.ExcelApi.Application GetExcelApplication()
        {
            NetOffice.ExcelApi.Application xlApp = NetOffice.ExcelApi.Application.GetActiveInstance();
            try
            {
                // Reading Name tests whether the returned instance can be used. If that read fails
                // for any reason, the catch starts a new, hidden Excel instance instead.
                string name = xlApp.Name;
            }
            catch
            {
                xlApp = new NetOffice.ExcelApi.Application();
                xlApp.Visible = false;
                string name = xlApp.Name;
            }
            return xlApp;
        }
        /// <summary>
        /// 格式化物料表输出
        /// </summary>
        public static void FormatWorkSheet(NetOffice.ExcelApi.Worksheet xlSheet)
        {
            // The fourteen headers fill columns 1 to 14 of row 1. They overwrite whatever those
            // cells held before.
            xlSheet.Cells[1, 1].Value = "层次";
            xlSheet.Cells[1, 2].Value = "物料编码";
            xlSheet.Cells[1, 3].Value = "图号";
            xlSheet.Cells[1, 4].Value = "名称";
            xlSheet.Cells[1, 5].Value = "材料";
            xlSheet.Cells[1, 6].Value = "数量";
            xlSheet.Cells[1, 7].Value = "单位";
            xlSheet.Cells[1, 8].Value = "重量";
            xlSheet.Cells[1, 9].Value = "虚拟件/X";
            xlSheet.Cells[1, 10].Value = "仓库直发/Y";
            xlSheet.Cells[1, 11].Value = "仓库清点/Y";
            xlSheet.Cells[1, 12].Value = "电镀";
            xlSheet.Cells[1, 13].Value = "工地采购";
            xlSheet.Cells[1, 14].Value = "备注";

            xlSheet.Cells.HorizontalAlignment = NetOffice.ExcelApi.Enums.XlHAlign.xlHAlignCenter;
            xlSheet.Cells.VerticalAlignment = NetOffice.ExcelApi.Enums.XlVAlign.xlVAlignCenter;
            xlSheet.Cells.Font.Size = 12;
            xlSheet.Cells.RowHeight = 20;
            // AutoFit runs after the headers are written, so column widths follow the content
            // present at call time. Borders go on UsedRange as it stands at call time, so only
            // rows already filled get them.
            xlSheet.Columns.AutoFit();
            //单元格自动匹配宽度
            xlSheet.Cells.ShrinkToFit = true;
            //添加边框
            xlSheet.UsedRange.Borders.LineStyle = NetOffice.ExcelApi.Enums.XlLineStyle.xlContinuous;
        }
    }
}
