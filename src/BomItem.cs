namespace ZW.NET
{
    /// <summary>
    /// One item of a drawing's BOM. Item 0 is the title block; every other item is a parts-list
    /// row. Strings are never null.
    /// </summary>
    public class BomItem
    {
        public string IDS = "";         //序号
        public string Code = "";        //物料编码
        public string Symbol = "";      //代号
        public string Name = "";        //名称
        public int NUM = 0;             //数量
        public string Material = "";    //材料
        public double Weight = 0;       //单重
        public string Remark = "";      //备注
        public int ID = 0;              //序号的数值，标题栏为0，无法连接编码库时为-1
        public double Density = 0;      //密度(重量表中的单位重量)
    }
}
