/*
 * Shows a list of BomItems in a details grid. Assigning BomItems stores the list and rebuilds the
 * grid, one line per item holding IDS, Symbol, Code and Name under the four columns made in
 * InitializeComponent.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace ZW.NET
{
	/// <summary>
	/// Lists the parts-list rows whose codes differ from the code database, as CDE found them.
	/// </summary>
	public class CDE_Form1 : Form
	{
		private ListView listViewBom;
		private List<BomItem> bomItems = new List<BomItem>();

		public CDE_Form1()
		{
			InitializeComponent();
		}

		//不一致的明细表行
		public List<BomItem> BomItems
		{
			get { return bomItems; }
			set
			{
				bomItems = value;
				// Cleared first so that a second assignment replaces the lines instead of adding
				// to them.
				listViewBom.Items.Clear();
				for (int i = 0; i < bomItems.Count; i++)
				{
					ListViewItem item = new ListViewItem(bomItems[i].IDS);
					item.SubItems.Add(bomItems[i].Symbol);
					item.SubItems.Add(bomItems[i].Code);
					item.SubItems.Add(bomItems[i].Name);
					listViewBom.Items.Add(item);
				}
			}
		}

		private void InitializeComponent()
		{
			this.listViewBom = new ListView();
			this.SuspendLayout();
			// listViewBom
			this.listViewBom.Columns.Add("序号", 50);
			this.listViewBom.Columns.Add("代号", 140);
			this.listViewBom.Columns.Add("物料编码", 110);
			this.listViewBom.Columns.Add("名称", 160);
			this.listViewBom.Dock = DockStyle.Fill;
			this.listViewBom.FullRowSelect = true;
			this.listViewBom.GridLines = true;
			this.listViewBom.Name = "listViewBom";
			this.listViewBom.View = View.Details;
			// CDE_Form1
			this.ClientSize = new Size(480, 260);
			this.Controls.Add(this.listViewBom);
			this.Font = new Font("宋体", 10.5F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(134)));
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "CDE_Form1";
			this.ShowIcon = false;
			this.ShowInTaskbar = false;
			this.StartPosition = FormStartPosition.CenterScreen;
			this.Text = "编码检查";
			this.ResumeLayout(false);
		}
	}
}
