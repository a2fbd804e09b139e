namespace OMRON
{
    partial class ConfirmPage
    {
        /// <summary> 
        /// 必要なデザイナ変数です。
        /// </summary>
        private System.ComponentModel.Container components = null;

        /// <summary> 
        /// 使用中のリソースをすべてクリーンアップします。
        /// </summary>
        /// <param name="disposing">マネージ リソースを破棄する場合は true を指定し、その他の場合は false を指定します。</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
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
            this.pnlCon = new System.Windows.Forms.Panel();
            this.lblCon2 = new System.Windows.Forms.Label();
            this.lblCon1 = new System.Windows.Forms.Label();
            this.pnlCon.SuspendLayout();
            this.SuspendLayout();
            // 
            // lblComment
            // 
            this.lblComment.AutoSize = true;
            this.lblComment.Location = new System.Drawing.Point(50, 50);
            this.lblComment.Name = "lblComment";
            this.lblComment.Size = new System.Drawing.Size(133, 12);
            this.lblComment.TabIndex = 1;
            this.lblComment.Text = "以下の内容で保存します。";
            // 
            // pnlCon
            // 
            this.pnlCon.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.pnlCon.Controls.Add(this.lblCon2);
            this.pnlCon.Controls.Add(this.lblCon1);
            this.pnlCon.Location = new System.Drawing.Point(52, 79);
            this.pnlCon.Name = "pnlCon";
            this.pnlCon.Size = new System.Drawing.Size(532, 277);
            this.pnlCon.TabIndex = 3;
            // 
            // lblCon2
            // 
            this.lblCon2.BackColor = System.Drawing.SystemColors.Control;
            this.lblCon2.Font = new System.Drawing.Font("ＭＳ ゴシック", 9F);
            this.lblCon2.Location = new System.Drawing.Point(264, 0);
            this.lblCon2.Name = "lblCon2";
            this.lblCon2.Padding = new System.Windows.Forms.Padding(10);
            this.lblCon2.Size = new System.Drawing.Size(264, 273);
            this.lblCon2.TabIndex = 6;
            // 
            // lblCon1
            // 
            this.lblCon1.BackColor = System.Drawing.SystemColors.Control;
            this.lblCon1.Font = new System.Drawing.Font("ＭＳ ゴシック", 9F);
            this.lblCon1.Location = new System.Drawing.Point(0, 0);
            this.lblCon1.Name = "lblCon1";
            this.lblCon1.Padding = new System.Windows.Forms.Padding(10);
            this.lblCon1.Size = new System.Drawing.Size(258, 273);
            this.lblCon1.TabIndex = 5;
            this.lblCon1.Text = "１\r\n２\r\n３\r\n４\r\n５\r\n６\r\n７\r\n８\r\n９\r\n１０\r\n１１\r\n１２\r\n１３\r\n１４\r\n１５\r\n１６\r\n１７\r\n１８\r\n１９\r\n" +
                "２０\r\n２１";
            // 
            // ConfirmPage
            // 
            this.Controls.Add(this.pnlCon);
            this.Controls.Add(this.lblComment);
            this.Name = "ConfirmPage";
            this.Size = new System.Drawing.Size(632, 386);
            this.pnlCon.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.Label lblComment;
        private System.Windows.Forms.Panel pnlCon;
        private System.Windows.Forms.Label lblCon1;
        private System.Windows.Forms.Label lblCon2;
    }
}
