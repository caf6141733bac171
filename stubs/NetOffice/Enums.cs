// Stand-in for Excel/NetOffice: the few Excel enums ZW.NET uses, with Excel's numeric values.
namespace NetOffice.ExcelApi.Enums
{
    public enum XlHAlign { xlHAlignCenter = -4108 }
    public enum XlVAlign { xlVAlignCenter = -4108 }
    public enum XlWindowState { xlMaximized = -4137 }
    public enum XlLineStyle { xlContinuous = 1 }
}
