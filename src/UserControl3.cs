/*
 * Builds a dark side panel of collapsible command groups. On load, each group heading in a fixed
 * list becomes four controls, all docked to the top: a heading label, a separator strip above, a
 * content panel with one label per command, and a separator strip below. Clicking a heading opens
 * its group and closes every other one, finding the parts by a shared index tag. Clicking a
 * command label sends its tag to the active drawing's command line. The remaining handlers give
 * hover and press feedback.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Drawing;
using System.Windows.Forms;

using ZwSoft.ZwCAD.ApplicationServices;
using ZwSoft.ZwCAD.DatabaseServices;
using ZwSoft.ZwCAD.Geometry;
using ZwSoft.ZwCAD.EditorInput;
using ZwSoft.ZwCAD.Runtime;

namespace ZW.NET
{
    public class UserControl3 : UserControl
    {
        /// <summary>
        /// Designer container released in Dispose; nothing shown here adds to it.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        public UserControl3()
        {
            InitializeComponent();
        }

        private void UserControl3_Load(object sender, EventArgs e)
        {
            // Sets the dark background behind the headings, replacing the Control colour set in
            // InitializeComponent.
            this.BackColor = Color.FromArgb(66, 76, 88);

            // Entries with an empty Tag are group headings. The entries after a heading, up to the
            // next heading, become its commands. The order of this list is the order on screen.
            List<DataTools.Command_Item> ListCommand = new List<DataTools.Command_Item>();
            DataTools.Command_Item ci = new DataTools.Command_Item();

            ci.Text = "======图层======";
            ci.Tag = "";
            ListCommand.Add(ci);

            ci.Text = "标准图层(STL)";
            ci.Tag = "STL";
            ListCommand.Add(ci);

            ci.Text = "======图块======";
            ci.Tag = "";
            ListCommand.Add(ci);

            ci.Text = "原位组块(BLK)";
            ci.Tag = "BLK";
            ListCommand.Add(ci);

            ci.Text = "螺栓组件(LSZ)";
            ci.Tag = "LSZ";
            ListCommand.Add(ci);

            ci.Text = "======工具======";
            ci.Tag = "";
            ListCommand.Add(ci);

            ci.Text = "批量打印(PLDY)";
            ci.Tag = "PLDY";
            ListCommand.Add(ci);

            ci.Text = "======计算======";
            ci.Tag = "";
            ListCommand.Add(ci);

            ci.Text = "重量计算(SWE)";
            ci.Tag = "SWE";
            ListCommand.Add(ci);

            ci.Text = "======BOM======";
            ci.Tag = "";
            ListCommand.Add(ci);

            ci.Text = "图纸做BOM(BOM)";
            ci.Tag = "BOM";
            ListCommand.Add(ci);

            ci.Text = "编码检查(CDE)";
            ci.Tag = "CDE";
            ListCommand.Add(ci);

            ci.Text = "======料单======";
            ci.Tag = "";
            ListCommand.Add(ci);

            ci.Text = "批量DXF倒角(BDX)";
            ci.Tag = "BDX";
            ListCommand.Add(ci);

            ci.Text = "CREO数控图修正(CRE)";
            ci.Tag = "CRE";
            ListCommand.Add(ci);

            ci.Text = "样条曲线修正(DXF)";
            ci.Tag = "DXF";
            ListCommand.Add(ci);

            ci.Text = "零件轮廓(LJLK)";
            ci.Tag = "LJLK";
            ListCommand.Add(ci);

            ci.Text = "修改尺寸(XGCC)";
            ci.Tag = "XGCC";
            ListCommand.Add(ci);

            ci.Text = "移动缩放(YDSF)";
            ci.Tag = "YDSF";
            ListCommand.Add(ci);

            // index numbers the groups from 0. It becomes the Tag of the heading and the content
            // panel, and, with Up or Down appended, of the two separator strips, so label1_Click
            // can find a group's parts.
            int index = 0;
            List<Control> listControl = new List<Control>();

            for (int i = 0; i < ListCommand.Count; i++)
            {
                if (ListCommand[i].Tag == "")
                {
                    Label label1 = new Label();
                    label1.ForeColor = Color.FromKnownColor(KnownColor.HighlightText);
                    // The = signs are stripped from the heading text, and the leading spaces leave
                    // room for the arrow image on the left.
                    label1.Text = "    " + ListCommand[i].Text.Replace("=", "");
                    label1.Tag = index.ToString();
                    label1.AutoSize = false;
                    label1.Height = 25;
                    label1.TextAlign = ContentAlignment.MiddleLeft;
                    label1.Image = ZW.NET.Properties.Resources.RightDelta;
                    label1.ImageAlign = ContentAlignment.MiddleLeft;
                    label1.Dock = DockStyle.Top;
                    label1.Click += new EventHandler(label1_Click);
                    label1.MouseEnter += new EventHandler(label1_MouseEnter);
                    label1.MouseDown += new MouseEventHandler(label1_MouseDown);
                    label1.MouseUp += new MouseEventHandler(label1_MouseUp);
                    label1.MouseLeave += new EventHandler(label1_MouseLeave);

                    Panel panel1 = new Panel();
                    panel1.Tag = index.ToString();
                    // Content panels start at height 0, so every group is collapsed until its
                    // heading is clicked.
                    panel1.Height = 0;
                    panel1.BackColor = Color.FromKnownColor(KnownColor.Window);
                    panel1.BorderStyle = BorderStyle.None;
                    panel1.Dock = DockStyle.Top;

                    List<Control> listControl1 = new List<Control>();

                    for (int j = i + 1; j < ListCommand.Count; j++)
                    {
                        // Command labels are collected until the next heading, an entry tagged
                        // "#", or the end of the list.
                        if (ListCommand[j].Tag == "#" || ListCommand[j].Tag == "")
                        {
                            break;
                        }

                        Label label2 = new Label();
                        label2.Tag = ListCommand[j].Tag;
                        label2.Text = ListCommand[j].Text;
                        label2.AutoSize = false;
                        label2.Height = 25;
                        label2.TextAlign = ContentAlignment.MiddleLeft;
                        label2.Font = new Font("宋体", 13f, GraphicsUnit.Pixel);
                        label2.Dock = DockStyle.Top;
                        label2.Click += new EventHandler(label2_Click);
                        label2.MouseEnter += new EventHandler(label2_MouseEnter);
                        label2.MouseDown += new MouseEventHandler(label2_MouseDown);
                        label2.MouseUp += new MouseEventHandler(label2_MouseUp);
                        label2.MouseLeave += new EventHandler(label2_MouseLeave);
                        listControl1.Add(label2);
                    }

                    // Top-docked controls stack in the reverse of the order they are added.
                    // Reversing the lists here, and again below, keeps commands and groups in list
                    // order on screen.
                    listControl1.Reverse();

                    for (int k = 0; k < listControl1.Count; k++)
                    {
                        panel1.Controls.Add(listControl1[k]);
                    }

                    // The separator strips stay 0 high until their group opens. label1_Click then
                    // sets them to 2 pixels, the height of the two lines their Paint handlers
                    // draw.
                    Panel panelUp = new Panel();
                    panelUp.Tag = index.ToString() + "Up";
                    panelUp.Height = 0;
                    panelUp.BorderStyle = BorderStyle.None;
                    panelUp.Dock = DockStyle.Top;
                    panelUp.Paint += new PaintEventHandler(panelUp_Paint);

                    Panel panelDown = new Panel();
                    panelDown.Tag = index.ToString() + "Down";
                    panelDown.Height = 0;
                    panelDown.BorderStyle = BorderStyle.None;
                    panelDown.Dock = DockStyle.Top;
                    panelDown.Paint += new PaintEventHandler(panelDown_Paint);

                    // Each group adds its parts in this order: heading, upper strip, content,
                    // lower strip.
                    listControl.Add(label1);
                    listControl.Add(panelUp);
                    listControl.Add(panel1);
                    listControl.Add(panelDown);

                    index++;
                }
            }

            listControl.Reverse();

            for (int i = 0; i < listControl.Count; i++)
            {
                this.Controls.Add(listControl[i]);
            }
        }

        /// <summary>
        /// Draws a light line on the top pixel row and a darker line below it. panelDown_Paint
        /// draws them the other way round, so an open group is framed by contrasting line pairs.
        /// </summary>
        private void panelUp_Paint(object sender, PaintEventArgs e)
        {
            Panel control = (Panel)sender;
            using (Pen light = new Pen(Color.FromArgb(160, 160, 160)), dark = new Pen(Color.FromArgb(105, 105, 105)))
            {
                e.Graphics.DrawLine(light, 0, 0, control.Width, 0);
                e.Graphics.DrawLine(dark, 0, 1, control.Width, 1);
            }
        }

        private void panelDown_Paint(object sender, PaintEventArgs e)
        {
            Panel control = (Panel)sender;
            using (Pen light = new Pen(Color.FromArgb(160, 160, 160)), dark = new Pen(Color.FromArgb(105, 105, 105)))
            {
                e.Graphics.DrawLine(dark, 0, 0, control.Width, 0);
                e.Graphics.DrawLine(light, 0, 1, control.Width, 1);
            }
        }

        /// <summary>
        /// Walks only this control's direct children, which are the headings and group panels.
        /// Command labels sit inside the content panels and are not visited.
        /// </summary>
        private void label1_Click(object sender, EventArgs e)
        {
            Label labelSender = (Label)sender;
            for (int i = 0; i < Controls.Count; i++)
            {
                if (Controls[i].GetType() == typeof(Panel))
                {
                    Panel panelControl = (Panel)Controls[i];

                    if (panelControl.Tag.ToString() == labelSender.Tag.ToString())
                    {
                        // A closed group opens to the sum of its command label heights, for
                        // example 3 commands × 25 = 75 pixels, and its arrow turns down. An open
                        // group closes to 0.
                        if (panelControl.Height == 0)
                        {
                            int height = 0;
                            for (int j = 0; j < panelControl.Controls.Count; j++)
                            {
                                height = height + panelControl.Controls[j].Height;
                            }
                            panelControl.Height = height;
                            labelSender.Image = ZW.NET.Properties.Resources.DownDelta;
                        }
                        else
                        {
                            panelControl.Height = 0;
                            labelSender.Image = ZW.NET.Properties.Resources.RightDelta;
                        }
                    }
                    else if (panelControl.Tag.ToString() == labelSender.Tag.ToString() + "Up" || panelControl.Tag.ToString() == labelSender.Tag.ToString() + "Down")
                    {
                        // The group's own separator strips switch between 0 and 2 along with it.
                        if (panelControl.Height == 0)
                        {
                            panelControl.Height = 2;
                        }
                        else
                        {
                            panelControl.Height = 0;
                        }
                    }
                    else
                    {
                        // Panels of every other group are closed, so at most one group is open at
                        // a time.
                        panelControl.Height = 0;
                    }
                }

                if (Controls[i].GetType() == typeof(Label))
                {
                    Label labelControl = (Label)Controls[i];
                    // Every other heading gets the right-pointing arrow back; the clicked
                    // heading's arrow was already set above.
                    if (labelControl.Tag.ToString() != labelSender.Tag.ToString())
                    {
                        labelControl.Image = ZW.NET.Properties.Resources.RightDelta;
                    }
                }
            }
        }

        /// <summary>
        /// Draws a one-pixel raised frame over the heading, white on the left and top and grey on
        /// the right and bottom. The frame is drawn through CreateGraphics, so a repaint removes
        /// it.
        /// </summary>
        private void label1_MouseEnter(object sender, EventArgs e)
        {
            Label label = (Label)sender;
            label.BorderStyle = BorderStyle.None;
            using (Graphics graphics = label.CreateGraphics())
            {
                ControlPaint.DrawBorder(graphics, label.ClientRectangle, Color.White, 1, ButtonBorderStyle.Solid, Color.White, 1, ButtonBorderStyle.Solid, Color.FromArgb(160, 160, 160), 1, ButtonBorderStyle.Solid, Color.FromArgb(160, 160, 160), 1, ButtonBorderStyle.Solid);
            }
            this.Focus();
        }

        /// <summary>
        /// Pressing shows a sunken 3D border, and MouseUp and MouseLeave set it back to none.
        /// </summary>
        private void label1_MouseDown(object sender, MouseEventArgs e)
        {
            Label label = (Label)sender;
            label.BorderStyle = BorderStyle.Fixed3D;
        }

        private void label1_MouseUp(object sender, MouseEventArgs e)
        {
            Label label = (Label)sender;
            label.BorderStyle = BorderStyle.None;
        }

        /// <summary>
        /// Erases the hover frame by redrawing it in the label's back colour.
        /// </summary>
        private void label1_MouseLeave(object sender, EventArgs e)
        {
            Label label = (Label)sender;
            label.BorderStyle = BorderStyle.None;
            using (Graphics graphics = label.CreateGraphics())
            {
                ControlPaint.DrawBorder(graphics, label.ClientRectangle, label.BackColor, 1, ButtonBorderStyle.Solid, label.BackColor, 1, ButtonBorderStyle.Solid, label.BackColor, 1, ButtonBorderStyle.Solid, label.BackColor, 1, ButtonBorderStyle.Solid);
            }
        }

        /// <summary>
        /// A command label's Tag is the command name; the appended newline submits it.
        /// </summary>
        private void label2_Click(object sender, EventArgs e)
        {
            Label label = (Label)sender;
            string sData = label.Tag.ToString();
            Document doc = ZwSoft.ZwCAD.ApplicationServices.Application.DocumentManager.MdiActiveDocument;
            // Command arguments: activate the document, do not wrap up an inactive document, and
            // do not echo the command. With no drawing open, the click does nothing.
            doc?.SendStringToExecute(sData + "\n", true, false, false);
        }

        /// <summary>
        /// Command labels turn light blue while hovered or pressed. On leave they return to
        /// transparent, so the content panel's Window colour shows through.
        /// </summary>
        private void label2_MouseEnter(object sender, EventArgs e)
        {
            Label label = (Label)sender;
            label.BackColor = Color.FromArgb(203, 225, 252);
            label.BorderStyle = BorderStyle.None;
            this.Focus();
        }

        private void label2_MouseDown(object sender, MouseEventArgs e)
        {
            Label label = (Label)sender;
            label.BackColor = Color.FromArgb(203, 225, 252);
            label.BorderStyle = BorderStyle.Fixed3D;
        }

        private void label2_MouseUp(object sender, MouseEventArgs e)
        {
            Label label = (Label)sender;
            label.BackColor = Color.FromArgb(203, 225, 252);
            label.BorderStyle = BorderStyle.None;
        }

        private void label2_MouseLeave(object sender, EventArgs e)
        {
            Label label = (Label)sender;
            label.BackColor = Color.FromKnownColor(KnownColor.Transparent);
            label.BorderStyle = BorderStyle.None;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Sets the control's base size, font and Load handler; the menu itself is built in
        /// UserControl3_Load.
        /// </summary>
        private void InitializeComponent()
        {
            this.SuspendLayout();
            // 
            // UserControl3
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.BackColor = System.Drawing.SystemColors.Control;
            this.Font = new System.Drawing.Font("宋体", 15F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel, ((byte)(134)));
            this.Margin = new System.Windows.Forms.Padding(4);
            this.Name = "UserControl3";
            this.Size = new System.Drawing.Size(200, 188);
            this.Load += new System.EventHandler(this.UserControl3_Load);
            this.ResumeLayout(false);
        }
    }
}
