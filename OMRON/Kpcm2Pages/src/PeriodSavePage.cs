/*
 * Lets the user choose which periodic logs to save by mapping three check boxes onto flags of
 * Kpcm2.D2.DataSave. Each box's Tag holds its DataSaveType flag. One shared CheckedChanged handler
 * ORs that flag in or masks it out, so the page edits the shared device data directly and keeps no
 * copy of its own. Show lets the base display the page and then copies the current flags into the
 * boxes. Both paths end by telling the wizard to enable Next only while at least one flag is set.
 * Prev returns to the user menu, and Next goes to file selection.
 */
using System;
using System.Text;
using System.Windows.Forms;

using ExCtrls;

namespace OMRON
{
    /// <summary>
    /// 定期データ保存画面
    /// </summary>
    public class PeriodSavePage : WizardControl
    {
        #region Member variables

        private System.Windows.Forms.Label lblComment;
        private System.Windows.Forms.GroupBox gbError;
        private System.Windows.Forms.GroupBox gbSave;
        private System.Windows.Forms.GroupBox gbPower;
        private System.Windows.Forms.CheckBox cbxError;
        private System.Windows.Forms.CheckBox cbxSave;
        private System.Windows.Forms.CheckBox cbxPower;

        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.Container components = null;

        #endregion

        #region Constructor and desrtuctor
        /// <summary>
        /// PeriodSavePage クラスの新しいインスタンスを初期化します。
        /// </summary>
        public PeriodSavePage()
        {
            try
            {
                // 初期化
                InitializeComponent();

                // コメント
                lblComment.Text = ResMng.Resource.GetString("USR_DataSave_Comment");
                // 定期データ保存選択画面
                cbxPower.Text = ResMng.Resource.GetString("USR_DataSave_Item1");
                cbxSave.Text = ResMng.Resource.GetString("USR_DataSave_Item2");
                cbxError.Text = ResMng.Resource.GetString("USR_DataSave_Item3");

                // チェックボタンにデータを設定
                cbxPower.Tag = DataSaveType.PowerLog;
                // The handler unboxes Tag as DataSaveType, so each Tag must be set before any
                // box's Checked value changes. InitializeComponent never sets Checked, so no event
                // fires before this point.
                cbxSave.Tag = DataSaveType.PowerSaveLog;
                cbxError.Tag = DataSaveType.ErrorLog;
            }
            catch
            {
                // 破棄
                this.Dispose(true);
                // Construction failures dispose the page and rethrow, so no half-initialised page
                // is returned.
                throw;
            }
        }

        /// <summary>
        /// 使用されているすべてのリソースをクリーンアップします。
        /// </summary>
        /// <param name="disposing">マネージ リソースが破棄される場合 true、破棄されない場合は false です。</param>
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
        #endregion

