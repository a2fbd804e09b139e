/*
 * Builds the settings menu for the selected unit, reads the unit's settings when the page opens
 * and moves on to the confirm page. Show fills MenuInfos with three M2 entries or nine D-2
 * entries, each pointing at an EPanelNo number, and creates the shared panels once. m_bToConfirm
 * links three steps: NextBtnClick sets it, Show skips the settings read while it is set, and
 * IsDisplay clears it when the wizard goes anywhere but this menu or the confirm page. For an M2
 * unit, NextBtnClick first checks the unit numbers for duplicates.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Data;
using System.Text;
using System.Windows.Forms;
using ExCtrls;

namespace OMRON
{
    public partial class SettingPage : MenuPanelPage
    {
        /// <summary>
        /// Dispose releases this container only when disposing is true and the container is
        /// non-null; InitializeComponent never assigns it.
        /// </summary>
        private System.ComponentModel.IContainer components;

        public SettingPage()
        {
            InitializeComponent();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Gives each of the seven menu buttons the same 130 by 35 size while layout is suspended,
        /// then names the page.
        /// </summary>
        private void InitializeComponent()
        {
            this.SuspendLayout();
            //
            // rbtnMenu1
            //
            this.rbtnMenu1.Size = new System.Drawing.Size(130, 35);
            //
            // rbtnMenu2
            //
            this.rbtnMenu2.Size = new System.Drawing.Size(130, 35);
            //
            // rbtnMenu3
            //
            this.rbtnMenu3.Size = new System.Drawing.Size(130, 35);
            //
            // rbtnMenu4
            //
            this.rbtnMenu4.Size = new System.Drawing.Size(130, 35);
            //
            // rbtnMenu5
            //
            this.rbtnMenu5.Size = new System.Drawing.Size(130, 35);
            //
            // rbtnMenu6
            //
            this.rbtnMenu6.Size = new System.Drawing.Size(130, 35);
            //
            // rbtnMenu7
            //
            this.rbtnMenu7.Size = new System.Drawing.Size(130, 35);
            //
            // SettingPage
            //
            this.Name = "SettingPage";
            this.ResumeLayout(false);

        }

        #region implements of MenuPanelPage --------------------------------------------

        public override bool IsDisplay(int no)
        {
            // The wizard asks every page at each change: a display other than this page and the
            // confirm page (the write, a menu) ends the way back, so the next opening reads the unit.
            if (no != (int)EDispNo.SettingMenu && no != (int)EDispNo.SettingConfirm)
            {
                m_bToConfirm = false;
            }
            // Only SettingMenu is answered with true, so the SettingConfirm test above keeps the
            // flag without this page being shown for that number.
            return no == (int)EDispNo.SettingMenu;
        }

        /// <summary>
        /// パネルの表示
        /// メニュー番号によりメニュー画面を生成、表示する
        /// </summary>
        /// <param name="no">メニュー番号</param>
        public override void Show(int no)
        {
            // Clearing first keeps a second Show from adding the entries twice; for any number
            // other than SettingMenu the list stays empty.
            MenuInfos.Clear();
            if (no == (int)EDispNo.SettingMenu)
            {
                // Any unit type other than M2 gets the D-2 list. Each MenuInfo pairs a label, the
                // EPanelNo the entry opens and a comment line.
                if (Kpcm2.SelectUnit == EUnitType.M2)
                {
                    // Kpcm2.M2 メニュー
                    MenuInfos.Add(new MenuInfo(ResMng.Resource.GetString("MNT_M2_SetMenu_Item1"), (int)EPanelNo.SettingPowerCon, ResMng.Resource.GetString("MNT_M2_SetMenu_ItemComment1")));
                    MenuInfos.Add(new MenuInfo(ResMng.Resource.GetString("MNT_M2_SetMenu_Item2"), (int)EPanelNo.SettingDisplayUnit, ResMng.Resource.GetString("MNT_M2_SetMenu_ItemComment2")));
                    MenuInfos.Add(new MenuInfo(ResMng.Resource.GetString("MNT_M2_SetMenu_Item3"), (int)EPanelNo.SettingCh, ResMng.Resource.GetString("MNT_M2_SetMenu_ItemComment3")));
                }
                else
                {
                    // D-2 メニュー
                    MenuInfos.Add(new MenuInfo(ResMng.Resource.GetString("CMN_D2_SetMenu_Item1"), (int)EPanelNo.SettingLiquidCrystal, ResMng.Resource.GetString("CMN_D2_SetMenu_ItemComment1")));
                    MenuInfos.Add(new MenuInfo(ResMng.Resource.GetString("CMN_D2_SetMenu_Item2"), (int)EPanelNo.SettingBuzzer, ResMng.Resource.GetString("CMN_D2_SetMenu_ItemComment2")));
                    MenuInfos.Add(new MenuInfo(ResMng.Resource.GetString("CMN_D2_SetMenu_Item3"), (int)EPanelNo.SettingDisplay, ResMng.Resource.GetString("CMN_D2_SetMenu_ItemComment3")));
                    MenuInfos.Add(new MenuInfo(ResMng.Resource.GetString("CMN_D2_SetMenu_Item4"), (int)EPanelNo.SettingEvent, ResMng.Resource.GetString("CMN_D2_SetMenu_ItemComment4")));
                    MenuInfos.Add(new MenuInfo(ResMng.Resource.GetString("CMN_D2_SetMenu_Item5"), (int)EPanelNo.SettingGraphScale, ResMng.Resource.GetString("CMN_D2_SetMenu_ItemComment5")));
                    MenuInfos.Add(new MenuInfo(ResMng.Resource.GetString("CMN_D2_SetMenu_Item6"), (int)EPanelNo.SettingPowerSaving, ResMng.Resource.GetString("CMN_D2_SetMenu_ItemComment6")));
                    MenuInfos.Add(new MenuInfo(ResMng.Resource.GetString("CMN_D2_SetMenu_Item7"), (int)EPanelNo.SettingUnitConversion, ResMng.Resource.GetString("CMN_D2_SetMenu_ItemComment7")));
                    MenuInfos.Add(new MenuInfo(ResMng.Resource.GetString("CMN_D2_SetMenu_Item8"), (int)EPanelNo.SettingTimeZone, ResMng.Resource.GetString("CMN_D2_SetMenu_ItemComment8")));
                    MenuInfos.Add(new MenuInfo(ResMng.Resource.GetString("CMN_D2_SetMenu_Item9"), (int)EPanelNo.SettingControlDisplay, ResMng.Resource.GetString("CMN_D2_SetMenu_ItemComment9")));
                }
            }
            // The panels are created on the first Show only and reused afterwards, so values typed
            // into them survive later visits.
            if (Panels.Count == 0)
            {
                Panels.Add(new GridPanel());
                Panels.Add(new TimeZonePanel());
            }
            // The menu entries and panels are filled before the base class shows the page.
            base.Show(no);
            // The settings are read after the page is shown (the panels are refreshed when the
            // reply comes, and a page the error handler moves to is not covered); back from the
            // confirm page the changes made on the panels are kept instead.
            if (!m_bToConfirm)
            {
                Kpcm2.ExecGetSetting();
            }
            // Cleared whether or not the read was skipped, so one return from the confirm page
            // skips exactly one read.
            m_bToConfirm = false;

        }

        /// <summary>
        /// On any other display number the title is an empty string, while the two button texts
        /// below are null.
        /// </summary>
        public override string TitleText { get { return (DispNo == (int)EDispNo.SettingMenu) ? ResMng.Resource.GetString("CMN_D2_SetMenu_Title") : ""; } }

        public override string PrevBtnText { get { return (DispNo == (int)EDispNo.SettingMenu) ? ResMng.Resource.GetString("CMN_D2_SetMenu_BtnPrev") : null; } }

        public override string NextBtnText { get { return (DispNo == (int)EDispNo.SettingMenu) ? ResMng.Resource.GetString("CMN_D2_SetMenu_BtnNext") : null; } }

        public override void PrevBtnClick()
        {
            if (DispNo == (int)EDispNo.SettingMenu)
            {
                // Any mode other than User goes back to the maintenance menu.
                if (Kpcm2.Mode == EMode.User)
                {
                    //ユーザメニュー画面へ
                    OnNotify(this, ENotifyType.DisplayChange, EDispNo.UserMenu);
                }
                else
                {
                    //管理者メニュー画面へ
                    OnNotify(this, ENotifyType.DisplayChange, EDispNo.MainteMenu);
                }
            }
        }

        public override void NextBtnClick()
        {
            if (DispNo == (int)EDispNo.SettingMenu)
            {
                // Kpcm2メニューの データチェックを実施
                if (Kpcm2.SelectUnit == EUnitType.M2 && !IsValidSettingM2())
                {
                    return;
                }
                // 変更反映確認画面へ
                m_bToConfirm = true;
                OnNotify(this, ENotifyType.DisplayChange, EDispNo.SettingConfirm);
            }
        }

        public override void UpdateDisplay()
        {
            // Every panel is refreshed, not only the one that is open.
            for (int i = 0; i < Panels.Count; i++)
            {
                Panels[i].UpdateDisplay();
            }
        }
        #endregion

        #region プロパティ

        /// <summary>
        /// データモジュールプロパティ
        /// </summary>
        private Kpcm2Data Kpcm2 { get { return Data as Kpcm2Data; } }

        /// <summary>
        /// 確認画面へ進んだ（戻ってきたときは設定を読み直さない）
        /// </summary>
        private bool m_bToConfirm;

        #endregion

        #region プライベートメソッド

        /// <summary>
        /// D2接続確認
        /// </summary>
        /// <returns></returns>
        private bool CheckConnect()
        {
            if (Kpcm2.IsConnect)
            {
                return true;
            }
            OnNotify(this, ENotifyType.LedConnect, false);
            string unit;
            if (Kpcm2.SelectUnit == EUnitType.D2)
            {
                unit = ResMng.Resource.GetString("CMN_D2_UnitName");
            }
            else
            {
                unit = ResMng.Resource.GetString("CMN_M2_UnitName");
            }
            ResMng.ShowMsg(EMsgType.Error, string.Format(ResMng.Resource.GetString("MSG_CannotConnect"), unit));
            return false;
        }

        /// Kpcm2.M2設定項目チェック用メソッド

        /// <summary>
        /// KpcMCore SetM2の値をチェックする
        /// </summary>
        /// <returns></returns>
        private bool IsValidSettingM2()
        {
            // Both tables are checked against the same setting object. A duplicate ends its own
            // loop with a warning, but the display-unit loop still runs, so two warnings can
            // appear. Example: power entries 0 and 2 both connected with UnitNo 3 give PowConError
            // and a false result.
            SettingM2 set = Kpcm2.M2.Setting;

            //重複チェック用のリスト
            List<int> listPowerCons;
            List<int> listDispUnits;
            List<int> listDispUnitsShadDisp;

            // 同一CH割当チェック
            bool chOk = true;
            listPowerCons = new List<int>();
            listDispUnits = new List<int>();
            listDispUnitsShadDisp = new List<int>();
            // 実時間/日積算　
            listPowerCons.Clear();
            // EPwc.Num is 5, so power entries 0 to 4 are checked.
            for (int i = 0; i < (int)EPwc.Num; i++)
            {
                NodeData cons = set.GetPowerCons(i);
                // An entry whose Connect is 0 is skipped, so disconnected entries may share any
                // unit number.
                if (cons.Connect != 0)
                {
                    if (listPowerCons.Contains(cons.UnitNo))
                    {
                        //エラー
                        ResMng.ShowMsg(EMsgType.Warning, ResMng.Resource.GetString("MNT_M2_Setting_PowConError"));
                        chOk = false;
                        break;
                    }
                    else
                    {
                        listPowerCons.Add(cons.UnitNo);
                    }
                }
            }
            // データ取込/液晶
            listDispUnits.Clear();
            listDispUnitsShadDisp.Clear();
            // Five display-unit entries are checked; the count is written as a literal here.
            for (int i = 0; i < 5; i++)
            {
                NodeData node = set.GetDispUnits(i);
                // D2 and alarm-panel connections are tracked in separate lists. A D2 and an alarm
                // panel may therefore share a unit number; only two of the same kind clash. Other
                // Connect values, such as None, are ignored.
                if (node.Connect == (int) ECommConnect.emCommConnect_COMMON_MAH)
                {
                    if (listDispUnits.Contains(node.UnitNo))
                    {
                        //エラー
                        ResMng.ShowMsg(EMsgType.Warning, ResMng.Resource.GetString("MNT_M2_Setting_DispUnitError"));
                        chOk = false;
                        break;
                    }
                    else
                    {
                        listDispUnits.Add(node.UnitNo);
                    }
                }
                else if (node.Connect == (int)ECommConnect.emCommConnect_COMMON_CONT_MAH)
                {
                    if (listDispUnitsShadDisp.Contains(node.UnitNo))
                    {
                        ResMng.ShowMsg(EMsgType.Warning, ResMng.Resource.GetString("MNT_M2_Setting_DispUnitError"));
                        chOk = false;
                        break;
                    }
                    else
                    {
                        listDispUnitsShadDisp.Add(node.UnitNo);
                    }
                }
            }
            return chOk;
        }


        #endregion
    }
}
