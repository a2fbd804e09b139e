/*
 * Shows a small message box with a marquee progress bar that the user cannot dismiss. ShowMessage
 * centres it over an owner Form, disables that form, sets the text, and shows it modelessly with
 * m_bNotClose set. While that flag is set, FormClosing cancels every close attempt. Only the Close
 * method declared here clears the flag first, so a call through a Form reference reaches the
 * hidden base Close and is cancelled.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

namespace OMRON
{
	/// <summary>
	/// メッセージを目立たせるダイアログ
	/// </summary>
	public class MessageDlg : Form
	{
		#region Member variable

		private System.Windows.Forms.Label label1;
        private System.Windows.Forms.ProgressBar progressBar1;

		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		/// <summary>
		/// 問答無用で閉じられないようにするかどうか
		/// </summary>
		private bool m_bNotClose;

		#endregion

		#region Constructor and destructor

		/// <summary>
		/// MessageDlg クラスの新しいインスタンスを初期化します。
		/// </summary>
		public MessageDlg()
		{
			try
			{
				InitializeComponent();
			}
			catch
			{
				// 破棄
				this.Dispose( true );
				throw;
			}
		}

		#endregion

		#region Methods

		/// <summary>
		/// 使用されているすべてのリソースをクリーンアップします。
		/// </summary>
		/// <param name="disposing">マネージ リソースが破棄される場合 true、破棄されない場合は false です。</param>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
                if (components != null)
                {
                    components.Dispose();
                }
			}
			base.Dispose( disposing );
		}

		#region Component Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.label1 = new System.Windows.Forms.Label();
            this.progressBar1 = new System.Windows.Forms.ProgressBar();
            this.SuspendLayout();
            // 
            // label1
            // 
            this.label1.Location = new System.Drawing.Point( 5, 5 );
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size( 299, 146 );
            this.label1.TabIndex = 0;
            this.label1.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // progressBar1
            // 
            this.progressBar1.Location = new System.Drawing.Point( 7, 157 );
            this.progressBar1.Name = "progressBar1";
            this.progressBar1.Size = new System.Drawing.Size( 299, 16 );
            this.progressBar1.Style = System.Windows.Forms.ProgressBarStyle.Marquee;
            this.progressBar1.TabIndex = 1;
            // 
            // MessageDlg
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(314, 208);
            this.ControlBox = false;
            this.Controls.Add( this.progressBar1 );
            this.Controls.Add( this.label1 );
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "MessageDlg";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
            this.Text = "メッセージ";
            this.FormClosing +=new FormClosingEventHandler(MessageDlg_FormClosing);
            this.ResumeLayout(false);

        }
		#endregion

        /// <summary>
        /// テキストを表示します。
        /// </summary>
        /// <param name="owner">Owner コントロール</param>
        /// <param name="msg">テキスト</param>
        public void ShowMessage(IWin32Window owner, string msg)
        {
            Form ownerForm = null;
            try
            {
                ownerForm = owner as Form;
            }
            catch (Exception)
            {
            }

            if (ownerForm != null)
            {
                // Centres over the owner. For example, with the owner at X 100 and 640 wide and
                // this dialog 320 wide, X is 100 + (640 - 320) / 2 = 260. StartPosition is Manual,
                // so this Location is kept.
                Location = new Point(ownerForm.Location.X + ((ownerForm.Width - Width) / 2), ownerForm.Location.Y + ((ownerForm.Height - Height) / 2));
                // This class never re-enables the owner form.
                ownerForm.Enabled = false;
            }

            label1.Text = msg;
            // Set before Show, so the dialog refuses to close from the moment it appears.
            m_bNotClose = true;
            Show(owner);
        }

        /// <summary>
        /// 問答無用で閉じられないようにする指定をOFFにして閉じます。
        /// </summary>
        public new void Close()
        {
            // Clearing the flag first lets the FormClosing handler allow this close to proceed.
            m_bNotClose = false;
            base.Close();
        }

        /// <summary>
        /// 閉じようとした時のコールバックメソッド
        /// </summary>
        /// <param name="sender">イベントを発生したオブジェクト</param>
        /// <param name="e">FormClosing イベントハンドラ</param>
        void MessageDlg_FormClosing(object sender, FormClosingEventArgs e)
        {
            if (m_bNotClose)
            {
                // 問答無用で閉じられないようにする指定
                e.Cancel = true;
            }
        }
		#endregion

	}

}
