/*
 * Runs a two-step reset flow inside a wizard: a selection screen offers one or two checkboxes,
 * depending on the selected unit type, and a confirmation screen offers Yes/No radio buttons.
 * ChangeDisplay is the single place that sets DispNo, swaps which controls are visible, lays out
 * the labels and then asks the host to refresh the title and buttons, which it reads back through
 * TitleText, PrevBtnText and NextBtnText. Confirming with Yes calls Kpcm2.ExecInitialize, and on
 * success the parent form stays disabled until UpdateDisplay handles the completion notice,
 * reports which items were reset and returns to the maintenance menu. The checkbox states are
 * shared across selection, execution and the completion message, so they must stay untouched
 * between ExecInitialize and UpdateDisplay.
 */
using System.Text;
using System.Windows.Forms;

using ExCtrls;

namespace OMRON
{
    /// <summary>
    /// 初期化画面（パート別）
    /// </summary>
    public class InitializePage : WizardControl
    {
        /// <summary>
        /// コンストラクタ
        /// </summary>
        public InitializePage()
        {
            // The checkboxes and radio buttons are created hidden; which of them appear is decided
            // on each Show by ChangeDisplay.
            InitializeComponent();
        }

        /// <summary>
        /// 画面データを取得します。
        /// </summary>
        private Kpcm2Data Kpcm2
        {
            // The cast uses 'as', so this is null when Data is not a Kpcm2Data; every member below
            // that reads SelectUnit or calls ExecInitialize assumes Data has that type.
            get { return Data as Kpcm2Data; }
        }

        #region 基本動作

        /// <summary>
        /// 画面番号が示す画面を表示するかを判定します。
        /// </summary>
        /// <param name="no">表示する画面番号</param>
        public override bool IsDisplay(int no)
        {
            // This page serves two screens: InitializeSelect picks the items to reset and
            // InitializeConfirm confirms. Any other screen number belongs to another page.
            if (((int)EDispNo.InitializeSelect <= no) && (no <= (int)EDispNo.InitializeConfirm))
            {
                // The range test depends on InitializeSelect's value not being greater than
                // InitializeConfirm's; any other screen number lying numerically between them
                // would also be claimed by this page.
                return true;
            }
            return false;
        }

        /// <summary>
        /// 画面表示を行います。
        /// </summary>
        /// <param name="no">表示する画面番号</param>
        public override void Show(int no)
        {
            // base.Show runs first, and then ChangeDisplay assigns DispNo itself and rebuilds the
            // controls for that screen.
            base.Show(no);

            ChangeDisplay(no);
        }


        /// <summary>
        /// ウィザードページのタイトルテキストを取得します。
        /// 各画面において、ウィザードページのタイトルが一意であることを保証する必要があります。
        /// </summary>
        public override string TitleText
        {
            get
            {
                // Other screen numbers give an empty title.
                string result = "";

                switch (DispNo)
                {
                    case (int)EDispNo.InitializeSelect:
                    case (int)EDispNo.InitializeConfirm:
                        // Both screens share one title, taken from the resource table.
                        result = ResMng.Resource.GetString("MNT_Init_Title");
                        break;
                }

                return result;
            }
        }

        /// <summary>
        /// 前へボタンのテキストを取得します。
        /// 画面により存在しない場合はnullを返却します。
        /// </summary>
        public override string PrevBtnText
        {
            get
            {
                // Screen numbers that match no case keep null, which by the summary means the page
                // shows no Back button.
                string text = null;

                switch (DispNo)
                {
                    case (int)EDispNo.InitializeSelect:
                        text = ResMng.Resource.GetString("MNT_Init_BtnPrev");
                        break;

                    case (int)EDispNo.InitializeConfirm:
                        text = ResMng.Resource.GetString("MNT_InitConf_BtnPrev");
                        break;
                }

                return text;
            }
        }

        /// <summary>
        /// 次へボタンのテキストを取得します。
        /// 画面により存在しない場合はnullを返却します。
        /// </summary>
        public override string NextBtnText
        {
            get
            {
                string text = null;

                switch (DispNo)
                {
                    case (int)EDispNo.InitializeSelect:
                        text = ResMng.Resource.GetString("MNT_Init_BtnNext");
                        break;

                    case (int)EDispNo.InitializeConfirm:
                        text = ResMng.Resource.GetString("MNT_InitConf_BtnNext");
                        break;
                }

                return text;
            }
        }