        #region Component Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.lblComment = new System.Windows.Forms.Label();
            this.gbError = new System.Windows.Forms.GroupBox();
            this.cbxError = new System.Windows.Forms.CheckBox();
            this.gbSave = new System.Windows.Forms.GroupBox();
            this.cbxSave = new System.Windows.Forms.CheckBox();
            this.gbPower = new System.Windows.Forms.GroupBox();
            this.cbxPower = new System.Windows.Forms.CheckBox();
            this.gbError.SuspendLayout();
            this.gbSave.SuspendLayout();
            this.gbPower.SuspendLayout();
            this.SuspendLayout();
            // 
            // lblComment
            // 
            this.lblComment.AutoSize = true;
            this.lblComment.Location = new System.Drawing.Point(120, 90);
            this.lblComment.Name = "lblComment";
            this.lblComment.Size = new System.Drawing.Size(168, 12);
            this.lblComment.TabIndex = 0;
            this.lblComment.Text = "保存するデータを選択してください。";
            // 
            // gbError
            // 
            this.gbError.Controls.Add(this.cbxError);
            this.gbError.Location = new System.Drawing.Point(142, 253);
            this.gbError.Name = "gbError";
            this.gbError.Size = new System.Drawing.Size(320, 50);
            this.gbError.TabIndex = 3;
            this.gbError.TabStop = false;
            // 
            // cbxError
            // 
            this.cbxError.AutoSize = true;
            this.cbxError.Location = new System.Drawing.Point(16, 21);
            this.cbxError.Name = "cbxError";
            this.cbxError.Size = new System.Drawing.Size(83, 16);
            this.cbxError.TabIndex = 2;
            this.cbxError.Text = "\u3000エラー履歴";
            this.cbxError.UseVisualStyleBackColor = true;
            this.cbxError.CheckedChanged += new System.EventHandler(this.cbxDataSelect_CheckedChanged);
            // 
            // gbSave
            // 
            this.gbSave.Controls.Add(this.cbxSave);
            this.gbSave.Location = new System.Drawing.Point(142, 185);
            this.gbSave.Name = "gbSave";
            this.gbSave.Size = new System.Drawing.Size(320, 50);
            this.gbSave.TabIndex = 2;
            this.gbSave.TabStop = false;
            // 
            // cbxSave
            // 
            this.cbxSave.AutoSize = true;
            this.cbxSave.Location = new System.Drawing.Point(16, 21);
            this.cbxSave.Name = "cbxSave";
            this.cbxSave.Size = new System.Drawing.Size(128, 16);
            this.cbxSave.TabIndex = 2;
            this.cbxSave.Text = "\u3000電圧上昇抑制履歴";
            this.cbxSave.UseVisualStyleBackColor = true;
            this.cbxSave.CheckedChanged += new System.EventHandler(this.cbxDataSelect_CheckedChanged);
            // 
            // gbPower
            // 
            this.gbPower.Controls.Add(this.cbxPower);
            this.gbPower.Location = new System.Drawing.Point(142, 117);
            this.gbPower.Name = "gbPower";
            this.gbPower.Size = new System.Drawing.Size(320, 50);
            this.gbPower.TabIndex = 1;
            this.gbPower.TabStop = false;
            // 
            // cbxPower
            // 
            this.cbxPower.AutoSize = true;
            this.cbxPower.Location = new System.Drawing.Point(16, 21);
            this.cbxPower.Name = "cbxPower";
            this.cbxPower.Size = new System.Drawing.Size(80, 16);
            this.cbxPower.TabIndex = 2;
            this.cbxPower.Text = "\u3000発電履歴";
            this.cbxPower.UseVisualStyleBackColor = true;
            this.cbxPower.CheckedChanged += new System.EventHandler(this.cbxDataSelect_CheckedChanged);
            // 
            // PeriodSavePage
            // 
            this.Controls.Add(this.gbPower);
            this.Controls.Add(this.gbSave);
            this.Controls.Add(this.gbError);
            this.Controls.Add(this.lblComment);
            this.Name = "PeriodSavePage";
            this.Size = new System.Drawing.Size(632, 386);
            this.gbError.ResumeLayout(false);
            this.gbError.PerformLayout();
            this.gbSave.ResumeLayout(false);
            this.gbSave.PerformLayout();
            this.gbPower.ResumeLayout(false);
            this.gbPower.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
        #endregion

        /// <summary>
        /// D2 デバイス情報を取得します。
        /// </summary>
        private Kpcm2Data Kpcm2
        {
            // Null when Data is not a Kpcm2Data. SetDataSelect and the CheckedChanged handler both
            // dereference it without checking.
            get { return Data as Kpcm2Data; }
        }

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
            // This page handles only the DataSave screen number.
            if (no == (int)EDispNo.DataSave)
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
            // The boxes are synced after base.Show from the DataSave value current at each
            // display. Because the value lives in shared device data, selections from an earlier
            // visit reappear.
            base.Show(no);

            // 項目設定
            SetDataSelect();
        }

        /// <summary>
        /// 前へボタンのテキストを取得します。
        /// </summary>
        public override string PrevBtnText
        {
            get
            {
                string sRet = null;
                // Button texts and the title are given only for DataSave. Any other number yields
                // null button texts and an empty title.
                if (DispNo == (int)EDispNo.DataSave)
                {
                    sRet = ResMng.Resource.GetString("USR_DataSave_BtnPrev");
                }
                return sRet;
            }
        }

