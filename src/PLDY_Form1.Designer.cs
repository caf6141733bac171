namespace ZW.NET
{
    partial class PLDY_Form1
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows 窗体设计器生成的代码
        private void InitializeComponent()
        {
            this.buttonFrame = new System.Windows.Forms.Button();
            this.buttonDocument = new System.Windows.Forms.Button();
            this.checkBoxHD = new System.Windows.Forms.CheckBox();
            this.buttonBatch = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // buttonFrame
            // 
            this.buttonFrame.Location = new System.Drawing.Point(30, 64);
            this.buttonFrame.Name = "buttonFrame";
            this.buttonFrame.Size = new System.Drawing.Size(97, 46);
            this.buttonFrame.TabIndex = 0;
            this.buttonFrame.Text = "选择图框";
            this.buttonFrame.UseVisualStyleBackColor = true;
            this.buttonFrame.Click += new System.EventHandler(this.buttonFrame_Click);
            // 
            // buttonDocument
            // 
            this.buttonDocument.Location = new System.Drawing.Point(143, 64);
            this.buttonDocument.Name = "buttonDocument";
            this.buttonDocument.Size = new System.Drawing.Size(97, 46);
            this.buttonDocument.TabIndex = 1;
            this.buttonDocument.Text = "选择文档";
            this.buttonDocument.UseVisualStyleBackColor = true;
            this.buttonDocument.Click += new System.EventHandler(this.buttonDocument_Click);
            // 
            // checkBoxHD
            // 
            this.checkBoxHD.AutoSize = true;
            this.checkBoxHD.Location = new System.Drawing.Point(154, 26);
            this.checkBoxHD.Name = "checkBoxHD";
            this.checkBoxHD.Size = new System.Drawing.Size(86, 19);
            this.checkBoxHD.TabIndex = 2;
            this.checkBoxHD.Text = "高清打印";
            this.checkBoxHD.UseVisualStyleBackColor = true;
            // 
            // buttonBatch
            // 
            this.buttonBatch.Location = new System.Drawing.Point(256, 64);
            this.buttonBatch.Name = "buttonBatch";
            this.buttonBatch.Size = new System.Drawing.Size(97, 46);
            this.buttonBatch.TabIndex = 3;
            this.buttonBatch.Text = "批量转换";
            this.buttonBatch.UseVisualStyleBackColor = true;
            this.buttonBatch.Click += new System.EventHandler(this.buttonBatch_Click);
            // 
            // PLDY_Form1
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.ClientSize = new System.Drawing.Size(373, 145);
            this.Controls.Add(this.buttonBatch);
            this.Controls.Add(this.checkBoxHD);
            this.Controls.Add(this.buttonDocument);
            this.Controls.Add(this.buttonFrame);
            this.Font = new System.Drawing.Font("宋体", 15F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel, ((byte)(134)));
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "PLDY_Form1";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "批量打印 1.2";
            this.Load += new System.EventHandler(this.PLDY_Form1_Load);
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion

        private System.Windows.Forms.Button buttonFrame;
        private System.Windows.Forms.Button buttonDocument;
        private System.Windows.Forms.CheckBox checkBoxHD;
        private System.Windows.Forms.Button buttonBatch;
    }
}
