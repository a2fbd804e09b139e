using System.ComponentModel;
using System.Windows.Forms;
using System.Drawing;

namespace ExCtrls
{
	partial class MenuPanel
	{
		/// <summary> 
		/// 必要なデザイナ変数です。
		/// </summary>
		private System.ComponentModel.Container components = null;

        object m_Data;
        int m_DispNo;

		public MenuPanel()
		{
			InitializeComponent();
		}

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

		#region Windows フォーム デザイナで生成されたコード

		/// <summary> 
		/// デザイナ サポートに必要なメソッドです。このメソッドの内容を 
		/// コード エディタで変更しないでください。
		/// </summary>
		private void InitializeComponent()
		{
            this.SuspendLayout();
            // 
            // MenuPanel
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Name = "MenuPanel";
            this.Size = new System.Drawing.Size(440, 380);
            this.ResumeLayout(false);

        }

        #endregion
        public object Data
        {
            get
            {
                return m_Data;
            }
            set
            {
                m_Data = value;
            }
        }

        public int DispNo
        {
            get
            {
                return m_DispNo;
            }
            set
            {
                m_DispNo = value;
            }
        }
        /// <summary>
        /// 画面切り替え時の有効範囲チェック
        /// </summary>
        /// <param name="no"></param>
        /// <returns></returns>
        public virtual bool IsDisplay(int no)
        {
            return false;
        }

        public virtual void Show(int no)
        {
            m_DispNo = no;
            base.Show();
        }
        /// <summary>
        /// 表示の更新
        /// </summary>
        public virtual void UpdateDisplay()
        {
        }
	}
}
