/*
 * A wizard page for choosing a background image. The select button opens a file dialog in the last
 * folder used. The chosen image is converted by D2JpegImg.CreateImage into the device's
 * ChangeImageStream, a copy is shown in the preview and the folder is remembered. Next moves to
 * the preview screen only once a stream exists, and Prev returns to the user or maintenance menu
 * depending on the mode. All shared state lives in the object assigned to Data.
 */
using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

using ExCtrls;

namespace OMRON
{
    /// <summary>
    /// 背景画像変更画面（画像ファイルの選択）
    /// </summary>
    public class BackImagePage : WizardControl
    {
        #region Member variables

        private Label lblComment;
        private PictureBox pbImage;
        private Label lblFileName;
        private Button btnSelect;
        private OpenFileDialog openFileDialog1;

        #endregion

        #region Constructor
        /// <summary>
        /// BackImagePage クラスの新しいインスタンスを初期化します。
        /// </summary>
        public BackImagePage()
        {
            InitializeComponent();
            // The texts are set after InitializeComponent because the label and button fields are
            // null until it creates them.
            lblComment.Text = ResMng.Resource.GetString("USR_BkImgChg_Comment");
            btnSelect.Text = ResMng.Resource.GetString("USR_BkImgChg_ItemBtn1");
        }

        private void InitializeComponent()
        {
            this.lblComment = new Label();
            this.pbImage = new PictureBox();
            this.lblFileName = new Label();
            this.btnSelect = new Button();
            this.openFileDialog1 = new OpenFileDialog();
            ((System.ComponentModel.ISupportInitialize)(this.pbImage)).BeginInit();
            this.SuspendLayout();
            // 
            // lblComment
            // 
            this.lblComment.AutoSize = true;
            this.lblComment.Location = new Point(21, 16);
            this.lblComment.Name = "lblComment";
            // 
            // pbImage
            // 
            this.pbImage.BorderStyle = BorderStyle.FixedSingle;
            this.pbImage.Location = new Point(62, 55);
            this.pbImage.Name = "pbImage";
            this.pbImage.Size = new Size(320, 240);
            this.pbImage.SizeMode = PictureBoxSizeMode.Zoom;
            // 
            // lblFileName
            // 
            this.lblFileName.BorderStyle = BorderStyle.Fixed3D;
            this.lblFileName.Location = new Point(62, 310);
            this.lblFileName.Name = "lblFileName";
            this.lblFileName.Size = new Size(400, 23);
            this.lblFileName.TextAlign = ContentAlignment.MiddleLeft;
            // 
            // btnSelect
            // 
            this.btnSelect.Location = new Point(470, 305);
            this.btnSelect.Name = "btnSelect";
            this.btnSelect.Size = new Size(100, 30);
            this.btnSelect.Click += new EventHandler(this.btnSelect_Click);
            // 
            // BackImagePage
            // 
            this.Controls.Add(this.lblComment);
            this.Controls.Add(this.pbImage);
            this.Controls.Add(this.lblFileName);
            this.Controls.Add(this.btnSelect);
            this.Name = "BackImagePage";
            this.Size = new Size(632, 386);
            ((System.ComponentModel.ISupportInitialize)(this.pbImage)).EndInit();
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
            // The "as" cast gives null when Data is of another type, and every handler
            // dereferences the result, so Data must be set before the page is used.
            get { return Data as Kpcm2Data; }
        }
        #endregion

        #region Methods

        public override bool IsDisplay(int no)
        {
            // The page claims only the image-change screen number.
            return no == (int)EDispNo.ChangeImageBack;
        }

        public override string TitleText
        {
            get { return ResMng.Resource.GetString("USR_BkImgChg_Title"); }
        }

        public override string PrevBtnText
        {
            get { return ResMng.Resource.GetString("USR_BkImgChg_BtnPrev"); }
        }

        public override string NextBtnText
        {
            get { return ResMng.Resource.GetString("USR_BkImgChg_BtnNext"); }
        }

        /// <summary>
        /// 前へボタンクリックイベント：メニューに戻る
        /// </summary>
        public override void PrevBtnClick()
        {
            // The mode decides which menu the page returns to.
            OnNotify(this, ENotifyType.DisplayChange, Kpcm2.Mode == EMode.User ? EDispNo.UserMenu : EDispNo.MainteMenu);
        }

        /// <summary>
        /// 次へボタンクリックイベント：画像を選んでいればプレビューへ
        /// </summary>
        public override void NextBtnClick()
        {
            // This page never clears the stream, so one chosen on an earlier visit also lets the
            // user proceed.
            if (Kpcm2.D2.ChangeImageStream == null)
            {
                ResMng.ShowMsg(EMsgType.Error, ResMng.Resource.GetString("USR_BkImgChg_FileError"));
                return;
            }
            OnNotify(this, ENotifyType.DisplayChange, EDispNo.ChangeImagePreview);
        }

        /// <summary>
        /// 参照ボタン：画像ファイルを選び、D2 の画像にする
        /// </summary>
        private void btnSelect_Click(object sender, EventArgs e)
        {
            openFileDialog1.Filter = ResMng.Resource.GetString("USR_BkImgChg_Filter");
            openFileDialog1.InitialDirectory = Kpcm2.ImageDir;
            // Clearing the name stops the dialog from pre-filling the previous choice.
            openFileDialog1.FileName = "";
            if (openFileDialog1.ShowDialog(this) != DialogResult.OK)
            {
                return;
            }
            try
            {
                // Image.FromFile keeps the file open until the image is disposed, so the preview
                // gets its own Bitmap copy and the using block can then release the file.
                using (Image image = Image.FromFile(openFileDialog1.FileName))
                {
                    // The stream is assigned before the preview is made, and an error in
                    // CreateImage leaves both of them unchanged.
                    Kpcm2.D2.ChangeImageStream = D2JpegImg.CreateImage(image);
                    pbImage.Image = new Bitmap(image);
                }
            }
            catch (Exception ex) when (ex is OutOfMemoryException || ex is ArgumentException || ex is IOException)
            {
                // 画像として読めないファイル
                ResMng.ShowMsg(EMsgType.Error, ResMng.Resource.GetString("USR_BkImgChg_FileError"));
                // After an error, the file name label and the remembered folder are left as they
                // were.
                return;
            }
            lblFileName.Text = openFileDialog1.FileName;
            // The folder is saved so that the next dialog opens where the user last picked a file.
            Kpcm2.ImageDir = Path.GetDirectoryName(openFileDialog1.FileName);
        }
        #endregion
    }
}
