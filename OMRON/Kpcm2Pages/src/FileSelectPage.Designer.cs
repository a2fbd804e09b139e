namespace OMRON
{
    partial class FileSelectPage
    {
        /// <summary>
        /// 必要なデザイナ変数です。
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// 使用中のリソースをすべてクリーンアップします。
        /// </summary>
        /// <param name="disposing">マネージ リソースが破棄される場合 true、破棄されない場合は false です。</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region コンポーネント デザイナで生成されたコード

        /// <summary>
        /// デザイナ サポートに必要なメソッドです。このメソッドの内容を
        /// コード エディタで変更しないでください。
        /// </summary>
        private void InitializeComponent()
        {
            this.lblComment = new System.Windows.Forms.Label();
            this.chkItem1 = new System.Windows.Forms.CheckBox();
            this.chkItem2 = new System.Windows.Forms.CheckBox();
            this.lblNameItem1 = new System.Windows.Forms.Label();
            this.btnItem1 = new System.Windows.Forms.Button();
            this.lblNameItem2 = new System.Windows.Forms.Label();
            this.btnItem2 = new System.Windows.Forms.Button();
            this.saveFileDialog1 = new System.Windows.Forms.SaveFileDialog();
            this.openFileDialog1 = new System.Windows.Forms.OpenFileDialog();
            this.lblItem1 = new System.Windows.Forms.Label();
            this.lblItem2 = new System.Windows.Forms.Label();
            this.lblItem3 = new System.Windows.Forms.Label();
            this.btnItem3 = new System.Windows.Forms.Button();
            this.lblNameItem3 = new System.Windows.Forms.Label();
            this.chkItem3 = new System.Windows.Forms.CheckBox();
            this.folderBrowserDialog1 = new System.Windows.Forms.FolderBrowserDialog();
            this.SuspendLayout();
            // 
            // lblComment
            // 
            this.lblComment.AutoSize = true;
            this.lblComment.Location = new System.Drawing.Point(90, 68);
            this.lblComment.Name = "lblComment";
            this.lblComment.Size = new System.Drawing.Size(171, 12);
            this.lblComment.TabIndex = 0;
            this.lblComment.Text = "バックアップ対象を選択してください。";
            // 
            // chkItem1
            // 
            this.chkItem1.AutoSize = true;
            this.chkItem1.Location = new System.Drawing.Point(110, 109);
            this.chkItem1.Name = "chkItem1";
            this.chkItem1.Size = new System.Drawing.Size(60, 16);
            this.chkItem1.TabIndex = 1;
            this.chkItem1.Text = "設定値";
            this.chkItem1.UseVisualStyleBackColor = true;
            this.chkItem1.CheckedChanged += new System.EventHandler(this.chkItem1_CheckedChanged);
            // 
            // chkItem2
            // 
            this.chkItem2.AutoSize = true;
            this.chkItem2.Location = new System.Drawing.Point(110, 184);
            this.chkItem2.Name = "chkItem2";
            this.chkItem2.Size = new System.Drawing.Size(52, 16);
            this.chkItem2.TabIndex = 5;
            this.chkItem2.Text = "データ";
            this.chkItem2.UseVisualStyleBackColor = true;
            this.chkItem2.CheckedChanged += new System.EventHandler(this.chkItem2_CheckedChanged);
            // 
            // lblNameItem1
            // 
            this.lblNameItem1.AutoEllipsis = true;
            this.lblNameItem1.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.lblNameItem1.Location = new System.Drawing.Point(128, 135);
            this.lblNameItem1.Name = "lblNameItem1";
            this.lblNameItem1.Padding = new System.Windows.Forms.Padding(3);
            this.lblNameItem1.Size = new System.Drawing.Size(350, 23);
            this.lblNameItem1.TabIndex = 3;
            this.lblNameItem1.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // btnItem1
            // 
            this.btnItem1.Enabled = false;
            this.btnItem1.Location = new System.Drawing.Point(484, 132);
            this.btnItem1.Name = "btnItem1";
            this.btnItem1.Size = new System.Drawing.Size(70, 28);
            this.btnItem1.TabIndex = 4;
            this.btnItem1.Text = "変更";
            this.btnItem1.UseVisualStyleBackColor = true;
            this.btnItem1.Click += new System.EventHandler(this.btnItem1_Click);
            // 
            // lblNameItem2
            // 
            this.lblNameItem2.AutoEllipsis = true;
            this.lblNameItem2.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.lblNameItem2.Location = new System.Drawing.Point(128, 210);
            this.lblNameItem2.Name = "lblNameItem2";
            this.lblNameItem2.Padding = new System.Windows.Forms.Padding(3);
            this.lblNameItem2.Size = new System.Drawing.Size(350, 23);
            this.lblNameItem2.TabIndex = 7;
            this.lblNameItem2.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // btnItem2
            // 
            this.btnItem2.Enabled = false;
            this.btnItem2.Location = new System.Drawing.Point(484, 207);
            this.btnItem2.Name = "btnItem2";
            this.btnItem2.Size = new System.Drawing.Size(70, 28);
            this.btnItem2.TabIndex = 8;
            this.btnItem2.Text = "変更";
            this.btnItem2.UseVisualStyleBackColor = true;
            this.btnItem2.Click += new System.EventHandler(this.btnItem2_Click);
            // 
            // openFileDialog1
            // 
            this.openFileDialog1.FileName = "openFileDialog1";
            this.openFileDialog1.ValidateNames = true;
            // 
            // saveFileDialog1
            // 
            this.saveFileDialog1.ValidateNames = true;
            // 
            // lblItem1
            // 
            this.lblItem1.AutoSize = true;
            this.lblItem1.Location = new System.Drawing.Point(127, 110);
            this.lblItem1.Name = "lblItem1";
            this.lblItem1.Size = new System.Drawing.Size(41, 12);
            this.lblItem1.TabIndex = 2;
            this.lblItem1.Text = "設定値";
            // 
            // lblItem2
            // 
            this.lblItem2.AutoSize = true;
            this.lblItem2.Location = new System.Drawing.Point(127, 185);
            this.lblItem2.Name = "lblItem2";
            this.lblItem2.Size = new System.Drawing.Size(33, 12);
            this.lblItem2.TabIndex = 6;
            this.lblItem2.Text = "データ";
            // 
            // lblItem3
            // 
            this.lblItem3.AutoSize = true;
            this.lblItem3.Location = new System.Drawing.Point(127, 260);
            this.lblItem3.Name = "lblItem3";
            this.lblItem3.Size = new System.Drawing.Size(36, 12);
            this.lblItem3.TabIndex = 10;
            this.lblItem3.Text = "その他";
            // 
            // btnItem3
            // 
            this.btnItem3.Enabled = false;
            this.btnItem3.Location = new System.Drawing.Point(484, 282);
            this.btnItem3.Name = "btnItem3";
            this.btnItem3.Size = new System.Drawing.Size(70, 28);
            this.btnItem3.TabIndex = 12;
            this.btnItem3.Text = "変更";
            this.btnItem3.UseVisualStyleBackColor = true;
            this.btnItem3.Click += new System.EventHandler(this.btnItem3_Click);
            // 
            // lblNameItem3
            // 
            this.lblNameItem3.AutoEllipsis = true;
            this.lblNameItem3.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.lblNameItem3.Location = new System.Drawing.Point(128, 285);
            this.lblNameItem3.Name = "lblNameItem3";
            this.lblNameItem3.Padding = new System.Windows.Forms.Padding(3);
            this.lblNameItem3.Size = new System.Drawing.Size(350, 23);
            this.lblNameItem3.TabIndex = 11;
            this.lblNameItem3.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // chkItem3
            // 
            this.chkItem3.AutoSize = true;
            this.chkItem3.Location = new System.Drawing.Point(110, 259);
            this.chkItem3.Name = "chkItem3";
            this.chkItem3.Size = new System.Drawing.Size(52, 16);
            this.chkItem3.TabIndex = 9;
            this.chkItem3.Text = "データ";
            this.chkItem3.UseVisualStyleBackColor = true;
            this.chkItem3.CheckedChanged += new System.EventHandler(this.chkItem3_CheckedChanged);
            // 
            // FileSelectPage
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.Controls.Add(this.lblItem3);
            this.Controls.Add(this.btnItem3);
            this.Controls.Add(this.lblNameItem3);
            this.Controls.Add(this.chkItem3);
            this.Controls.Add(this.lblItem2);
            this.Controls.Add(this.lblItem1);
            this.Controls.Add(this.btnItem2);
            this.Controls.Add(this.btnItem1);
            this.Controls.Add(this.lblNameItem2);
            this.Controls.Add(this.lblNameItem1);
            this.Controls.Add(this.chkItem2);
            this.Controls.Add(this.chkItem1);
            this.Controls.Add(this.lblComment);
            this.Name = "FileSelectPage";
            this.Size = new System.Drawing.Size(632, 386);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion

        private System.Windows.Forms.Label lblComment;
        private System.Windows.Forms.CheckBox chkItem1;
        private System.Windows.Forms.CheckBox chkItem2;
        private System.Windows.Forms.Label lblNameItem1;
        private System.Windows.Forms.Button btnItem1;
        private System.Windows.Forms.Label lblNameItem2;
        private System.Windows.Forms.Button btnItem2;
        private System.Windows.Forms.SaveFileDialog saveFileDialog1;
        private System.Windows.Forms.OpenFileDialog openFileDialog1;
        private System.Windows.Forms.Label lblItem1;
        private System.Windows.Forms.Label lblItem2;
        private System.Windows.Forms.Label lblItem3;
        private System.Windows.Forms.Button btnItem3;
        private System.Windows.Forms.Label lblNameItem3;
        private System.Windows.Forms.CheckBox chkItem3;
        private System.Windows.Forms.FolderBrowserDialog folderBrowserDialog1;
    }
}
