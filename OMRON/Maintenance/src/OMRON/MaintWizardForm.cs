/*
 * Hosts the maintenance wizard: it builds one Kpcm2Data in maintenance mode, hands it to the
 * wizard base as Data, loads its settings file and registers the wizard pages in a fixed order.
 * Pages signal connect requests through OnNotifyCommand, which opens a "connecting" dialog that
 * the status and error handlers later close. The Kpcm2Data events flow back into Kpcm2_DataChange,
 * Kpcm2_ComStatusNotify and Kpcm2_ErrorNotify, which refresh visible pages, update the unit icon
 * and return to the menu page on failure. On closing, any open line is shut, and Dispose saves the
 * settings file back.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Text;
using System.Windows.Forms;
using ExCtrls;

namespace OMRON
{
    public partial class MaintWizardForm : ExCtrls.WizardForm
    {
        private System.Windows.Forms.Button btnNext;
        private System.Windows.Forms.Button btnPrev;
        /// <summary>
        /// Shows the image of the connected unit, or nothing while disconnected; set only by
        /// SetConnectUnit.
        /// </summary>
        private System.Windows.Forms.PictureBox pbUnit;
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Shared with every page through the base Data property, so all pages read and change the
        /// same connection and settings state.
        /// </summary>
        private Kpcm2Data m_Kpcm2Data;                  //データ格納

        /// <summary>
        /// Non-null only while the connecting dialog opened on ConnectStart is showing;
        /// CloseMessageDlg closes it and sets it back to null.
        /// </summary>
        private MessageDlg m_MsgDlg;

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public MaintWizardForm()
            : base()
        {
            // Becomes true only after every step in the try has finished, so the finally block can
            // tell a complete construction from one cut short by an exception.
            bool bRet = false;
            try
            {
                InitializeComponent();

                //データ格納のインスタンス化
                m_Kpcm2Data = new Kpcm2Data(EMode.Maintenance);
                //通信データ変更イベントの登録
                m_Kpcm2Data.DataChange += new EventHandler(Kpcm2_DataChange);
                //通信ステータス通知イベントの登録
                m_Kpcm2Data.ComStatusNotify += new ComStatusNotifyEventHandler(Kpcm2_ComStatusNotify);
                //エラー通知イベントの登録
                m_Kpcm2Data.ErrorNotify += new ErrorNotifyEventHandler(Kpcm2_ErrorNotify);

                //親フォームのデータを設定
                this.Data = m_Kpcm2Data;
                //設定値ファイルの読込
                m_Kpcm2Data.LoadXml();

                //ウィザードフォームのタイトル
                this.FormTitle = ResMng.Resource.GetString("MNT_Title");

                //各WizardPageのインスタンスを作成し、ウィザードフォームのリストに登録する
                this.Pages.Add(new MainMenuPage(EMode.Maintenance));
                // The add order fixes each page's position in Pages, and EDispNo values are cast
                // to int to select pages (InitialDispNo, ChangeDisplay), so reordering these calls
                // changes which page each EDispNo value opens.
                this.Pages.Add(new SettingPage());
                this.Pages.Add(new FileSelectPage());
                this.Pages.Add(new ProgressExPage());
                this.Pages.Add(new ConfirmPage());

                this.Pages.Add(new ConnectPage());
                this.Pages.Add(new ProgressPage());
                this.Pages.Add(new InitializePage());

                //未キャッチ例外:コンストラクタ時のイベント登録
                AppDomain MyAppDomain = System.Threading.Thread.GetDomain();
                // The handler runs for unhandled exceptions from any thread in the domain; its
                // body is empty, so nothing is recorded or recovered.
                MyAppDomain.UnhandledException += new UnhandledExceptionEventHandler(UnHandleException_Catch);

                //メッセージダイアログ
                m_MsgDlg = null;

                bRet = true;
            }
            finally
            {
                if (!bRet)
                {
                    // Calls the base directly so DisposeResources(), which saves the settings file,
                    // does not run on a half-built form.
                    base.Dispose(true);
                }
            }
        }

        /// <summary>
        /// デストラクタ
        /// </summary>
        private void DisposeResources()
        {
            //設定値ファイルへの保存
            m_Kpcm2Data.SaveXml();

            // InitializeComponent here never assigns components, so it stays null unless a
            // designer container is added later.
            if (components != null)
            {
                components.Dispose();
            }
        }

        #region コンポーネント デザイナーで生成されたコード

        /// <summary>
        /// デザイナ サポートに必要なメソッドです。
        /// このメソッドの内容をコード エディタで変更しないでください。
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MaintWizardForm));
            this.btnNext = new System.Windows.Forms.Button();
            this.btnPrev = new System.Windows.Forms.Button();
            this.pbUnit = new System.Windows.Forms.PictureBox();
            this.pnlButtom.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pbUnit)).BeginInit();
            this.SuspendLayout();
            // 
            // pnlButtom
            // 
            this.pnlButtom.Controls.Add(this.pbUnit);
            this.pnlButtom.Controls.SetChildIndex(this.pbUnit, 0);
            // 
            // btnNext
            // 
            this.btnNext.Location = new System.Drawing.Point(514, 12);
            this.btnNext.Name = "btnNext";
            this.btnNext.Size = new System.Drawing.Size(100, 35);
            this.btnNext.TabIndex = 1;
            this.btnNext.Text = "終了";
            this.btnNext.UseVisualStyleBackColor = true;
            // 
            // btnPrev
            // 
            this.btnPrev.Location = new System.Drawing.Point(384, 12);
            this.btnPrev.Name = "btnPrev";
            this.btnPrev.Size = new System.Drawing.Size(100, 35);
            this.btnPrev.TabIndex = 0;
            this.btnPrev.Text = "接続";
            this.btnPrev.UseVisualStyleBackColor = true;
            // 
            // pbUnit
            // 
            this.pbUnit.Location = new System.Drawing.Point(12, 12);
            this.pbUnit.Name = "pbUnit";
            this.pbUnit.Size = new System.Drawing.Size(160, 36);
            this.pbUnit.TabIndex = 2;
            this.pbUnit.TabStop = false;
            // 
            // MaintWizardForm
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.ClientSize = new System.Drawing.Size(632, 446);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "MaintWizardForm";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.MaintWizardForm_FormClosing);
            this.pnlButtom.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.pbUnit)).EndInit();
            this.ResumeLayout(false);

        }

        #endregion

        /// <summary>
        /// 画面からのコマンドの受け取り
        /// </summary>
        /// <param name="command"></param>
        protected override void OnNotifyCommand(object command)
        {
            // command must be non-null, since GetType is called on it; objects that are not
            // ENotifyCommand values are ignored.
            if (command.GetType() == typeof(ENotifyCommand))
            {
                //enum型
                switch ((ENotifyCommand)command)
                {
                    // The dialog is kept in m_MsgDlg so the status or error event that ends the
                    // attempt can close it.
                    case ENotifyCommand.ConnectStart:
                        //MSGダイアログの表示
                        m_MsgDlg = new MessageDlg();
                        m_MsgDlg.ShowMessage(this.FindForm(), ResMng.Resource.GetString("MSG_Connecting"));
                        break;
                    // Connecting and disconnecting both just refresh the unit icon and button text
                    // here; the result arrives later through Kpcm2_ComStatusNotify.
                    case ENotifyCommand.ConnectUnit:
                    case ENotifyCommand.DisconnectUnit:
                        //通信ユニットの生成と接続
                        SetConnectUnit();
                        break;
                }
            }
        }

        /// <summary>
        /// ウィザードフォームが切り替えるWizardPageのインデックス番号
        /// </summary>
        protected override int InitialDispNo
        {
            // The wizard starts on the maintenance menu page.
            get { return (int)EDispNo.MainteMenu; }
        }

        /// <summary>
        /// 画面表示の更新
        /// 表示中のPageがあれば呼びます
        /// </summary>
        protected void UpdateDisplay()
        {
            // Only visible pages are refreshed; hidden pages are left to refresh when shown.
            for (int i = 0; i < this.Pages.Count; i++)
            {
                if (this.Pages[i].Visible)
                {
                    this.Pages[i].UpdateDisplay();
                }
            }
        }

        /// <summary>
        /// 通信データ変更時イベント
        /// </summary>
        /// <param name="sender">イベント送信元</param>
        /// <param name="e">イベント引数</param>
        protected void Kpcm2_DataChange(object sender, EventArgs e)
        {
            //画面表示の更新
            UpdateDisplay();
        }

        #region 通信状態・エラー通知

        /// <summary>
        /// 通信ステータス通知イベント
        /// 接続中ダイアログを閉じてフォームを有効に戻し、接続・切断の結果を表示する。
        /// </summary>
        protected void Kpcm2_ComStatusNotify(object sender, ENotifyComStatus status)
        {
            // Every status first re-enables the form and closes the connecting dialog, whatever
            // the outcome.
            this.Enabled = true;
            CloseMessageDlg();
            switch (status)
            {
                // Both successful open results refresh the icon and return to the menu.
                case ENotifyComStatus.Open:
                case ENotifyComStatus.OpenLoder:
                    //接続できたのでメニューへ
                    SetConnectUnit();
                    ChangeDisplay((int)EDispNo.MainteMenu);
                    break;
                // The icon is still refreshed after a failure so it shows the unit as not
                // connected.
                case ENotifyComStatus.OpenError:
                    //接続失敗
                    ShowConnectErrorMsg();
                    SetConnectUnit();
                    ChangeDisplay((int)EDispNo.MainteMenu);
                    break;
                // On a disconnect the current page stays; only the icon, button text and visible
                // pages are refreshed.
                case ENotifyComStatus.Close:
                case ENotifyComStatus.CloseError:
                    //切断
                    SetConnectUnit();
                    UpdateDisplay();
                    break;
            }
        }

        /// <summary>
        /// エラー通知イベント
        /// ファイルのエラーはメッセージを出してメニューへ、通信のエラーは回線を閉じてメニューへ戻る。
        /// </summary>
        protected void Kpcm2_ErrorNotify(object sender, EErrorNotifyStatus status)
        {
            // The close box is restored along with the form, so the user can exit after any error.
            this.Enabled = true;
            this.ControlBox = true;
            CloseMessageDlg();
            switch (status)
            {
                case EErrorNotifyStatus.FileReadError:
                    ResMng.ShowMsg(EMsgType.Error, ResMng.Resource.GetString("MSG_File_Read_Error"));
                    ChangeDisplay((int)EDispNo.MainteMenu);
                    break;
                case EErrorNotifyStatus.FileHeaderError:
                case EErrorNotifyStatus.RestoreHeaderError:
                    ResMng.ShowMsg(EMsgType.Error, ResMng.Resource.GetString("MSG_File_Header_Error"));
                    ChangeDisplay((int)EDispNo.MainteMenu);
                    break;
                case EErrorNotifyStatus.FileWriteError:
                    ResMng.ShowMsg(EMsgType.Error, ResMng.Resource.GetString("MSG_FileWrite_Error"));
                    ChangeDisplay((int)EDispNo.MainteMenu);
                    break;
                // Tried to run a command while not connected: the message is shown and the icon
                // updated, but the current page is kept and no line is closed.
                case EErrorNotifyStatus.ConnectError:
                    //未接続のまま実行しようとした：画面はそのまま
                    ShowConnectErrorMsg();
                    SetConnectUnit();
                    break;
                // Error maps to the send message (1), SettingRangeError to the receive message
                // (0), and every other status, including values not listed, to the no-response
                // message (2).
                case EErrorNotifyStatus.Error:
                    //送信エラー
                    ShowDisconnectMsg(1);
                    break;
                case EErrorNotifyStatus.SettingRangeError:
                    //受信データの異常
                    ShowDisconnectMsg(0);
                    break;
                default:
                    //コマンドに応答がない
                    ShowDisconnectMsg(2);
                    break;
            }
        }

        /// <summary>
        /// 接続中ダイアログを閉じる
        /// </summary>
        private void CloseMessageDlg()
        {
            if (m_MsgDlg != null)
            {
                m_MsgDlg.Close();
                m_MsgDlg = null;
            }
        }

        /// <summary>
        /// 接続中のユニットを表示し、前へボタン（接続・切断）のテキストを更新する
        /// </summary>
        protected void SetConnectUnit()
        {
            if (m_Kpcm2Data.IsConnect)
            {
                // Any unit type other than M2 shows the D2 image.
                pbUnit.Image = ResMng.Resource.GetObject(m_Kpcm2Data.SelectUnit == EUnitType.M2 ? "M2ConnectImg" : "D2ConnectImg") as Image;
            }
            else
            {
                pbUnit.Image = null;
            }
            SetPrevBtnText();
        }

        #endregion

        #region メッセージ表示

        /// <summary>
        /// メッセージ表示:接続失敗
        /// </summary>
        protected void ShowConnectErrorMsg()
        {
            // The resource string's format placeholder takes the unit name from GetUnitName.
            ResMng.ShowMsg(EMsgType.Error, String.Format(ResMng.Resource.GetString("MSG_CannotConnect"), GetUnitName()));
        }

        #endregion

        /// <summary>
        /// ライターカードのユニット名を取得
        /// </summary>
        protected string GetUnitName()
        {
            // Any unit type other than M2 is treated as the D2 unit.
            if (m_Kpcm2Data.SelectUnit == EUnitType.M2)
            {
                return ResMng.Resource.GetString("CMN_M2_UnitName");
            }
            else
            {
                return ResMng.Resource.GetString("CMN_D2_UnitName");
            }
        }

        /// <summary>
        /// 通信エラーメッセージ表示
        /// </summary>
        /// <param name="nType">ReceiveData=0,SendData=1,doCommand=2</param>
        protected void ShowDisconnectMsg(int nType)
        {
            // Values other than 0, 1 or 2 show no message, yet the line is still closed and the
            // menu shown.
            switch (nType)
            {
                case 0:
                    ResMng.ShowMsg(EMsgType.Error, String.Format(ResMng.Resource.GetString("MSG_Receive_ConnectError"), GetUnitName()));
                    break;
                case 1:
                    ResMng.ShowMsg(EMsgType.Error, String.Format(ResMng.Resource.GetString("MSG_Send_ConnectError"), GetUnitName()));
                    break;
                case 2:
                    ResMng.ShowMsg(EMsgType.Error, String.Format(ResMng.Resource.GetString("MSG_Command_ConnectError"), GetUnitName()));
                    break;
            }

            // Closes only the line of the selected unit; the other unit's line is left as it is.
            if (m_Kpcm2Data.SelectUnit == EUnitType.M2)
            {
                m_Kpcm2Data.ComM2.Close();
            }
            else
            {
                m_Kpcm2Data.ComD2.Close();
            }
            ChangeDisplay((int)EDispNo.MainteMenu);
        }

        /// <summary>
        /// Both lines are checked separately, so if both are open both are closed.
        /// </summary>
        private void MaintWizardForm_FormClosing(object sender, System.Windows.Forms.FormClosingEventArgs e)
        {
            //アプリケーション終了時には、明示的にCloseを送信したほうがいい
            if (m_Kpcm2Data.ComD2.IsOpen)
            {
                // The D2 unit is sent a software reset first, and the one-second sleep gives it
                // time before the line closes; this blocks the UI thread during closing.
                m_Kpcm2Data.ComD2.SendSWReset();
                System.Threading.Thread.Sleep(1000);
                m_Kpcm2Data.ComD2.Close();
            }
            if (m_Kpcm2Data.ComM2.IsOpen)
            {
                m_Kpcm2Data.ComM2.Close();
            }
        }

        /// <summary>
        /// 未キャッチ例外:キャッチ時の処理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void UnHandleException_Catch(object sender, UnhandledExceptionEventArgs e)
        {
            // 今はログがないので動作なし
        }

        /// <summary>
        /// デストラクタのタイミング
        /// </summary>
        /// <param name="disposing"></param>
        protected override void Dispose(bool disposing)
        {
            // On disposing, the settings are saved and components disposed first; the finally
            // block makes sure the base is disposed even if saving throws.
            if (disposing)
            {
                try
                {
                    DisposeResources();
                }
                finally
                {
                    base.Dispose(true);
                }
            }
            else
            {
                //コンストラクタ時の解放処理
                base.Dispose(false);
            }
        }
    }
}
