/*
 * Shows a version dialog with the running assembly's version and, when a unit is connected, the
 * selected unit's version texts. The constructor loads localized label texts and then lines the
 * labels up in columns to fit those texts. The Data property must be assigned before the form is
 * shown. Each time the form becomes visible, the handler clears the D2 OS and GUI versions when
 * connected to D2 and then rebuilds the display from Data, choosing the M2 or D2 unit. Hiding the
 * form resets a static flag shared by all instances.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Text;
using System.Windows.Forms;


namespace OMRON
{
    /// <summary>
    /// バージョン情報フォームクラス
    /// </summary>
    public partial class VersionForm : Form
    {
        /// <summary>
        /// 主機能・サブ機能バージョン表示フラグ
        /// </summary>
        private static bool isShowSubCode = false;

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="mode">管理モード</param>
        public VersionForm(EMode mode)
        {
            // This must run first because it creates the labels and button that the following
            // lines write to.
            InitializeComponent();

            // The resource strings replace the designer's default texts, so the shown texts follow
            // the current language resources.
            this.Text               = ResMng.Resource.GetString("CMN_Version_Title");
            this.lblTelTitle.Text   = ResMng.Resource.GetString("CMN_Version_Inquiries");              // お客様電話相談窓口
            this.lblTel.Text        = ResMng.Resource.GetString("CMN_Version_Tel");                     // 番号
            this.lblVer.Text        = ResMng.Resource.GetString("CMN_Version_VerInf");                  // バージョン情報
            this.lblPCVerTitle.Text = ResMng.Resource.GetString("CMN_Version_PCApi");
            this.btnOK.Text         = ResMng.Resource.GetString("CMN_Version_Button");

            // The mode is stored before ChangeVersionLocation runs, after all label texts are set,
            // so layout is computed from the final texts.
            m_Mode = mode;

            ChangeVersionLocation();
        }

        #region プロパティ

        /// <summary>
        /// 画面ユーザ表示データメモリ
        /// </summary>
        public Kpcm2Data Data
        {
            // Data must be set before the form becomes visible, because VisibleChanged reads it
            // without a null check.
            get { return m_Data; }
            set { m_Data = value; }
        }

        #endregion

        #region ボタンイベント処理

        /// <summary>
        /// OKボタン押下イベント
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnOK_Click(object sender, EventArgs e)
        {
            Close();
        }

        #endregion

        #region フォームイベント処理

        /// <summary>
        /// フォーム表示イベント処理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void VersionForm_VisibleChanged(object sender, EventArgs e)
        {
            // 表示状態の場合
            if (Visible == true)
            {
                // When connected with the PC application selected, the OS and GUI versions held in
                // D2 are cleared before UpdateDisplay, so values from an earlier read are not
                // shown.
                if (Data.IsConnect && Data.SelectUnit == EUnitType.D2)
                {
                    Data.D2.VersionOs = null;
                    Data.D2.VersionGui = null;
                }
                UpdateDisplay();
            }
            // 非表示状態の場合
            else
            {
                // The flag is static, so it is shared by every instance. Resetting it on hide
                // means each showing starts with the sub-code display off.
                isShowSubCode = false;
            }
        }

        /// <summary>
        /// キー入力イベント処理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void VersionForm_KeyUp(object sender, KeyEventArgs e)
        {
        }

        #endregion

        #region 表示

        /// <summary>
        /// 文字列に合わせてラベルを並べる
        /// 項目名の右に種別名（APP・OS・GUI）、その右にバージョンの列を置き、フォームの幅をそれに合わせる。
        /// </summary>
        private void ChangeVersionLocation()
        {
            // Title column start: with the designer sizes, the PC title's Right is 118+89=207 and
            // the unit title's Right is 118+133=251, so left is 251+6=257 and all three type
            // titles align there.
            int left = Math.Max(lblPCVerTitle.Right, lblUnitVerTitle.Right) + 6;
            lblAppVerTitle.Left = left;
            lblOsVerTitle.Left = left;
            lblGuiVerTitle.Left = left;

            // Value column start: continuing the example, the APP title's Right is 257+27=284, the
            // widest of the type titles and the contact title (33+109=142), so valueLeft is 290.
            int valueLeft = Math.Max(lblTelTitle.Right, Math.Max(lblAppVerTitle.Right, Math.Max(lblOsVerTitle.Right, lblGuiVerTitle.Right))) + 6;
            // The hidden contact-number label is moved too, so it stays in the value column.
            foreach (Label value in new Label[] { lblTel, lblPCVer, lblUnitVer, lblOsVer, lblGuiVer })
            {
                value.Left = valueLeft;
            }
            // Width only grows: 290+108=398 plus the left margin 33 gives 431, which is larger
            // than 384, so the client width becomes 431; a narrower result keeps the current
            // width.
            this.ClientSize = new Size(Math.Max(this.ClientSize.Width, lblUnitVer.Right + lblTelTitle.Left), this.ClientSize.Height);
            // The button is centered on the final width: (431-100)/2 = 165.
            btnOK.Left = (this.ClientSize.Width - btnOK.Width) / 2;
        }

        /// <summary>
        /// バージョンの表示を更新する
        /// ツール自身のバージョンと、接続中のユニットのバージョン（D2 は本体・OS・GUI、M2 は本体）を表示する。
        /// 未接続や未取得の項目は空欄。
        /// </summary>
        public void UpdateDisplay()
        {
            // Uses the version of the assembly that contains this form.
            Version ver = GetType().Assembly.GetName().Version;
            // Each part is padded to at least two digits and the revision is not shown: 3.0.0
            // gives "Ver. 03.00.00", and a build of 123 stays "123".
            lblPCVer.Text = string.Format("Ver. {0:00}.{1:00}.{2:00}", ver.Major, ver.Minor, ver.Build);

            // Because connected is false when Data is null, the unit labels below are never read
            // through a null Data.
            bool connected = Data != null && Data.IsConnect;
            bool isD2 = connected && Data.SelectUnit == EUnitType.D2;
            // Any SelectUnit other than M2 falls to D2; unit is non-null whenever Data is, so it
            // is safe to dereference once connected is true.
            DataUnit unit = (Data == null) ? null : (Data.SelectUnit == EUnitType.M2 ? (DataUnit)Data.M2 : Data.D2);
            // A null or empty unit version shows as a blank label rather than a bare "Ver. ".
            lblUnitVer.Text = connected ? VersionText(unit.Version) : "";
            // After the show handler clears the D2 OS and GUI versions, these two labels come out
            // blank until new values are stored.
            lblOsVer.Text = isD2 ? VersionText(unit.VersionOs) : "";
            lblGuiVer.Text = isD2 ? VersionText(unit.VersionGui) : "";
            // The OS and GUI rows are shown only for a connected D2; for M2 or when disconnected
            // they are hidden and their texts are emptied.
            lblOsVerTitle.Visible = isD2;
            lblOsVer.Visible = isD2;
            lblGuiVerTitle.Visible = isD2;
            lblGuiVer.Visible = isD2;
        }

        /// <summary>
        /// Turns a unit version string into display text: "1.2" gives "Ver. 1.2", and null or ""
        /// gives "".
        /// </summary>
        private static string VersionText(string version)
        {
            return string.IsNullOrEmpty(version) ? "" : "Ver. " + version;
        }

        #endregion

        #region リソースを解放します。

        /// <summary>
        /// リソースを解放します。
        /// </summary>
        /// <param name="disposing"></param>
        [System.Runtime.ExceptionServices.HandleProcessCorruptedStateExceptions]
        protected override void Dispose(bool disposing)
        {
            // The base form is disposed even if disposing the components throws.
            if (disposing)
            {
                try
                {
                    // components may stay null, and the null-conditional call skips it.
                    components?.Dispose();
                }
                finally
                {
                    base.Dispose(true);
                }
            }
            else
            {
                // On the finalizer path the managed components are left alone and only the base
                // form is released.
                base.Dispose(false);
            }
        }

        #endregion

        #region Windows フォーム デザイナ生成のコード

        /// <summary>
        /// デザイナ サポートに必要なメソッドです。このメソッドの内容を
        /// コード エディタで変更しないでください。
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(VersionForm));
            this.lblTelTitle = new System.Windows.Forms.Label();
            this.lblVer = new System.Windows.Forms.Label();
            this.lblPCVerTitle = new System.Windows.Forms.Label();
            this.lblUnitVerTitle = new System.Windows.Forms.Label();
            this.lblTel = new System.Windows.Forms.Label();
            this.lblPCVer = new System.Windows.Forms.Label();
            this.lblUnitVer = new System.Windows.Forms.Label();
            this.btnOK = new System.Windows.Forms.Button();
            this.lblOsVerTitle = new System.Windows.Forms.Label();
            this.lblOsVer = new System.Windows.Forms.Label();
            this.lblGuiVer = new System.Windows.Forms.Label();
            this.lblGuiVerTitle = new System.Windows.Forms.Label();
            this.lblAppVerTitle = new System.Windows.Forms.Label();
            this.SuspendLayout();
            //
            // lblTelTitle
            //
            this.lblTelTitle.AutoSize = true;
            this.lblTelTitle.BackColor = System.Drawing.Color.Transparent;
            this.lblTelTitle.Location = new System.Drawing.Point(33, 36);
            this.lblTelTitle.Name = "lblTelTitle";
            this.lblTelTitle.Size = new System.Drawing.Size(109, 12);
            this.lblTelTitle.TabIndex = 0;
            this.lblTelTitle.Text = "OMRON Corporation";
            //
            // lblVer
            //
            this.lblVer.AutoSize = true;
            this.lblVer.BackColor = System.Drawing.Color.Transparent;
            this.lblVer.Location = new System.Drawing.Point(33, 65);
            this.lblVer.Name = "lblVer";
            this.lblVer.Size = new System.Drawing.Size(74, 12);
            this.lblVer.TabIndex = 2;
            this.lblVer.Text = "バージョン情報";
            //
            // lblPCVerTitle
            //
            this.lblPCVerTitle.AutoSize = true;
            this.lblPCVerTitle.BackColor = System.Drawing.Color.Transparent;
            this.lblPCVerTitle.Location = new System.Drawing.Point(118, 65);
            this.lblPCVerTitle.Name = "lblPCVerTitle";
            this.lblPCVerTitle.Size = new System.Drawing.Size(89, 12);
            this.lblPCVerTitle.TabIndex = 3;
            this.lblPCVerTitle.Text = "PCアプリケーション";
            //
            // lblUnitVerTitle
            //
            this.lblUnitVerTitle.AutoSize = true;
            this.lblUnitVerTitle.BackColor = System.Drawing.Color.Transparent;
            this.lblUnitVerTitle.Location = new System.Drawing.Point(118, 94);
            this.lblUnitVerTitle.Name = "lblUnitVerTitle";
            this.lblUnitVerTitle.Size = new System.Drawing.Size(133, 12);
            this.lblUnitVerTitle.TabIndex = 5;
            this.lblUnitVerTitle.Text = "表示ユニット／計測ユニット";
            //
            // lblTel
            //
            this.lblTel.BackColor = System.Drawing.Color.Transparent;
            this.lblTel.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.lblTel.Location = new System.Drawing.Point(230, 31);
            this.lblTel.Name = "lblTel";
            this.lblTel.Padding = new System.Windows.Forms.Padding(5, 0, 0, 0);
            this.lblTel.Size = new System.Drawing.Size(108, 23);
            this.lblTel.TabIndex = 1;
            this.lblTel.Text = "XXX-XXX-XXXX";
            this.lblTel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.lblTel.Visible = false;
            //
            // lblPCVer
            //
            this.lblPCVer.BackColor = System.Drawing.Color.Transparent;
            this.lblPCVer.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.lblPCVer.Location = new System.Drawing.Point(230, 60);
            this.lblPCVer.Name = "lblPCVer";
            this.lblPCVer.Padding = new System.Windows.Forms.Padding(5, 0, 0, 0);
            this.lblPCVer.Size = new System.Drawing.Size(108, 23);
            this.lblPCVer.TabIndex = 4;
            this.lblPCVer.Text = "Ver. 03.00.00";
            this.lblPCVer.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            //
            // lblUnitVer
            //
            this.lblUnitVer.BackColor = System.Drawing.Color.Transparent;
            this.lblUnitVer.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.lblUnitVer.Location = new System.Drawing.Point(230, 89);
            this.lblUnitVer.Name = "lblUnitVer";
            this.lblUnitVer.Padding = new System.Windows.Forms.Padding(5, 0, 0, 0);
            this.lblUnitVer.Size = new System.Drawing.Size(108, 23);
            this.lblUnitVer.TabIndex = 6;
            this.lblUnitVer.Text = "Ver. 03.00";
            this.lblUnitVer.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            //
            // btnOK
            //
            this.btnOK.Location = new System.Drawing.Point(142, 177);
            this.btnOK.Name = "btnOK";
            this.btnOK.Size = new System.Drawing.Size(100, 35);
            this.btnOK.TabIndex = 7;
            this.btnOK.Text = "OK";
            this.btnOK.UseVisualStyleBackColor = true;
            this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
            //
            // lblOsVerTitle
            //
            this.lblOsVerTitle.AutoSize = true;
            this.lblOsVerTitle.BackColor = System.Drawing.Color.Transparent;
            this.lblOsVerTitle.Location = new System.Drawing.Point(198, 123);
            this.lblOsVerTitle.Name = "lblOsVerTitle";
            this.lblOsVerTitle.Size = new System.Drawing.Size(20, 12);
            this.lblOsVerTitle.TabIndex = 8;
            this.lblOsVerTitle.Text = "OS";
            //
            // lblOsVer
            //
            this.lblOsVer.BackColor = System.Drawing.Color.Transparent;
            this.lblOsVer.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.lblOsVer.Location = new System.Drawing.Point(230, 118);
            this.lblOsVer.Name = "lblOsVer";
            this.lblOsVer.Padding = new System.Windows.Forms.Padding(5, 0, 0, 0);
            this.lblOsVer.Size = new System.Drawing.Size(108, 23);
            this.lblOsVer.TabIndex = 9;
            this.lblOsVer.Text = "Ver. 03.00";
            this.lblOsVer.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            //
            // lblGuiVer
            //
            this.lblGuiVer.BackColor = System.Drawing.Color.Transparent;
            this.lblGuiVer.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.lblGuiVer.Location = new System.Drawing.Point(230, 147);
            this.lblGuiVer.Name = "lblGuiVer";
            this.lblGuiVer.Padding = new System.Windows.Forms.Padding(5, 0, 0, 0);
            this.lblGuiVer.Size = new System.Drawing.Size(108, 23);
            this.lblGuiVer.TabIndex = 10;
            this.lblGuiVer.Text = "Ver. 03.00";
            this.lblGuiVer.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.lblGuiVer.Visible = false;
            //
            // lblGuiVerTitle
            //
            this.lblGuiVerTitle.AutoSize = true;
            this.lblGuiVerTitle.BackColor = System.Drawing.Color.Transparent;
            this.lblGuiVerTitle.Location = new System.Drawing.Point(198, 152);
            this.lblGuiVerTitle.Name = "lblGuiVerTitle";
            this.lblGuiVerTitle.Size = new System.Drawing.Size(24, 12);
            this.lblGuiVerTitle.TabIndex = 11;
            this.lblGuiVerTitle.Text = "GUI";
            this.lblGuiVerTitle.Visible = false;
            //
            // lblAppVerTitle
            //
            this.lblAppVerTitle.AutoSize = true;
            this.lblAppVerTitle.BackColor = System.Drawing.Color.Transparent;
            this.lblAppVerTitle.Location = new System.Drawing.Point(198, 94);
            this.lblAppVerTitle.Name = "lblAppVerTitle";
            this.lblAppVerTitle.Size = new System.Drawing.Size(27, 12);
            this.lblAppVerTitle.TabIndex = 8;
            this.lblAppVerTitle.Text = "APP";
            //
            // VersionForm
            //
            this.AcceptButton = this.btnOK;
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
            this.ClientSize = new System.Drawing.Size(384, 224);
            this.Controls.Add(this.lblGuiVerTitle);
            this.Controls.Add(this.lblGuiVer);
            this.Controls.Add(this.lblOsVer);
            this.Controls.Add(this.lblAppVerTitle);
            this.Controls.Add(this.lblOsVerTitle);
            this.Controls.Add(this.btnOK);
            this.Controls.Add(this.lblUnitVer);
            this.Controls.Add(this.lblPCVer);
            this.Controls.Add(this.lblTel);
            this.Controls.Add(this.lblUnitVerTitle);
            this.Controls.Add(this.lblPCVerTitle);
            this.Controls.Add(this.lblVer);
            this.Controls.Add(this.lblTelTitle);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.KeyPreview = true;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "VersionForm";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "バージョン情報";
            this.VisibleChanged += new System.EventHandler(this.VersionForm_VisibleChanged);
            this.KeyUp += new System.Windows.Forms.KeyEventHandler(this.VersionForm_KeyUp);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion

        #region メンバ変数

        /// <summary>
        /// お客様電話相談窓口ラベル
        /// </summary>
        private System.Windows.Forms.Label lblTelTitle;

        /// <summary>
        /// バージョン情報ラベル
        /// </summary>
        private System.Windows.Forms.Label lblVer;
        /// <summary>
        /// PCアプリケーションラベル
        /// </summary>
        private System.Windows.Forms.Label lblPCVerTitle;

        /// <summary>
        /// 表示ユニット／計測ユニットラベル
        /// </summary>
        private System.Windows.Forms.Label lblUnitVerTitle;

        /// <summary>
        /// お客様電話相談窓口番号ラベル
        /// </summary>
        private System.Windows.Forms.Label lblTel;

        /// <summary>
        /// PCアプリケーションバージョンラベル
        /// </summary>
        private System.Windows.Forms.Label lblPCVer;

        /// <summary>
        /// 表示ユニット／計測ユニットバージョンラスル
        /// </summary>
        private System.Windows.Forms.Label lblUnitVer;

        /// <summary>
        /// OKボタン
        /// </summary>
        private System.Windows.Forms.Button btnOK;
       
        /// <summary>
        /// OSラベル
        /// </summary>
        private System.Windows.Forms.Label lblOsVerTitle;

        /// <summary>
        /// OSバージョンラベル
        /// </summary>
        private System.Windows.Forms.Label lblOsVer;

        /// <summary>
        /// GUIバージョンラベル
        /// </summary>
        private System.Windows.Forms.Label lblGuiVer;
        /// <summary>
        /// GUIラベル
        /// </summary>
        private System.Windows.Forms.Label lblGuiVerTitle;
        /// <summary>
        /// アプリケーションラベル
        /// </summary>
        private System.Windows.Forms.Label lblAppVerTitle;

        /// <summary>
        /// Container for designer components; it is null unless assigned elsewhere, which Dispose
        /// allows for.
        /// </summary>
        private System.ComponentModel.Container components = null;
        /// <summary>
        /// Backing field for Data; it is read by both the show handler and UpdateDisplay.
        /// </summary>
        private Kpcm2Data m_Data;
        private EMode m_Mode;
        #endregion
    }
}
