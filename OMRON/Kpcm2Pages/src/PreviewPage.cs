using System;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;

using ExCtrls;

namespace OMRON
{
    /// <summary>
    /// 背景画像変更プレビュー画面
    /// </summary>
    public class PreviewPage : WizardControl
    {
        #region Fields

        private System.Windows.Forms.PictureBox pbPreview;
        private System.Windows.Forms.Label lblComment;

        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.Container components = null;

        /// <summary>
        /// マネージ配列ポインタ
        /// </summary>
        private IntPtr m_BitmapData;

        #endregion

        #region Constructor and desrtuctor

        /// <summary>
        /// PreviewPage クラスの新しいインスタンスを初期化します。
        /// </summary>
        public PreviewPage()
        {
            try
            {
                // 初期化
                InitializeComponent();

                // ポインタ初期化
                m_BitmapData = IntPtr.Zero;

                lblComment.Text = ResMng.Resource.GetString("USR_BkImgChgConf_Comment");
            }
            catch
            {
                // 破棄
                Dispose(true);
                throw;
            }
        }

        /// <summary>
        /// 使用されているリソースに、アンマネージ リソースの解放を実行し、オプションでマネージ リソースを解放します。
        /// </summary>
        /// <param name="disposing">マネージ リソースを解放する場合は true を指定し、解放しない場合は false を指定します。</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // The buffer is freed only on a disposing call.
                if (m_BitmapData != IntPtr.Zero)
                {
                    Marshal.FreeHGlobal(m_BitmapData);
                }
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }
        #endregion

        #region Component Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.pbPreview = new System.Windows.Forms.PictureBox();
            this.lblComment = new System.Windows.Forms.Label();
            ((System.ComponentModel.ISupportInitialize)(this.pbPreview)).BeginInit();
            this.SuspendLayout();
            // 
            // pbPreview
            // 
            this.pbPreview.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
            this.pbPreview.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.pbPreview.Location = new System.Drawing.Point(62, 55);
            this.pbPreview.Name = "pbPreview";
            this.pbPreview.Size = new System.Drawing.Size(400, 300);
            this.pbPreview.TabIndex = 0;
            this.pbPreview.TabStop = false;
            // 
            // lblComment
            // 
            this.lblComment.AutoSize = true;
            this.lblComment.Location = new System.Drawing.Point(21, 16);
            this.lblComment.Name = "lblComment";
            this.lblComment.Size = new System.Drawing.Size(122, 12);
            this.lblComment.TabIndex = 10;
            this.lblComment.Text = "背景画像を変更します。";
            // 
            // PreviewPage
            // 
            this.Controls.Add(this.lblComment);
            this.Controls.Add(this.pbPreview);
            this.Name = "PreviewPage";
            this.Size = new System.Drawing.Size(632, 386);
            ((System.ComponentModel.ISupportInitialize)(this.pbPreview)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
        #endregion

        #region Properties

        /// <summary>
        /// D2 デバイス情報を取得します。
        /// </summary>
        private Kpcm2Data Kpcm2
        {
            get { return Data as Kpcm2Data; }
        }
        #endregion

        #region Methods

        /// <summary>
        /// 表示可否を取得します。
        /// </summary>
        /// <param name="no">画面No.</param>
        /// <returns>
        /// TRUE:表示可能
        /// FALSE:表示不可
        /// </returns>
        public override bool IsDisplay(int no)
        {
            if (no == (int)EDispNo.ChangeImagePreview)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// 指定した番号の画面を表示します。
        /// </summary>
        /// <param name="no">表示する画面No.</param>
        public override void Show(int no)
        {
            // base.Show runs first so the page appears even if the preview fails. Exceptions from
            // the preview are caught and ignored, which leaves the picture as it was.
            base.Show(no);

            // プレビュー
            try
            {
                // 前回確保したポインタを解放
                if (m_BitmapData != IntPtr.Zero)
                {
                    // Frees the buffer from the previous Show, so at most one buffer is held at a
                    // time. The previous image reads that buffer, so it is disposed first.
                    if (pbPreview.BackgroundImage != null)
                    {
                        pbPreview.BackgroundImage.Dispose();
                        pbPreview.BackgroundImage = null;
                    }
                    Marshal.FreeHGlobal(m_BitmapData);
                    m_BitmapData = IntPtr.Zero;
                }

                // 配列取得
                if (D2JpegImg.GetBitmapData(Kpcm2.D2.ChangeImageStream, ref m_BitmapData) == 0 && m_BitmapData != IntPtr.Zero)
                {
                    // This line is reached only when GetBitmapData returns 0 and sets a non-null
                    // pointer. The Bitmap reads m_BitmapData directly instead of copying the
                    // pixels, so the buffer must stay allocated while this image is shown. The
                    // data holds four bytes a pixel, so the 2560-byte stride is one row of 640
                    // pixels and the 480 rows span 1,228,800 bytes.
                    pbPreview.BackgroundImage = new Bitmap(D2JpegImg.Width, D2JpegImg.Height, 2560, System.Drawing.Imaging.PixelFormat.Format32bppRgb, m_BitmapData);
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// タイトルテキストを取得します。
        /// </summary>
        public override string TitleText
        {
            get {return ResMng.Resource.GetString("USR_BkImgChgConf_Title"); }
        }

        /// <summary>
        /// 前へボタンのテキストを取得します。
        /// </summary>
        public override string PrevBtnText
        {
            get { return ResMng.Resource.GetString("USR_BkImgChgConf_BtnPrev"); }
        }

        /// <summary>
        /// 次へボタンのテキストを取得します。
        /// </summary>
        public override string NextBtnText
        {
            get { return ResMng.Resource.GetString("USR_BkImgChgConf_BtnNext"); }
        }

        /// <summary>
        /// 前へボタンクリックイベント
        /// </summary>
        public override void PrevBtnClick()
        {
            // 背景画像変更画面
            OnNotify(this, ENotifyType.DisplayChange, EDispNo.ChangeImageBack);
        }

        /// <summary>
        /// 次へボタンクリックイベント
        /// </summary>
        public override void NextBtnClick()
        {
            // 背景画像変更進捗画面
            OnNotify(this, ENotifyType.DisplayChange, EDispNo.ChangeImageProgress);
        }
        #endregion

    }
}
