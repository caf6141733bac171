/*
 * Manages modeless ZwCAD dialogs and a simple numeric input box. Show keeps one form per command
 * name in a static list. It reuses a cached form when the command matches and otherwise creates
 * one by reflection, shows it modeless and positions it. Closing such a form only hides it, so the
 * cached instance survives and is shown again later. ResetLocation takes a saved X/Y from an INI
 * section named after the command and then clamps size and position to the screen working area.
 * InputBox builds a fixed dialog whose Tag list carries the value, type and range in, and the
 * validated value back out.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace ZW.NET
{
    public static class FormTools
    {
        /// <summary>
        /// Forms are matched to commands through their Tag. Entries are never removed, because
        /// closing is turned into hiding.
        /// </summary>
        public static List<Form> forms = new List<Form>();//存储面板
        /// <summary>
        /// 显示窗口
        /// </summary>
        /// <param name="type">窗口类型</param>
        /// <param name="command">命令名称</param>
        public static void Show(Type type, string command)
        {
            Form form1 = null;
            //查找当前程序中是否含有该对话框
            for (int i = 0; i < forms.Count; i++)
            {
                try
                {
                    // A form whose Tag is null throws here; the catch skips it. If several forms
                    // share a command, the last one in the list wins.
                    if (forms[i].Tag.ToString() == command)
                    {
                        form1 = forms[i];
                    }
                }
                catch { }
            }
            //如果有
            if (form1 != null)
            {
                //显示窗口
                form1.Show();
                // WindowState is restored after Show so that a minimised form comes back at normal
                // size.
                form1.WindowState = FormWindowState.Normal;
                //激活窗口
                form1.Activate();
            }
            else
            {
                //创建对话框
                form1 = type.Assembly.CreateInstance(type.FullName) as Form;
                // The type must have a public parameterless constructor and derive from Form,
                // because CreateInstance is called with no arguments and the result is cast with
                // as.
                form1.Tag = command;
                //定义窗口关闭事件触发
                form1.FormClosing += new FormClosingEventHandler(form1_FormClosing);
                //使窗口非模态显示
                ZwSoft.ZwCAD.ApplicationServices.Application.ShowModelessDialog(form1);
                // Positioning runs after ShowModelessDialog, so any placement the show call
                // applies is then replaced by the saved or clamped position.
                form1.ResetLocation(command);
                //记录窗体
                forms.Add(form1);
            }
        }
        /// <summary>
        /// 隐藏窗口
        /// </summary>
        private static void form1_FormClosing(object sender, FormClosingEventArgs e)
        {
            //隐藏窗口
            ((Form)sender).Hide();
            // Cancelling the close keeps the form undisposed, which lets Show reuse the cached
            // instance.
            e.Cancel = true;
        }
        /// <summary>
        /// 根据INI重置窗口位置
        /// </summary>
        /// <param name="form1">窗口</param>
        /// <param name="command">命令名称</param>
        public static void ResetLocation(this Form form1, string command)
        {
            // The INI path is assigned to the shared INITools setting on every call. Any later INI
            // access through INITools uses this file until something changes it.
            INITools.IniFileName = PathTools.AppPath + "ZW.NET.ini";
            string x = "";
            string y = "";
            try
            {
                INITools.GetValueOfKey(command, "X", out x);
                INITools.GetValueOfKey(command, "Y", out y);
            }
            catch { }
            // The saved position is applied only when both X and Y were read as non-empty.
            // Otherwise the form keeps its current position, which is still clamped below.
            if (x != "" && y != "")
            {
                int X, Y;
                X = StringTools.ToInt(x);
                Y = StringTools.ToInt(y);
                form1.Left = X;
                form1.Top = Y;
            }
            // Clamping always runs last, so a saved position from a larger or different screen
            // cannot leave the form off-screen.
            form1.ResetLocation();
        }
        /// <summary>
        /// 重置窗口位置
        /// </summary>
        /// <param name="form1">窗口</param>
        public static void ResetLocation(this Form form1)
        {
            //限制大小
            if (form1.Width > SystemInformation.WorkingArea.Width - 50)
            {
                // The form is kept 50 pixels smaller than the working area in each dimension. For
                // example, with a working area 1040 high, a form 1200 high shrinks to 990.
                form1.Width = SystemInformation.WorkingArea.Width - 50;
            }

            if (form1.Height > SystemInformation.WorkingArea.Height - 50)
            {
                form1.Height = SystemInformation.WorkingArea.Height - 50;
            }
            //限制位置
            if (form1.Left < SystemInformation.WorkingArea.Left)
            {
                form1.Left = SystemInformation.WorkingArea.Left;
            }
            if (form1.Top < SystemInformation.WorkingArea.Top)
            {
                form1.Top = SystemInformation.WorkingArea.Top;
            }
            //x+宽度是否超出工作区
            if (form1.Left + form1.Width > SystemInformation.WorkingArea.Left + SystemInformation.WorkingArea.Width)
            {
                // For example, with a working area from 0 to 1920 wide, a form 800 wide at Left
                // 1500 would end at 2300, so Left becomes 1920 − 800 = 1120.
                form1.Left = SystemInformation.WorkingArea.Left + SystemInformation.WorkingArea.Width - form1.Width;
            }
            //y+高度是否超出工作区
            if (form1.Top + form1.Height > SystemInformation.WorkingArea.Top + SystemInformation.WorkingArea.Height)
            {
                form1.Top = SystemInformation.WorkingArea.Top + SystemInformation.WorkingArea.Height - form1.Height;
            }
        }
        /// <summary>
        /// 输入对话框
        /// </summary>
        public static string InputBox(string value, string text, string caption, double min, double max)
        {
            List<string> lst = new List<string>();
            // The list layout [value, type, min, max] is what buttonOK_Click expects in the form's
            // Tag. The numbers are stored as strings via ToString and parsed back there.
            lst.Add(value);
            lst.Add("double");
            lst.Add(min.ToString());
            lst.Add(max.ToString());
            return ZW.NET.FormTools.InputBox(value, text, caption, lst);
        }
        /// <summary>
        /// 输入对话框
        /// </summary>
        /// <param name="value">值</param>
        /// <param name="text">提示</param>
        /// <param name="caption">标题</param>
        /// <param name="tag">value,double,min,max</param>
        /// <returns></returns>
        public static string InputBox(string value, string text, string caption, object tag)
        {
            ///创建表单
            Form dlg = new Form()
            {
                Tag = tag,
                Text = caption,
                Width = 300,
                Height = 150,
                MaximizeBox = false,//消除最大化按钮
                MinimizeBox = false,//消除最小化按钮
                FormBorderStyle = FormBorderStyle.FixedDialog,//固定大小
                StartPosition = FormStartPosition.CenterParent,//居中对话框

            };
            //添加面板
            Panel pl = new Panel();
            // The panel fills the dialog, and its size is what the control positions below are
            // computed from.
            pl.Dock = DockStyle.Fill;
            dlg.Controls.Add(pl);
            //添加Label
            Label tagL = new Label();
            tagL.AutoSize = true;
            tagL.Font = new System.Drawing.Font("宋体", 10.5f);
            tagL.Text = text;
            tagL.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            pl.Controls.Add(tagL);
            //添加TextBox
            TextBox valueL = new TextBox();
            valueL.Width = 50;
            valueL.Height = 23;
            valueL.TextAlign = HorizontalAlignment.Center;
            valueL.Font = new System.Drawing.Font("宋体", 10.5f);
            valueL.Text = value;
            pl.Controls.Add(valueL);
            //添加OK按钮
            Button okBtn = new Button();
            okBtn.Font = new System.Drawing.Font("宋体", 10.5f);
            okBtn.Text = "确定";
            okBtn.Width = 70;
            okBtn.Height = 30;
            okBtn.Click += new EventHandler(buttonOK_Click);
            pl.Controls.Add(okBtn);
            //添加Cancel按钮
            Button cancelBtn = new Button();
            cancelBtn.Font = new System.Drawing.Font("宋体", 10.5f);
            cancelBtn.Text = "取消";
            cancelBtn.Width = 70;
            cancelBtn.Height = 30;
            cancelBtn.Click += new EventHandler(buttonCancel_Click);
            pl.Controls.Add(cancelBtn);
            //布置控件
            tagL.Left = (pl.Width - (tagL.Width + valueL.Width)) / 2;
            // The label and text box are centred together horizontally and sit just above the
            // vertical middle of the panel.
            tagL.Top = pl.Height / 2 - tagL.Height;

            valueL.Left = tagL.Left + tagL.Width;
            valueL.Top = pl.Height / 2 - valueL.Height;

            // With 70-pixel buttons, OK spans from centre − 87 to centre − 17 and Cancel from
            // centre + 17 to centre + 87. This leaves a 34-pixel gap around the centre line.
            okBtn.Left = pl.Width / 2 - (int)(okBtn.Width * 1.25);
            okBtn.Top = pl.Height - okBtn.Height;

            cancelBtn.Left = pl.Width / 2 + (int)(cancelBtn.Width * 0.25);
            cancelBtn.Top = pl.Height - cancelBtn.Height;
            //显示对话框
            dlg.ShowDialog();
            //返回值
            List<string> lst = (List<string>)(dlg.Tag);
            // The result is read from the same list object that buttonOK_Click edits in place.
            // Cancel, or closing with the window's close button, leaves the first entry unchanged,
            // so the original value comes back.
            dlg.Dispose();
            // The tag must be a List<string> with at least one entry, because it is cast and
            // indexed without a check.
            return lst[0];
        }
        //确定按钮
        private static void buttonOK_Click(object sender, EventArgs e)
        {
            Button button = (Button)sender;//使用object无法获取到属性方法
            Panel pl = (Panel)(button.Parent);
            Form p = button.FindForm();
            for (int _i = 0; _i < pl.Controls.Count; _i++)
            {
                if (pl.Controls[_i].GetType() == typeof(TextBox))
                {
                    TextBox valueL = (TextBox)pl.Controls[_i];
                    List<string> lst = (List<string>)p.Tag;
                    // For any type other than "string", the text must parse as a number within
                    // [min, max] before the dialog may close.
                    if (lst[1] != "string")
                    {
                        try
                        {
                            // double.Parse is used only to throw on non-numeric text, which sends
                            // control to the catch and its warning. Its result is discarded.
                            double.Parse(valueL.Text);
                            double d = StringTools.ToDouble(valueL.Text);
                            // The bounds are inclusive. For example, with a range of 1 to 10, an
                            // entry of 10 passes and 10.5 is rejected, the text is selected and
                            // the dialog stays open.
                            if (d < StringTools.ToDouble(lst[2]) || d > StringTools.ToDouble(lst[3]))
                            {
                                valueL.Focus();
                                valueL.SelectionStart = 0;
                                valueL.SelectionLength = valueL.TextLength;
                                MessageBox.Show("请输入" + lst[2] + "-" + lst[3] + "之间的数值", "ACAD.NET", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                                return;
                            }
                            // The accepted number is written back as text into the first list
                            // entry, which InputBox then returns.
                            lst[0] = d.ToString();
                            p.Tag = lst;
                        }
                        catch
                        {
                            valueL.Focus();
                            valueL.SelectionStart = 0;
                            valueL.SelectionLength = valueL.TextLength;
                            MessageBox.Show("请输入" + lst[2] + "-" + lst[3] + "之间的数值", "ACAD.NET", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                            return;
                        }
                    }
                }
            }
            // Close runs only after validation passes or when no text box needs checking.
            p.Close();
        }
        //取消按钮
        private static void buttonCancel_Click(object sender, EventArgs e)
        {
            Button button = (Button)sender;//使用object无法获取到属性方法
            // Closing without touching the Tag list makes InputBox return the value it was given.
            button.FindForm().Close();
        }
    }
}
