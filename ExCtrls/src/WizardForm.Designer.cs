namespace ExCtrls
{
	partial class WizardForm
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

		private void InitializeComponent()
		{
			this.pnlButtom = new System.Windows.Forms.Panel();
			this.btnNext = new System.Windows.Forms.Button();
			this.btnPrev = new System.Windows.Forms.Button();
			this.pnlPage = new System.Windows.Forms.Panel();
			this.pnlButtom.SuspendLayout();
			this.SuspendLayout();
			// 
			// pnlButtom
			// 
			this.pnlButtom.Controls.Add(this.btnNext);
			this.pnlButtom.Controls.Add(this.btnPrev);
			this.pnlButtom.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.pnlButtom.Location = new System.Drawing.Point(0, 386);
			this.pnlButtom.Name = "pnlButtom";
			this.pnlButtom.Size = new System.Drawing.Size(632, 60);
			this.pnlButtom.TabIndex = 0;
			// 
			// btnNext
			// 
			this.btnNext.Location = new System.Drawing.Point(514, 12);
			this.btnNext.Name = "btnNext";
			this.btnNext.Size = new System.Drawing.Size(100, 35);
			this.btnNext.TabIndex = 1;
			this.btnNext.Text = "次へ";
			this.btnNext.UseVisualStyleBackColor = true;
			this.btnNext.Click += new System.EventHandler(this.btnNext_Click);
			// 
			// btnPrev
			// 
			this.btnPrev.Location = new System.Drawing.Point(384, 12);
			this.btnPrev.Name = "btnPrev";
			this.btnPrev.Size = new System.Drawing.Size(100, 35);
			this.btnPrev.TabIndex = 0;
			this.btnPrev.Text = "前へ";
			this.btnPrev.UseVisualStyleBackColor = true;
			this.btnPrev.Click += new System.EventHandler(this.btnPrev_Click);
			// 
			// pnlPage
			// 
			this.pnlPage.Dock = System.Windows.Forms.DockStyle.Fill;
			this.pnlPage.Location = new System.Drawing.Point(0, 0);
			this.pnlPage.Name = "pnlPage";
			this.pnlPage.Size = new System.Drawing.Size(632, 386);
			this.pnlPage.TabIndex = 1;
			// 
			// WizardForm
			// 
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
			this.ClientSize = new System.Drawing.Size(632, 446);
			this.Controls.Add(this.pnlPage);
			this.Controls.Add(this.pnlButtom);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "WizardForm";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "BELNERIA ＰＣツール";
			this.Shown += new System.EventHandler(this.WizardForm_Shown);
			this.pnlButtom.ResumeLayout(false);
			this.ResumeLayout(false);
		}

		public System.Windows.Forms.Panel pnlButtom;
		private System.Windows.Forms.Button btnNext;
		private System.Windows.Forms.Button btnPrev;
		private System.Windows.Forms.Panel pnlPage;
	}
}