        /// <summary>
        /// 画面の前へボタンを押された時に呼び出されます。
        /// </summary>
        public override void PrevBtnClick()
        {
            // On InitializeSelect, Back returns to the maintenance menu. On InitializeConfirm it
            // goes back to the selection screen, where ChangeDisplay clears both checkboxes.
            switch (DispNo)
            {
                case (int)EDispNo.InitializeSelect:
                    // Only the host is notified here; DispNo on this page is left unchanged while
                    // the host switches screens.
                    OnNotify(this, ENotifyType.DisplayChange, EDispNo.MainteMenu);
                    break;

                case (int)EDispNo.InitializeConfirm:
                    // This page serves both screens, so it switches locally through ChangeDisplay
                    // rather than notifying the host.
                    ChangeDisplay((int)EDispNo.InitializeSelect);
                    break;
            }
        }
        
        /// <summary>
        /// 画面の次へボタンを押された時に呼び出されます。
        /// </summary>
        public override void NextBtnClick()
        {
            switch (DispNo)
            {
                case (int)EDispNo.InitializeSelect:
                    // At least one item must be checked. On the display unit chkItem2 is hidden
                    // and already cleared by ChangeDisplay(InitializeSelect), so only chkItem1 counts there.
                    if ((chkItem1.Checked == false) && (chkItem2.Checked == false))
                    {
                        // Returning here without calling ChangeDisplay keeps the user on the
                        // selection screen.
                        ResMng.ShowMsg(EMsgType.Error, ResMng.Resource.GetString("MSG_Init_SelectError"));
                        return;
                    }

                    // The checkboxes are hidden on the confirm screen but keep their state, which
                    // both ExecInitialize and UpdateDisplay read later.
                    ChangeDisplay((int)EDispNo.InitializeConfirm);
                    break;

                case (int)EDispNo.InitializeConfirm:
                    // rbNo is preselected on entering InitializeConfirm, so Next with No chosen does
                    // nothing and the page stays on the confirmation screen.
                    if (rbYes.Checked)
                    {
                        bool result;

                        // Arguments map to the visible checkboxes: on M2 both are passed as they
                        // stand; otherwise the single visible chkItem1 goes in the second position
                        // and the first is false. For example, a non-M2 unit with chkItem1 checked
                        // calls ExecInitialize(false, true).
                        if (Kpcm2.SelectUnit == EUnitType.M2)
                        {
                            result = Kpcm2.ExecInitialize(chkItem1.Checked, chkItem2.Checked);
                        }
                        else
                        {
                            result = Kpcm2.ExecInitialize(false, chkItem1.Checked);
                        }

                        // The form is disabled only on success and is enabled again in
                        // UpdateDisplay when the completion notice arrives. On failure the form
                        // stays enabled on InitializeConfirm.
                        if (result)
                        {
                            //------------------------------------------------------
                            // 入力チェックを行わないので
                            // 初期化成功以外は初期化画面から動けないように操作を
                            // 許可しません
                            //------------------------------------------------------
                            ParentForm.Enabled = false;
                        }
                    }
                    break;
            }

        }
        /// <summary>
        /// 初期化完了 オブザーバーイベントを受けて更新します
        /// </summary>
        public override void UpdateDisplay()
        {
            // The joined name list is built from the checkbox states left over from the selection
            // screen. With both checked it is "Item1、Item2"; with only chkItem2 checked it is just
            // "Item2", because the separator is added only when both are set.
            if (Kpcm2.SelectUnit == EUnitType.M2)
            {
                string msg = "";
                string separator = "";
                string itemName1 = "";
                string itemName2 = "";

                //-------------------------------------------
                // 初期化対象項目名を追加
                //-------------------------------------------
                if (chkItem2.Checked)
                {
                    itemName2 = chkItem2.Text;
                }
                else
                {
                    itemName2 = "";
                }
                if ((chkItem1.Checked) && (chkItem2.Checked))
                {
                    separator = "、";
                }
                else
                {
                    separator = "";
                }
                if (chkItem1.Checked)
                {
                    itemName1 = chkItem1.Text;
                }
                else
                {
                    itemName1 = "";
                }
                msg = string.Format("{0}{1}{2}", itemName1, separator, itemName2);
                // The resource text acts as the format string and receives the joined item names
                // as {0}.
                msg = string.Format(ResMng.Resource.GetString("MSG_M2_Init_Complete"), msg);
                ResMng.ShowMsg(EMsgType.Info, msg);
            }
            else
            {
                // Units other than M2 get a fixed completion message with no item names.
                ResMng.ShowMsg(EMsgType.Info, ResMng.Resource.GetString("MSG_D2_Init_Complete"));
            }
            // This matches the disable in NextBtnClick. The form must be enabled again before
            // navigating, or the maintenance menu would open on a disabled form.
            ParentForm.Enabled = true;
            OnNotify(this, ENotifyType.DisplayChange, EDispNo.MainteMenu);
        }

