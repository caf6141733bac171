/*
 * Computes weights for plate, section and pipe items in a tabbed dialog and writes them into rows
 * of the drawing's bill of materials table. On load, a tab-separated weight table is read into
 * Profiles, which feeds the section dropdowns, the manual section lookup and the automatic pass.
 * Every input change on the three manual tabs goes through SetControl, which recomputes all three
 * result boxes and enables each OK button only when its inputs are numeric. The manual OK buttons
 * ask the user to pick one table row and pass the shown weight to ZWTools.SetWeight. The automatic
 * tab reads all rows, assigns material codes and rewrites weights that differ from the computed
 * value.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using ZwSoft.ZwCAD.ApplicationServices;
using ZwSoft.ZwCAD.DatabaseServices;
using ZwSoft.ZwCAD.EditorInput;
using Application = ZwSoft.ZwCAD.ApplicationServices.Application;
 
namespace ZW.NET
{
	public class SWE_Form1 : Form
	{
		private System.ComponentModel.IContainer components;
		private TabControl tabControl1;
		private TabPage tabPageBC;
		private TabPage tabPageXC;
		private Button buttonBC_OK;
		private TextBox textBoxBC_HD;
		private Label label1;
		private Label label2;
		private TabPage tabPageGZ;
		private Label label5;
		private Label label4;
		private Label label3;
		private TextBox textBoxBC_ZL;
		private TextBox textBoxBC_KD;
		private TextBox textBoxBC_CD;
		private ComboBox comboBoxXC_GG;
		private ComboBox comboBoxXC_XH;
		private Button buttonXC_OK;
		private TextBox textBoxXC_ZL;
		private Label label8;
		private TextBox textBoxXC_CD;
		private Label label7;
		private Label label6;
		private Button buttonGZ_OK;
		private TextBox textBoxGZ_ZL;
		private Label label12;
		private TextBox textBoxGZ_CD;
		private Label label11;
		private TextBox textBoxGZ_NJ;
		private Label labelGZ_NJ;
		private TextBox textBoxGZ_WJ;
		private Label label9;
		private TabPage tabPageZD;
		private Button buttonZD_OK;

		/// <summary>
		/// The server root comes from PathTools.GetServer for the key SHARE; the file is read once,
		/// in SWE_Form1_Load.
		/// </summary>
		public string WeightPath = PathTools.GetServer("SHARE", @"\\192.168.0.7\") + @"sap应用\自动绘图\BOM\Weight.dat";   //重量表路径
		/// <summary>
		/// Unlike the weight table, this file is loaded through DataTools.LoadMaterial on every
		/// automatic run rather than at form load.
		/// </summary>
		public string MaterialPath = PathTools.GetServer("SHARE", @"\\192.168.0.7\") + @"sap应用\自动绘图\BOM\Material.dat";   //物料表路径
		/// <summary>
		/// One parsed weight-table row: columns 0 to 3 become Code, Type, Spec and Weight. For
		/// sections Weight is multiplied by length/1000, and for 板材 rows GetPlateWeight multiplies
		/// it by the three dimensions/1000000.
		/// </summary>
		public struct Profile_Item   //型钢重量结构
    {
			public string Code;
			public string Type;
			public string Spec;
			public double Weight;
		}
		/// <summary>
		/// Filled only in SWE_Form1_Load. Every lookup takes the first matching row, so with
		/// duplicate Type/Spec pairs or Codes the earlier row wins.
		/// </summary>
		public List<Profile_Item> Profiles = new List<Profile_Item>();  //重量表集合 
		public SWE_Form1()
		{
			InitializeComponent();
		}
		private void SWE_Form1_Load(object sender, EventArgs e)
		{
			List<string> TXT = FileTools.ReadTXT(WeightPath);
			for (int i=0;i<TXT.Count;i++)
			{
				// Row 0 is treated as a header and skipped.
				if (i>0)
				{
					string[] strs = TXT[i].Split('\t');
					// Rows with an empty or # first column are skipped; each kept row must have at
					// least four tab-separated columns, since strs[3] is read.
					if (strs[0] != "" && strs[0] != "#")
					{
						Profile_Item item = new Profile_Item();
						item.Code = strs[0];
						item.Type = strs[1];
						item.Spec = strs[2];
						item.Weight = StringTools.ToDouble(strs[3]);
						Profiles.Add(item);
					}
				}
			}
			// Only non-板材 types go into the section type dropdown; plate rows stay in Profiles for
			// the automatic pass.
			List<string> types = new List<string>(); 
			for (int i = 0; i < Profiles.Count; i++)
			{
				if (Profiles[i].Type != "板材")
				{
					types.Add(Profiles[i].Type);
				}
			}
			types = types.Distinct().ToList();
			comboBoxXC_XH.DataSource = types;
		}
		/// <summary>
		/// Recomputes all three tabs on every call, whichever control changed, so each handler can
		/// simply call it. Each block follows one pattern: blank input clears the result and
		/// disables OK, non-numeric input shows #VALUE! and disables OK, otherwise the absolute
		/// value rounded to two decimals is shown.
		/// </summary>
		private void SetControl()
		{
			string strHD = textBoxBC_HD.Text;  //厚度
			string strCD = textBoxBC_CD.Text;  //长度
			string strKD = textBoxBC_KD.Text;  //宽度
			if (strHD == "" || strHD == null || strCD == "" || strCD == null || strKD == "" || strKD == null)
			{
				textBoxBC_ZL.Text = "";
				buttonBC_OK.Enabled = false;
			}
			else
			{
				if (StringTools.IsNumeric(strHD) && StringTools.IsNumeric(strCD) && StringTools.IsNumeric(strKD))
				{ 
					double hd = StringTools.ToDouble(strHD);
					double cd = StringTools.ToDouble(strCD);
					double kd = StringTools.ToDouble(strKD);
					// Example: thickness 10, length 1000, width 500 gives 10*1000*500*0.00000785 =
					// 39.25. Abs turns negative input into a positive weight.
					double wz = System.Math.Abs(System.Math.Round(hd*cd*kd*0.00000785,2));
					textBoxBC_ZL.Text = wz.ToString();
					buttonBC_OK.Enabled = true;
				}
				else
				{
					textBoxBC_ZL.Text = "#VALUE!";
					buttonBC_OK.Enabled = false;
				}
			}
			string xh = comboBoxXC_XH.Text;   //型钢型号
			string gg = comboBoxXC_GG.Text;   //型钢规格
			string strCD_XC = textBoxXC_CD.Text;   //型钢长度
			if (strCD_XC != "" && strCD_XC != null)
			{
				if (StringTools.IsNumeric(strCD_XC))
				{
					double md = 0;
					// The first row matching both type and spec supplies md; with no match md
					// stays 0, so the weight shows 0 while OK is still enabled.
					for (int j=0;j<Profiles.Count;j++)
					{
						if (Profiles[j].Type==xh && Profiles[j].Spec == gg)
						{
							md = Profiles[j].Weight;
							break;
						}
					}
					double cd = StringTools.ToDouble(strCD_XC);
					// Example: table weight 5.5 and length 2000 gives 5.5*2000/1000 = 11.
					double wz = System.Math.Abs(System.Math.Round(md * cd /1000, 2));
					textBoxXC_ZL.Text = wz.ToString();
					buttonXC_OK.Enabled = true;
				}
				else
				{
					textBoxXC_ZL.Text = "#VALUE!";
					buttonXC_OK.Enabled = false;
				}
			}
			else
			{
				// As for plates, an empty length clears the result and disables the button.
				textBoxXC_ZL.Text = "";
				buttonXC_OK.Enabled = false;
			}
			string strWJ = textBoxGZ_WJ.Text;  //管径 外径
			string strNJ = textBoxGZ_NJ.Text;  // 内径 或者 壁厚
			string strCD_GZ = textBoxGZ_CD.Text;  //管重长度
			if (strWJ == "" || strWJ == null || strNJ == "" || strNJ == null || strCD_GZ == "" || strCD_GZ == null)
			{
				textBoxGZ_ZL.Text = "";
				buttonGZ_OK.Enabled = false;
			}
			else
			{
				if (StringTools.IsNumeric(strWJ) && StringTools.IsNumeric(strNJ) && StringTools.IsNumeric(strCD_GZ))
				{
					double wj = StringTools.ToDouble(strWJ);
					double nj = StringTools.ToDouble(strNJ);
					double cd = StringTools.ToDouble(strCD_GZ);
					double wz = 0;
					// The label text is the mode switch: with 内径 the second box is the inner
					// diameter, otherwise it is a wall thickness and the inner diameter becomes
					// outer minus twice the wall. Example: outer 100, wall 5, length 1000 gives
					// π/4*(10000-8100)*1000*0.00000785 ≈ 11.71.
					if(labelGZ_NJ.Text == "内径")
					{
						wz = System.Math.Abs(System.Math.Round(System.Math.PI / 4 * (System.Math.Pow(wj, 2) - System.Math.Pow(nj, 2)) * cd * 0.00000785, 2));
					}
					else
					{
						wz = System.Math.Abs(System.Math.Round(System.Math.PI / 4 * (System.Math.Pow(wj, 2) - System.Math.Pow(wj-2*nj, 2)) * cd * 0.00000785, 2));
					}
					textBoxGZ_ZL.Text = wz.ToString();
					buttonGZ_OK.Enabled = true;
				}
				else
				{
					textBoxGZ_ZL.Text = "#VALUE!";
					buttonGZ_OK.Enabled = false;
				}
			}
		}

		private void textBoxBC_HD_TextChanged(object sender, EventArgs e)
		{
			SetControl();
		}
		private void textBoxBC_CD_TextChanged(object sender, EventArgs e)
		{
			SetControl();
		}
		private void textBoxBC_KD_TextChanged(object sender, EventArgs e)
		{
			SetControl();
		}
		/// <summary>
		/// Rebuilds the spec list from every Profiles row of the chosen type, keeping duplicates,
		/// then recomputes so the section weight follows the new spec list.
		/// </summary>
		private void comboBoxXC_XH_SelectedIndexChanged(object sender, EventArgs e)
		{
			string xh = comboBoxXC_XH.Text;
			List<string> guige = new List<string>();
			for(int i=0;i<Profiles.Count;i++)
			{
				if (Profiles[i].Type == xh)
				{
					guige.Add(Profiles[i].Spec);
				}
			}
			comboBoxXC_GG.DataSource = guige;
			SetControl();
		}
		private void comboBoxXC_GG_SelectedIndexChanged(object sender, EventArgs e)
		{
			SetControl();
		}
		private void textBoxXC_CD_TextChanged(object sender, EventArgs e)
		{
			SetControl();
		}
		private void textBoxGZ_WJ_TextChanged(object sender, EventArgs e)
		{
			SetControl();
		}
		private void textBoxGZ_NJ_TextChanged(object sender, EventArgs e)
		{
			SetControl();
		}
		private void textBoxGZ_CD_TextChanged(object sender, EventArgs e)
		{
			SetControl();
		}

		/// <summary>
		/// Toggles the label between 内径 and 壁厚 and converts the current value so it describes the
		/// same pipe: wall = (outer-inner)/2, inner = outer-2*wall. Example: outer 100, inner 90
		/// becomes wall 5 and back to 90. The label changes before the text, so the TextChanged
		/// recompute already uses the new mode. When either box is blank or non-numeric, only the
		/// label flips.
		/// </summary>
		private void labelGZ_NJ_Click(object sender, EventArgs e)
		{
			if (labelGZ_NJ.Text == "内径")
			{
				labelGZ_NJ.Text = "壁厚";
				string wj = textBoxGZ_WJ.Text;
				string nj = textBoxGZ_NJ.Text;
				if(wj!="" && wj!=null && nj!="" && nj!=null && StringTools.IsNumeric(wj) && StringTools.IsNumeric(nj))
				{
					double wj2 = StringTools.ToDouble(wj);
					double nj2 = StringTools.ToDouble(nj);
					double nj3 = (wj2 - nj2) / 2;
					textBoxGZ_NJ.Text = nj3.ToString();
				}
			}
			else
			{
				labelGZ_NJ.Text = "内径";
				string wj = textBoxGZ_WJ.Text;
				string nj = textBoxGZ_NJ.Text;
				if (wj != "" && wj != null && nj != "" && nj != null && StringTools.IsNumeric(wj) && StringTools.IsNumeric(nj))
				{
					double wj2 = StringTools.ToDouble(wj);
					double nj2 = StringTools.ToDouble(nj);
					double nj3 = wj2 - 2 * nj2;
					textBoxGZ_NJ.Text = nj3.ToString();
				}
			}
			// Places the caret at the end of the rewritten text with nothing selected.
			textBoxGZ_NJ.SelectionStart = textBoxGZ_NJ.Text.Length;
			textBoxGZ_NJ.SelectionLength = 0;
		}

		/// <summary>
		/// Brings the CAD main window forward for picking, then under a document lock and
		/// transaction prompts for one entity and writes the plate result to it. The weight is
		/// parsed back from the result box, so it is the rounded displayed value. The transaction
		/// commits even when the prompt is cancelled.
		/// </summary>
		private void buttonBC_OK_Click(object sender, EventArgs e)
		{
			ProcessTools.SetForegroundWindow(Application.MainWindow.Handle);
			Document doc = Application.DocumentManager.MdiActiveDocument;
			Database db = doc.Database;
			Editor ed = doc.Editor;
			using (doc.LockDocument())
			{
				using (Transaction ts = db.TransactionManager.StartTransaction())
				{
					PromptEntityOptions peo = new PromptEntityOptions("\n请选择一行明细表");
					PromptEntityResult per = ed.GetEntity(peo);
					if (per.Status == PromptStatus.OK)
					{
						double zl = StringTools.ToDouble(textBoxBC_ZL.Text);
						ZWTools.SetWeight(per.ObjectId, zl);
					}
					ts.Commit();
				}
			}
		}
		/// <summary>
		/// Same flow as buttonBC_OK_Click, using the section result box.
		/// </summary>
		private void buttonXC_OK_Click(object sender, EventArgs e)
		{
			ProcessTools.SetForegroundWindow(Application.MainWindow.Handle);
			Document doc = Application.DocumentManager.MdiActiveDocument;
			Database db = doc.Database;
			Editor ed = doc.Editor;
			using (doc.LockDocument())
			{
				using (Transaction ts = db.TransactionManager.StartTransaction())
				{
					PromptEntityOptions peo = new PromptEntityOptions("\n请选择一行明细表");
					PromptEntityResult per = ed.GetEntity(peo);
					if (per.Status == PromptStatus.OK)
					{
						double zl = StringTools.ToDouble(textBoxXC_ZL.Text);
						ZWTools.SetWeight(per.ObjectId, zl);
					}
					ts.Commit();
				}
			}
		}
		/// <summary>
		/// Same flow as buttonBC_OK_Click, using the pipe result box.
		/// </summary>
		private void buttonGZ_OK_Click(object sender, EventArgs e)
		{
			ProcessTools.SetForegroundWindow(Application.MainWindow.Handle);
			Document doc = Application.DocumentManager.MdiActiveDocument;
			Database db = doc.Database;
			Editor ed = doc.Editor;
			using (doc.LockDocument())
			{
				using (Transaction ts = db.TransactionManager.StartTransaction())
				{
					PromptEntityOptions peo = new PromptEntityOptions("\n请选择一行明细表");
					PromptEntityResult per = ed.GetEntity(peo);
					if (per.Status == PromptStatus.OK)
					{
						double zl = StringTools.ToDouble(textBoxGZ_ZL.Text);
						ZWTools.SetWeight(per.ObjectId, zl);
					}
					ts.Commit();
				}
			}
		}

		/// <summary>
		/// Owner-draw handler: a negative index means there is no item to draw and is skipped. Text
		/// is drawn 3 pixels below the item's top inside the 20-pixel rows set by ItemHeight.
		/// </summary>
		private void comboBoxXC_XH_DrawItem(object sender, DrawItemEventArgs e)
		{
			ComboBox comboBox = (ComboBox)sender;
			if (e.Index < 0) { return; }
			e.DrawBackground();
			e.DrawFocusRectangle();
			using (SolidBrush brush = new SolidBrush(e.ForeColor))
			{
				e.Graphics.DrawString(comboBox.Items[e.Index].ToString(), e.Font,
										brush, e.Bounds.X, e.Bounds.Y + 3);
			}
		}
		/// <summary>
		/// Draws spec items exactly as comboBoxXC_XH_DrawItem draws type items.
		/// </summary>
		private void comboBoxXC_GG_DrawItem(object sender, DrawItemEventArgs e)
		{
			ComboBox comboBox = (ComboBox)sender;
			if (e.Index < 0) { return; }
			e.DrawBackground();
			e.DrawFocusRectangle();
			using (SolidBrush brush = new SolidBrush(e.ForeColor))
			{
				e.Graphics.DrawString(comboBox.Items[e.Index].ToString(), e.Font,
										brush, e.Bounds.X, e.Bounds.Y + 3);
			}
		}

		/// <summary>
		/// Drops rows whose code starts with 11 or whose Material is empty, assigns the rest a
		/// material code through DataTools.LinqToMaterial, and matches that code against Profiles.
		/// Matched rows are split into plate and section lists and get their weight rewritten only
		/// when the computed value is positive and differs from the stored one.
		/// </summary>
		private void buttonZD_OK_Click(object sender, EventArgs e)
		{
			List<BomItem> items = ZWTools.GetBomItem();
			// More than one row is needed because index 0 is not a data row; the completion
			// message is shown either way.
			if (items.Count>1)
			{
				List<DataTools.Material_Item> materials = DataTools.LoadMaterial(MaterialPath);
				List<BomItem> newitems = new List<BomItem>();
				for (int i=1;i<items.Count;i++)  //第一行不是数据
				{
					BomItem item = items[i];
					if (StringTools.Left(item.Code ,2) != "11")   //11开头为总装
					{
						if (item.Material != "")
						{
							if(item.Name.Contains("花纹"))
							{
								// Names containing 花纹 with material Q235A or Q235B, ignoring case
								// and surrounding spaces, are looked up under 花纹钢板 instead of
								// their own material.
								if ((item.Material.Trim().ToUpper() == "Q235A") || (item.Material.Trim().ToUpper() == "Q235B"))
								{
									item.Code = DataTools.LinqToMaterial(materials, item.Name, "花纹钢板");
								}
								else
								{
									item.Code = DataTools.LinqToMaterial(materials, item.Name, item.Material);
								}

							}
							else
							{
								item.Code = DataTools.LinqToMaterial(materials, item.Name, item.Material);
							}
							newitems.Add(item);
						}
					}
				}

				List<BomItem> boms_B = new List<BomItem>();  //板材
				List<BomItem> boms_X = new List<BomItem>();  //型材
				for (int i=0;i<newitems.Count;i++)
				{
					BomItem item = newitems[i];
					// Rows whose new code has no Profiles entry fall into neither list and keep
					// their weight. The first match's Weight becomes Density, and its Type decides
					// plate or section.
					List<Profile_Item> ps = Profiles.Where(p => p.Code == item.Code).ToList();
					if (ps.Count > 0)
					{
						item.Density = ps[0].Weight;
						if (ps[0].Type == "板材")
						{
							boms_B.Add(item);
						}
						else
						{
							boms_X.Add(item);

						}
					}
				}
				for (int i=0;i<boms_B.Count;i++)
				{
					BomItem item = boms_B[i];
					double zl = GetPlateWeight(item.Name, item.Density);
					// Exact double comparison: a stored weight equal to the rounded result is not
					// rewritten, and a zero result never overwrites.
					if (item.Weight != zl && zl>0)
					{
						ZWTools.SetWeight(item.ID, zl);
					}
				}
				for (int i = 0; i < boms_X.Count; i++)
				{
					BomItem item = boms_X[i];
					double zl = GetProfileWeight(item.Name, item.Density);
					if (item.Weight != zl && zl > 0)
					{
						ZWTools.SetWeight(item.ID, zl);
					}
				}
			}
			MessageBox.Show("明细表重量填写完成");
		}
		/// <summary>
		/// Normalises * and × to X and upper-cases the name; Xs holds one-based positions of each
		/// X, and exactly two are required. Thickness is the text after the last T before the first
		/// X, then the middle and last fields follow. Example: T10X1000X500 with density 7.85 gives
		/// Xs [4, 9], thickness 10, 1000 and 500, so 10*500*1000*7.85/1000000 = 39.25. A missing T
		/// or a non-positive field yields 0.
		/// </summary>
		private double GetPlateWeight(string plateName, double density)  //根据钢板名称和密度获取钢板重量
		{
			double zl = 0;
			plateName = plateName.Replace("*", "X").Replace("×", "X").ToUpper();
			List<int> Xs = new List<int>();  //长宽厚 结果
			for (int i=0;i<plateName.Length;i++)
			{
				if(plateName.Substring(i,1) == "X")
				{
					Xs.Add(i + 1);
				}
			}
			if (Xs.Count == 2)
			{
				double hd = 0;  //厚度
				string tmp = StringTools.Left(plateName, Xs[0] - 1);
				int hd0 = 0;
				for (int j = 0; j < tmp.Length; j++)
				{
					if (tmp.Substring(j, 1) == "T")
					{
						hd0 = j+1;
					}
				}
				if (hd0>0)
				{
					hd = StringTools.ToDouble(StringTools.Right(tmp, tmp.Length - hd0));
				}
				if (hd > 0)
				{
					double kd = StringTools.ToDouble(StringTools.Right(plateName, plateName.Length - Xs[Xs.Count - 1]));
					if (kd > 0)
					{
						double cd = 0;
						cd = cd + StringTools.ToDouble(plateName.Substring(Xs[0], Xs[1] - Xs[0] - 1));
						if (cd > 0)
						{
							zl = System.Math.Round(hd * kd * cd * density / 1000000, 2);
						}						
					}
				}
			}
			return zl;
		}
		/// <summary>
		/// Takes the text after the last hyphen as a length and multiplies it by density/1000, as
		/// the manual section tab does. Example: a name ending -2000 with density 5.5 gives 11. A
		/// name without a hyphen gives 0.
		/// </summary>
		private double GetProfileWeight(string profileName, double density) //根据型号和密度获取型钢重量
		{
			double zl = 0;
			int gg0 = 0;
			for (int i=0;i<profileName.Length;i++)
			{
				if (profileName.Substring(i,1) == "-")
				{
					gg0 = i + 1;
				}
			}
			if (gg0 >0)
			{
				zl = System.Math.Round(StringTools.ToDouble(StringTools.Right(profileName, profileName.Length - gg0))*density/1000,2);
			}
			return zl;
		}

		/// <summary>
		/// The designer container is disposed only on explicit disposal; Form then does its own
		/// cleanup.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// The automatic tab is added first, so it is the page shown on open at SelectedIndex 0.
		/// Every manual-tab input is wired to a handler that ends in SetControl, the result boxes
		/// are read-only, and the blue second pipe label is clickable to switch modes.
		/// </summary>
		private void InitializeComponent()
		{
			this.tabControl1 = new TabControl();
			this.tabPageBC = new TabPage();
			this.textBoxBC_KD = new TextBox();
			this.label1 = new Label();
			this.label5 = new Label();
			this.textBoxBC_HD = new TextBox();
			this.textBoxBC_ZL = new TextBox();
			this.label3 = new Label();
			this.label4 = new Label();
			this.buttonBC_OK = new Button();
			this.textBoxBC_CD = new TextBox();
			this.tabPageXC = new TabPage();
			this.comboBoxXC_GG = new ComboBox();
			this.comboBoxXC_XH = new ComboBox();
			this.buttonXC_OK = new Button();
			this.textBoxXC_ZL = new TextBox();
			this.label8 = new Label();
			this.textBoxXC_CD = new TextBox();
			this.label7 = new Label();
			this.label6 = new Label();
			this.label2 = new Label();
			this.tabPageGZ = new TabPage();
			this.buttonGZ_OK = new Button();
			this.textBoxGZ_ZL = new TextBox();
			this.label12 = new Label();
			this.textBoxGZ_CD = new TextBox();
			this.label11 = new Label();
			this.textBoxGZ_NJ = new TextBox();
			this.labelGZ_NJ = new Label();
			this.textBoxGZ_WJ = new TextBox();
			this.label9 = new Label();
			this.tabPageZD = new TabPage();
			this.buttonZD_OK = new Button();
			this.tabControl1.SuspendLayout();
			this.tabPageBC.SuspendLayout();
			this.tabPageXC.SuspendLayout();
			this.tabPageGZ.SuspendLayout();
			this.tabPageZD.SuspendLayout();
			this.SuspendLayout();
			// tabControl1
			this.tabControl1.Controls.Add(this.tabPageZD);
			this.tabControl1.Controls.Add(this.tabPageBC);
			this.tabControl1.Controls.Add(this.tabPageXC);
			this.tabControl1.Controls.Add(this.tabPageGZ);
			this.tabControl1.Dock = DockStyle.Fill;
			this.tabControl1.Location = new Point(0, 0);
			this.tabControl1.Name = "tabControl1";
			this.tabControl1.SelectedIndex = 0;
			this.tabControl1.Size = new Size(234, 212);
			this.tabControl1.TabIndex = 9;
			// tabPageBC
			this.tabPageBC.BackColor = Color.Transparent;
			this.tabPageBC.Controls.Add(this.textBoxBC_KD);
			this.tabPageBC.Controls.Add(this.label1);
			this.tabPageBC.Controls.Add(this.label5);
			this.tabPageBC.Controls.Add(this.textBoxBC_HD);
			this.tabPageBC.Controls.Add(this.textBoxBC_ZL);
			this.tabPageBC.Controls.Add(this.label3);
			this.tabPageBC.Controls.Add(this.label4);
			this.tabPageBC.Controls.Add(this.buttonBC_OK);
			this.tabPageBC.Controls.Add(this.textBoxBC_CD);
			this.tabPageBC.Location = new Point(4, 24);
			this.tabPageBC.Name = "tabPageBC";
			this.tabPageBC.Padding = new Padding(3);
			this.tabPageBC.Size = new Size(226, 184);
			this.tabPageBC.TabIndex = 0;
			this.tabPageBC.Text = "板材";
			// textBoxBC_KD
			this.textBoxBC_KD.Location = new Point(99, 79);
			this.textBoxBC_KD.Name = "textBoxBC_KD";
			this.textBoxBC_KD.Size = new Size(80, 23);
			this.textBoxBC_KD.TabIndex = 8;
			this.textBoxBC_KD.TextChanged += new EventHandler(this.textBoxBC_KD_TextChanged);
			// label1
			this.label1.AutoSize = true;
			this.label1.Font = new Font("宋体", 10.5F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(134)));
			this.label1.ForeColor = SystemColors.ControlText;
			this.label1.Location = new Point(49, 18);
			this.label1.Name = "label1";
			this.label1.Size = new Size(35, 14);
			this.label1.TabIndex = 2;
			this.label1.Text = "厚度";
			// label5
			this.label5.AutoSize = true;
			this.label5.Font = new Font("宋体", 10.5F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(134)));
			this.label5.ForeColor = SystemColors.ControlText;
			this.label5.Location = new Point(49, 112);
			this.label5.Name = "label5";
			this.label5.Size = new Size(35, 14);
			this.label5.TabIndex = 6;
			this.label5.Text = "重量";
			// textBoxBC_HD
			this.textBoxBC_HD.Location = new Point(99, 15);
			this.textBoxBC_HD.Name = "textBoxBC_HD";
			this.textBoxBC_HD.Size = new Size(80, 23);
			this.textBoxBC_HD.TabIndex = 3;
			this.textBoxBC_HD.TextChanged += new EventHandler(this.textBoxBC_HD_TextChanged);
			// textBoxBC_ZL
			this.textBoxBC_ZL.Location = new Point(99, 111);
			this.textBoxBC_ZL.Name = "textBoxBC_ZL";
			this.textBoxBC_ZL.ReadOnly = true;
			this.textBoxBC_ZL.Size = new Size(80, 23);
			this.textBoxBC_ZL.TabIndex = 9;
			// label3
			this.label3.AutoSize = true;
			this.label3.Font = new Font("宋体", 10.5F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(134)));
			this.label3.ForeColor = SystemColors.ControlText;
			this.label3.Location = new Point(49, 53);
			this.label3.Name = "label3";
			this.label3.Size = new Size(35, 14);
			this.label3.TabIndex = 4;
			this.label3.Text = "长度";
			// label4
			this.label4.AutoSize = true;
			this.label4.Font = new Font("宋体", 10.5F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(134)));
			this.label4.ForeColor = SystemColors.ControlText;
			this.label4.Location = new Point(49, 82);
			this.label4.Name = "label4";
			this.label4.Size = new Size(35, 14);
			this.label4.TabIndex = 5;
			this.label4.Text = "宽度";
			// buttonBC_OK
			this.buttonBC_OK.Location = new Point(70, 140);
			this.buttonBC_OK.Name = "buttonBC_OK";
			this.buttonBC_OK.Size = new Size(80, 30);
			this.buttonBC_OK.TabIndex = 10;
			this.buttonBC_OK.Text = "确定";
			this.buttonBC_OK.UseVisualStyleBackColor = true;
			this.buttonBC_OK.Click += new EventHandler(this.buttonBC_OK_Click);
			// textBoxBC_CD
			this.textBoxBC_CD.Location = new Point(99, 47);
			this.textBoxBC_CD.Name = "textBoxBC_CD";
			this.textBoxBC_CD.Size = new Size(80, 23);
			this.textBoxBC_CD.TabIndex = 7;
			this.textBoxBC_CD.TextChanged += new EventHandler(this.textBoxBC_CD_TextChanged);
			// tabPageXC
			this.tabPageXC.BackColor = SystemColors.Control;
			this.tabPageXC.Controls.Add(this.comboBoxXC_GG);
			this.tabPageXC.Controls.Add(this.comboBoxXC_XH);
			this.tabPageXC.Controls.Add(this.buttonXC_OK);
			this.tabPageXC.Controls.Add(this.textBoxXC_ZL);
			this.tabPageXC.Controls.Add(this.label8);
			this.tabPageXC.Controls.Add(this.textBoxXC_CD);
			this.tabPageXC.Controls.Add(this.label7);
			this.tabPageXC.Controls.Add(this.label6);
			this.tabPageXC.Controls.Add(this.label2);
			this.tabPageXC.Location = new Point(4, 24);
			this.tabPageXC.Name = "tabPageXC";
			this.tabPageXC.Padding = new Padding(3);
			this.tabPageXC.Size = new Size(226, 184);
			this.tabPageXC.TabIndex = 1;
			this.tabPageXC.Text = "型材";
			// comboBoxXC_GG
			this.comboBoxXC_GG.DrawMode = DrawMode.OwnerDrawVariable;
			this.comboBoxXC_GG.DropDownStyle = ComboBoxStyle.DropDownList;
			this.comboBoxXC_GG.FormattingEnabled = true;
			this.comboBoxXC_GG.ItemHeight = 20;
			this.comboBoxXC_GG.Location = new Point(60, 50);
			this.comboBoxXC_GG.Name = "comboBoxXC_GG";
			this.comboBoxXC_GG.Size = new Size(160, 26);
			this.comboBoxXC_GG.TabIndex = 14;
			this.comboBoxXC_GG.DrawItem += new DrawItemEventHandler(this.comboBoxXC_GG_DrawItem);
			this.comboBoxXC_GG.SelectedIndexChanged += new EventHandler(this.comboBoxXC_GG_SelectedIndexChanged);
			// comboBoxXC_XH
			this.comboBoxXC_XH.DrawMode = DrawMode.OwnerDrawVariable;
			this.comboBoxXC_XH.DropDownStyle = ComboBoxStyle.DropDownList;
			this.comboBoxXC_XH.FormattingEnabled = true;
			this.comboBoxXC_XH.ItemHeight = 20;
			this.comboBoxXC_XH.Location = new Point(60, 19);
			this.comboBoxXC_XH.Name = "comboBoxXC_XH";
			this.comboBoxXC_XH.Size = new Size(160, 26);
			this.comboBoxXC_XH.TabIndex = 13;
			this.comboBoxXC_XH.DrawItem += new DrawItemEventHandler(this.comboBoxXC_XH_DrawItem);
			this.comboBoxXC_XH.SelectedIndexChanged += new EventHandler(this.comboBoxXC_XH_SelectedIndexChanged);
			// buttonXC_OK
			this.buttonXC_OK.Location = new Point(70, 140);
			this.buttonXC_OK.Name = "buttonXC_OK";
			this.buttonXC_OK.Size = new Size(80, 30);
			this.buttonXC_OK.TabIndex = 12;
			this.buttonXC_OK.Text = "确定";
			this.buttonXC_OK.UseVisualStyleBackColor = true;
			this.buttonXC_OK.Click += new EventHandler(this.buttonXC_OK_Click);
			// textBoxXC_ZL
			this.textBoxXC_ZL.Location = new Point(60, 109);
			this.textBoxXC_ZL.Name = "textBoxXC_ZL";
			this.textBoxXC_ZL.ReadOnly = true;
			this.textBoxXC_ZL.Size = new Size(80, 23);
			this.textBoxXC_ZL.TabIndex = 11;
			// label8
			this.label8.AutoSize = true;
			this.label8.Location = new Point(11, 112);
			this.label8.Name = "label8";
			this.label8.Size = new Size(35, 14);
			this.label8.TabIndex = 10;
			this.label8.Text = "重量";
			// textBoxXC_CD
			this.textBoxXC_CD.Location = new Point(60, 80);
			this.textBoxXC_CD.Name = "textBoxXC_CD";
			this.textBoxXC_CD.Size = new Size(80, 23);
			this.textBoxXC_CD.TabIndex = 9;
			this.textBoxXC_CD.TextChanged += new EventHandler(this.textBoxXC_CD_TextChanged);
			// label7
			this.label7.AutoSize = true;
			this.label7.Location = new Point(11, 83);
			this.label7.Name = "label7";
			this.label7.Size = new Size(35, 14);
			this.label7.TabIndex = 8;
			this.label7.Text = "长度";
			// label6
			this.label6.AutoSize = true;
			this.label6.Location = new Point(11, 53);
			this.label6.Name = "label6";
			this.label6.Size = new Size(35, 14);
			this.label6.TabIndex = 6;
			this.label6.Text = "规格";
			// label2
			this.label2.AutoSize = true;
			this.label2.Location = new Point(11, 22);
			this.label2.Name = "label2";
			this.label2.Size = new Size(35, 14);
			this.label2.TabIndex = 4;
			this.label2.Text = "型号";
			// tabPageGZ
			this.tabPageGZ.BackColor = SystemColors.Control;
			this.tabPageGZ.Controls.Add(this.buttonGZ_OK);
			this.tabPageGZ.Controls.Add(this.textBoxGZ_ZL);
			this.tabPageGZ.Controls.Add(this.label12);
			this.tabPageGZ.Controls.Add(this.textBoxGZ_CD);
			this.tabPageGZ.Controls.Add(this.label11);
			this.tabPageGZ.Controls.Add(this.textBoxGZ_NJ);
			this.tabPageGZ.Controls.Add(this.labelGZ_NJ);
			this.tabPageGZ.Controls.Add(this.textBoxGZ_WJ);
			this.tabPageGZ.Controls.Add(this.label9);
			this.tabPageGZ.Location = new Point(4, 24);
			this.tabPageGZ.Name = "tabPageGZ";
			this.tabPageGZ.Padding = new Padding(3);
			this.tabPageGZ.Size = new Size(226, 184);
			this.tabPageGZ.TabIndex = 2;
			this.tabPageGZ.Text = "管重";
			// buttonGZ_OK
			this.buttonGZ_OK.Location = new Point(70, 140);
			this.buttonGZ_OK.Name = "buttonGZ_OK";
			this.buttonGZ_OK.Size = new Size(80, 30);
			this.buttonGZ_OK.TabIndex = 18;
			this.buttonGZ_OK.Text = "确定";
			this.buttonGZ_OK.UseVisualStyleBackColor = true;
			this.buttonGZ_OK.Click += new EventHandler(this.buttonGZ_OK_Click);
			// textBoxGZ_ZL
			this.textBoxGZ_ZL.Location = new Point(89, 103);
			this.textBoxGZ_ZL.Name = "textBoxGZ_ZL";
			this.textBoxGZ_ZL.ReadOnly = true;
			this.textBoxGZ_ZL.Size = new Size(80, 23);
			this.textBoxGZ_ZL.TabIndex = 17;
			// label12
			this.label12.AutoSize = true;
			this.label12.Location = new Point(31, 110);
			this.label12.Name = "label12";
			this.label12.Size = new Size(35, 14);
			this.label12.TabIndex = 16;
			this.label12.Text = "重量";
			// textBoxGZ_CD
			this.textBoxGZ_CD.Location = new Point(89, 74);
			this.textBoxGZ_CD.Name = "textBoxGZ_CD";
			this.textBoxGZ_CD.Size = new Size(80, 23);
			this.textBoxGZ_CD.TabIndex = 15;
			this.textBoxGZ_CD.TextChanged += new EventHandler(this.textBoxGZ_CD_TextChanged);
			// label11
			this.label11.AutoSize = true;
			this.label11.Location = new Point(31, 81);
			this.label11.Name = "label11";
			this.label11.Size = new Size(35, 14);
			this.label11.TabIndex = 14;
			this.label11.Text = "长度";
			// textBoxGZ_NJ
			this.textBoxGZ_NJ.Location = new Point(89, 45);
			this.textBoxGZ_NJ.Name = "textBoxGZ_NJ";
			this.textBoxGZ_NJ.Size = new Size(80, 23);
			this.textBoxGZ_NJ.TabIndex = 13;
			this.textBoxGZ_NJ.TextChanged += new EventHandler(this.textBoxGZ_NJ_TextChanged);
			// labelGZ_NJ
			this.labelGZ_NJ.AutoSize = true;
			this.labelGZ_NJ.ForeColor = Color.Blue;
			this.labelGZ_NJ.Location = new Point(31, 52);
			this.labelGZ_NJ.Name = "labelGZ_NJ";
			this.labelGZ_NJ.Size = new Size(35, 14);
			this.labelGZ_NJ.TabIndex = 12;
			this.labelGZ_NJ.Text = "内径";
			this.labelGZ_NJ.Click += new EventHandler(this.labelGZ_NJ_Click);
			// textBoxGZ_WJ
			this.textBoxGZ_WJ.Location = new Point(89, 16);
			this.textBoxGZ_WJ.Name = "textBoxGZ_WJ";
			this.textBoxGZ_WJ.Size = new Size(80, 23);
			this.textBoxGZ_WJ.TabIndex = 11;
			this.textBoxGZ_WJ.TextChanged += new EventHandler(this.textBoxGZ_WJ_TextChanged);
			// label9
			this.label9.AutoSize = true;
			this.label9.Location = new Point(31, 23);
			this.label9.Name = "label9";
			this.label9.Size = new Size(35, 14);
			this.label9.TabIndex = 10;
			this.label9.Text = "外径";
			// tabPageZD
			this.tabPageZD.BackColor = SystemColors.Control;
			this.tabPageZD.Controls.Add(this.buttonZD_OK);
			this.tabPageZD.Location = new Point(4, 24);
			this.tabPageZD.Name = "tabPageZD";
			this.tabPageZD.Padding = new Padding(3);
			this.tabPageZD.Size = new Size(226, 184);
			this.tabPageZD.TabIndex = 3;
			this.tabPageZD.Text = "自动";
			// buttonZD_OK
			this.buttonZD_OK.Location = new Point(73, 81);
			this.buttonZD_OK.Name = "buttonZD_OK";
			this.buttonZD_OK.Size = new Size(80, 30);
			this.buttonZD_OK.TabIndex = 19;
			this.buttonZD_OK.Text = "确定";
			this.buttonZD_OK.UseVisualStyleBackColor = true;
			this.buttonZD_OK.Click += new EventHandler(this.buttonZD_OK_Click);
			// SWE_Form1
			this.AutoScaleDimensions = new SizeF(7F, 14F);
			this.AutoScaleMode = AutoScaleMode.Font;
			this.ClientSize = new Size(234, 212);
			this.Controls.Add(this.tabControl1);
			this.Font = new Font("宋体", 10.5F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(134)));
			this.FormBorderStyle = FormBorderStyle.FixedSingle;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "SWE_Form1";
			this.ShowIcon = false;
			this.ShowInTaskbar = false;
			this.Text = "重量计算";
			this.Load += new EventHandler(this.SWE_Form1_Load);
			this.tabControl1.ResumeLayout(false);
			this.tabPageBC.ResumeLayout(false);
			this.tabPageBC.PerformLayout();
			this.tabPageXC.ResumeLayout(false);
			this.tabPageXC.PerformLayout();
			this.tabPageGZ.ResumeLayout(false);
			this.tabPageGZ.PerformLayout();
			this.tabPageZD.ResumeLayout(false);
			this.ResumeLayout(false);
		}
	}
}