        /// <summary>
        /// 次へボタンのテキストを取得します。
        /// </summary>
        public override string NextBtnText
        {
            get
            {
                string sRet = null;
                if (DispNo == (int)EDispNo.DataSave)
                {
                    sRet = ResMng.Resource.GetString("USR_DataSave_BtnNext");
                }
                return sRet;
            }
        }

        /// <summary>
        /// タイトルテキストを取得します。
        /// </summary>
        public override string TitleText
        {
            get
            {
                string sRet = "";
                if (DispNo == (int)EDispNo.DataSave)
                {
                    sRet = ResMng.Resource.GetString("USR_DataSave_Title");
                }
                return sRet;
            }
        }

        /// <summary>
        /// 前へボタンクリックイベント
        /// </summary>
        public override void PrevBtnClick()
        {
            switch (DispNo)
            {
                case (int)EDispNo.DataSave:
                {
                    // ユーザーメニュー画面に遷移
                    OnNotify(this, ENotifyType.DisplayChange, EDispNo.UserMenu);
                    break;
                }
            }
        }

        /// <summary>
        /// 次へボタンクリックイベント
        /// </summary>
        public override void NextBtnClick()
        {
            switch (DispNo)
            {
                case (int)EDispNo.DataSave:
                {
                    // 定期データ保存ファイル選択画面に遷移
                    OnNotify(this, ENotifyType.DisplayChange, EDispNo.DataSaveFileSelect);
                    // The NextBtnEnableChange notices enable Next only while DataSave is not None.
                    break;
                }
            }
        }

        /// <summary>
        /// 項目設定
        /// </summary>
        private void SetDataSelect()
        {
            // 発電
            if ((Kpcm2.D2.DataSave & DataSaveType.PowerLog) == DataSaveType.PowerLog)
            {
                // For example, DataSave = PowerLog | ErrorLog checks cbxPower and cbxError,
                // unchecks cbxSave, and enables Next.
                cbxPower.Checked = true;
            }
            else
            {
                cbxPower.Checked = false;
            }

            // 過電圧
            if ((Kpcm2.D2.DataSave & DataSaveType.PowerSaveLog) == DataSaveType.PowerSaveLog)
            {
                // Setting Checked raises CheckedChanged only when the value actually changes. The
                // handler then writes the same flag back, so syncing leaves DataSave unchanged.
                cbxSave.Checked = true;
            }
            else
            {
                cbxSave.Checked = false;
            }

            // エラー履歴
            if ((Kpcm2.D2.DataSave & DataSaveType.ErrorLog) == DataSaveType.ErrorLog)
            {
                cbxError.Checked = true;
            }
            else
            {
                cbxError.Checked = false;
            }

            // 次へボタン制御
            OnNotify(this, ENotifyType.NextBtnEnableChange, (Kpcm2.D2.DataSave != DataSaveType.None));
        }

        /// <summary>
        /// 定期データ保存チェックボタン状態変更
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void cbxDataSelect_CheckedChanged(object sender, EventArgs e)
        {
            DataSaveType type;
            // The sender is always one of the three boxes wired in InitializeComponent. Any new
            // box attached to this handler needs a DataSaveType Tag, or the unboxing cast throws.
            CheckBox cbx = (CheckBox)sender;

            type = (DataSaveType)cbx.Tag;

            if (cbx.Checked)
            {
                // For example, if DataSave is PowerLog and cbxError is checked, the result is PowerLog | ErrorLog.
                Kpcm2.D2.DataSave |= type;
            }
            else
            {
                // ~type clears only this flag. PowerLog | ErrorLog with ErrorLog unchecked gives PowerLog, and
                // unchecking the last flag gives None, which disables Next.
                Kpcm2.D2.DataSave &= (~type);
            }

            // 次へボタン制御
            OnNotify(this, ENotifyType.NextBtnEnableChange, (Kpcm2.D2.DataSave != DataSaveType.None));
        }

        #endregion
    }
}