        /// <summary>
        /// 画面タイプによって表示を切り替えます。
        /// </summary>
        /// <param name="no"></param>
        public void ChangeDisplay(int no)
        {
            // DispNo is assigned before anything else, because the switch below and the title and
            // button getters queried by the later notifications all read it.
            DispNo = no;

            switch (DispNo)
            {
                case (int)EDispNo.InitializeSelect:
                    // The Attention and checkbox texts are set before positioning, because
                    // lblAttention is AutoSize and its Height and Width follow its text.
                    lblComment.Text = ResMng.Resource.GetString("MNT_Init_Comment");
                    // The checkboxes are cleared on every entry to InitializeSelect, so an earlier choice
                    // is never carried into a new reset.
                    chkItem1.Checked = false;
                    chkItem2.Checked = false;
                    if (Kpcm2.SelectUnit == EUnitType.M2)
                    {
                        lblAttention.Text = ResMng.Resource.GetString("MNT_Init_Attention2");
                        chkItem1.Text = ResMng.Resource.GetString("MNT_M2_Init_Item1");
                        chkItem2.Text = ResMng.Resource.GetString("MNT_M2_Init_Item2");
                        chkItem1.Visible = true;
                        chkItem2.Visible = true;
                    }
                    else
                    {
                        lblAttention.Text = ResMng.Resource.GetString("MNT_Init_Attention1");
                        chkItem1.Text = ResMng.Resource.GetString("MNT_D2_Init_Item1");
                        chkItem1.Visible = true;
                        chkItem2.Visible = false;
                    }
                    // This puts the label's bottom edge at y=320 and centres it across the page.
                    // For example, Height 12 gives Top 308, and Width 200 on the 632-wide page
                    // gives Left 216.
                    lblAttention.Top = 320 - lblAttention.Height;
                    lblAttention.Left = (Width - lblAttention.Width) / 2;
                    lblAttention.Visible = true;
                    rbYes.Visible = false;
                    rbNo.Visible = false;
                    break;

                case (int)EDispNo.InitializeConfirm:
                    lblComment.Text = ResMng.Resource.GetString("MNT_InitConf_Comment");
                    rbYes.Text = ResMng.Resource.GetString("MNT_InitConf_Select1");
                    rbNo.Text = ResMng.Resource.GetString("MNT_InitConf_Select2");
                    // The Attention label and the checkboxes are hidden here but not cleared, so
                    // the selection survives until execution.
                    lblAttention.Visible = false;
                    chkItem1.Visible = false;
                    chkItem2.Visible = false;
                    rbYes.Visible = true;
                    rbNo.Visible = true;
                    // Setting rbNo.Checked also unchecks rbYes, because both radio buttons sit in
                    // the same container, so every entry to the confirm screen starts at No.
                    rbNo.Checked = true;
                    break;
            }

           
                 // The comment's bottom edge goes at y=100, and its Left is the smaller of the
                 // centred position and chkItem1.Left, so the comment never starts to the right of
                 // the checkbox column. For example, label width 300 gives a centred Left of 166,
                 // which is less than 220, so Left becomes 166; label width 100 gives 266, so Left
                 // becomes 220.
                 lblComment.Top = 100 - lblComment.Height;
                int tmpLeft = (base.Width - lblComment.Width) / 2;
                if (chkItem1.Left > tmpLeft)
                {
                    lblComment.Left = tmpLeft;
                }
                else
                {
                    lblComment.Left = chkItem1.Left;
                }
             
     
                

            // These notices make the host re-read TitleText and the button texts for the DispNo
            // that was just set.
            OnNotify(this, ENotifyType.UPDATE_TITLE, null);
            OnNotify(this, ENotifyType.UPDATE_BUTTON_STATE, null);
        }

        #endregion

        /// <summary>
        /// リソースを解放します。
        /// </summary>
        /// <param name="disposing"></param>
        [System.Runtime.ExceptionServices.HandleProcessCorruptedStateExceptions]
        protected override void Dispose(bool disposing)
        {
            // Disposing components inside try means base.Dispose still runs if it throws;
            // components is declared null, so the ?. skips the call.
            if (disposing)
            {
                try
                {
                    components?.Dispose();
                }
                finally
                {
                    base.Dispose(true);
                }
            }
            else
            {
                base.Dispose(false);
            }
        }


        #region Windows フォーム デザイナ生成のコード

