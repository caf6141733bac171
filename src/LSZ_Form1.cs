/*
 * Takes a bolt standard, size and clamping length, and on the button asks EntTools.BoltAssembly
 * for a block built from them. If it returns one, the user picks a point and a reference to it is
 * added to the current space there at unit scale. All of it runs under a document lock in one
 * transaction, which is committed whether or not a point was given.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using ZwSoft.ZwCAD.ApplicationServices;
using ZwSoft.ZwCAD.DatabaseServices;
using ZwSoft.ZwCAD.EditorInput;
using ZwSoft.ZwCAD.Geometry;
using Application = ZwSoft.ZwCAD.ApplicationServices.Application;

namespace ZW.NET
{
	/// <summary>
	/// Bolt-assembly panel: bolt type, spec and clamped distance; the button builds the block with
	/// EntTools.BoltAssembly and inserts it at a picked point.
	/// </summary>
	public class LSZ_Form1 : Form
	{
		private Label label1;
		private Label label2;
		private Label label3;
		private ComboBox comboBoxLX;
		private ComboBox comboBoxGG;
		private TextBox textBoxJL;
		private Button buttonOK;

		public LSZ_Form1()
		{
			InitializeComponent();
		}

		private void buttonOK_Click(object sender, EventArgs e)
		{
			// The drawing window must be in front so the user can pick the point in it.
			ProcessTools.SetForegroundWindow(Application.MainWindow.Handle);
			Document doc = Application.DocumentManager.MdiActiveDocument;
			Database db = doc.Database;
			Editor ed = doc.Editor;
			using (doc.LockDocument())
			{
				using (Transaction ts = db.TransactionManager.StartTransaction())
				{
					ObjectId id = EntTools.BoltAssembly(comboBoxLX.Text, comboBoxGG.Text, StringTools.ToDouble(textBoxJL.Text));
					if (id == ObjectId.Null)
					{
						MessageBox.Show("没有符合夹紧距离的标准螺栓长度", this.Text);
					}
					else
					{
						PromptPointOptions ppo = new PromptPointOptions("\n指定插入点");
						PromptPointResult ppr = ed.GetPoint(ppo);
						if (ppr.Status == PromptStatus.OK)
						{
							BlockTools.AddBlockReference(db.CurrentSpaceId, "0", id, ppr.Value, new Scale3d(1), 0);
						}
					}
					ts.Commit();
				}
			}
		}

		/// <summary>
		/// The size list starts on index 8, which is M20, and the length starts on 30; sizes marked
		/// with * reach BoltAssembly with the asterisk still in their text.
		/// </summary>
		private void InitializeComponent()
		{
			this.label1 = new Label();
			this.label2 = new Label();
			this.label3 = new Label();
			this.comboBoxLX = new ComboBox();
			this.comboBoxGG = new ComboBox();
			this.textBoxJL = new TextBox();
			this.buttonOK = new Button();
			this.SuspendLayout();
			// label1
			this.label1.AutoSize = true;
			this.label1.Location = new Point(15, 18);
			this.label1.Name = "label1";
			this.label1.Text = "类型";
			// comboBoxLX
			this.comboBoxLX.DropDownStyle = ComboBoxStyle.DropDownList;
			this.comboBoxLX.Items.AddRange(new object[] { "GB/T 5780", "GB/T 5781" });
			this.comboBoxLX.Location = new Point(90, 15);
			this.comboBoxLX.Name = "comboBoxLX";
			this.comboBoxLX.SelectedIndex = 0;
			this.comboBoxLX.Size = new Size(120, 23);
			// label2
			this.label2.AutoSize = true;
			this.label2.Location = new Point(15, 50);
			this.label2.Name = "label2";
			this.label2.Text = "规格";
			// comboBoxGG
			this.comboBoxGG.DropDownStyle = ComboBoxStyle.DropDownList;
			this.comboBoxGG.Items.AddRange(new object[] { "M5", "M6", "M8", "M10", "M12", "*M14", "M16", "*M18", "M20", "*M22", "M24", "*M27", "M30", "*M33", "M36", "*M39", "M42", "*M45", "M48" });
			this.comboBoxGG.Location = new Point(90, 47);
			this.comboBoxGG.Name = "comboBoxGG";
			this.comboBoxGG.SelectedIndex = 8;
			this.comboBoxGG.Size = new Size(120, 23);
			// label3
			this.label3.AutoSize = true;
			this.label3.Location = new Point(15, 82);
			this.label3.Name = "label3";
			this.label3.Text = "夹紧距离";
			// textBoxJL
			this.textBoxJL.Location = new Point(90, 79);
			this.textBoxJL.Name = "textBoxJL";
			this.textBoxJL.Size = new Size(120, 23);
			this.textBoxJL.Text = "30";
			// buttonOK
			this.buttonOK.Location = new Point(70, 115);
			this.buttonOK.Name = "buttonOK";
			this.buttonOK.Size = new Size(80, 30);
			this.buttonOK.Text = "确定";
			this.buttonOK.UseVisualStyleBackColor = true;
			this.buttonOK.Click += new EventHandler(this.buttonOK_Click);
			// LSZ_Form1
			this.ClientSize = new Size(230, 160);
			this.Controls.Add(this.label1);
			this.Controls.Add(this.comboBoxLX);
			this.Controls.Add(this.label2);
			this.Controls.Add(this.comboBoxGG);
			this.Controls.Add(this.label3);
			this.Controls.Add(this.textBoxJL);
			this.Controls.Add(this.buttonOK);
			this.Font = new Font("宋体", 10.5F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(134)));
			this.FormBorderStyle = FormBorderStyle.FixedSingle;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "LSZ_Form1";
			this.ShowIcon = false;
			this.ShowInTaskbar = false;
			this.Text = "螺栓组件";
			this.ResumeLayout(false);
			this.PerformLayout();
		}
	}
}