        /// <summary>
        /// デザイナ サポートに必要なメソッドです。このメソッドの内容を
        /// コード エディタで変更しないでください。
        /// </summary>
        private void InitializeComponent()
        {
            this.chkItem1 = new System.Windows.Forms.CheckBox();
            this.lblComment = new System.Windows.Forms.Label();
            this.lblAttention = new System.Windows.Forms.Label();
            this.rbYes = new System.Windows.Forms.RadioButton();
            this.rbNo = new System.Windows.Forms.RadioButton();
            this.chkItem2 = new System.Windows.Forms.CheckBox();
            this.SuspendLayout();
            //
            // chkItem1
            //
            this.chkItem1.AutoSize = true;
            this.chkItem1.Location = new System.Drawing.Point(220, 150);
            this.chkItem1.Name = "chkItem1";
            this.chkItem1.Size = new System.Drawing.Size(84, 16);
            this.chkItem1.TabIndex = 12;
            this.chkItem1.Text = "設定値クリア";
            this.chkItem1.UseVisualStyleBackColor = true;
            this.chkItem1.Visible = false;
            //
            // lblComment
            //
            this.lblComment.AutoSize = true;
            this.lblComment.Location = new System.Drawing.Point(180, 100);
            this.lblComment.Name = "lblComment";
            this.lblComment.Size = new System.Drawing.Size(157, 12);
            this.lblComment.TabIndex = 10;
            this.lblComment.Text = "初期化対象を選択してください。";
            //
            // lblAttention
            //
            this.lblAttention.AutoSize = true;
            this.lblAttention.Location = new System.Drawing.Point(100, 320);
            this.lblAttention.Name = "lblAttention";
            this.lblAttention.Size = new System.Drawing.Size(157, 12);
            this.lblAttention.TabIndex = 10;
            this.lblAttention.Text = "初期化を実行すると、設定値をクリアします。";
            //
            // rbYes
            //
            this.rbYes.AutoSize = true;
            this.rbYes.Location = new System.Drawing.Point(220, 150);
            this.rbYes.Name = "rbYes";
            this.rbYes.Size = new System.Drawing.Size(43, 16);
            this.rbYes.TabIndex = 13;
            this.rbYes.TabStop = true;
            this.rbYes.Text = "はい";
            this.rbYes.UseVisualStyleBackColor = true;
            this.rbYes.Visible = false;
            //
            // rbNo
            //
            this.rbNo.AutoSize = true;
            this.rbNo.Location = new System.Drawing.Point(220, 200);
            this.rbNo.Name = "rbNo";
            this.rbNo.Size = new System.Drawing.Size(52, 16);
            this.rbNo.TabIndex = 14;
            this.rbNo.TabStop = true;
            this.rbNo.Text = "いいえ";
            this.rbNo.UseVisualStyleBackColor = true;
            this.rbNo.Visible = false;
            //
            // chkItem2
            //
            this.chkItem2.AutoSize = true;
            this.chkItem2.Location = new System.Drawing.Point(220, 200);
            this.chkItem2.Name = "chkItem2";
            this.chkItem2.Size = new System.Drawing.Size(84, 16);
            this.chkItem2.TabIndex = 12;
            this.chkItem2.Text = "設定値クリア";
            this.chkItem2.UseVisualStyleBackColor = true;
            this.chkItem2.Visible = false;
            //
            // InitializePage
            //
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.Controls.Add(this.rbNo);
            this.Controls.Add(this.rbYes);
            this.Controls.Add(this.chkItem2);
            this.Controls.Add(this.chkItem1);
            this.Controls.Add(this.lblComment);
            this.Controls.Add(this.lblAttention);
            this.Name = "InitializePage";
            this.Size = new System.Drawing.Size(632, 386);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        #region メンバ変数

        /// <summary>
        /// 設定値クリア チェックボックス1
        /// </summary>
        private System.Windows.Forms.CheckBox chkItem1;

        /// <summary>
        /// コメントラベル
        /// </summary>
        private System.Windows.Forms.Label lblComment;

        /// <summary>
        /// ラベル
        /// </summary>
        private System.Windows.Forms.Label lblAttention;

        /// <summary>
        /// ラジオボタン はい
        /// </summary>
        private System.Windows.Forms.RadioButton rbYes;

        /// <summary>
        /// ラジオボタン いいえ
        /// </summary>
        private System.Windows.Forms.RadioButton rbNo;

        /// <summary>
        /// 設定値クリア チェックボックス2
        /// </summary>
        private System.Windows.Forms.CheckBox chkItem2;

        /// <summary>
        /// 必要なデザイナ変数です。
        /// </summary>
        private System.ComponentModel.Container components = null;
 
        #endregion
    }
}
