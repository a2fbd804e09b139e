/*
 * Shows a read-only summary, before data is saved or settings are applied, in two fixed-width
 * labels inside a bordered panel. IsDisplay accepts the data-save and settings confirmation
 * numbers. Show clears both labels and fills them from the Kpcm2Data behind the inherited Data
 * property: file names for a data save, or the D2 or M2 settings. The title, the button texts and
 * the two click handlers all branch on the inherited DispNo. The clicks send DisplayChange
 * notifications, backward to the file-selection or settings-menu screen, or forward to the
 * matching progress screen.
 */
using System;
using System.Text;
using System.Windows.Forms;

namespace OMRON
{
    /// <summary>
    /// 確認画面コントロールクラス
    /// </summary>
    public partial class ConfirmPage : ExCtrls.WizardControl
    {
        #region プロパティ

        /// <summary>データクラス</summary>
        private Kpcm2Data Kpcm2
        {
            get
            {
                // Data must hold a Kpcm2Data before Show runs for either confirmation; otherwise
                // the as cast yields null and the first member access in Show throws
                // NullReferenceException.
                return Data as Kpcm2Data;
            }
        }

        #endregion

        #region メソッド

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public ConfirmPage()
        {
            // The labels do not exist until this call creates them, so the Mono padding change
            // below must come after it.
            InitializeComponent();

            // Mono lays out a line of the 9-point font 13 px high (12 px on Windows), so the 21
            // lines the labels were made for fit there only without the padding above and below.
            if (Type.GetType("Mono.Runtime") != null)
            {
                // Only the top and bottom padding drop to zero; the designer's 10 px left and
                // right padding is kept.
                this.lblCon1.Padding = this.lblCon2.Padding = new Padding(10, 0, 10, 0);
            }
        }

        /// <summary>
        /// 表示対象かどうかのチェック
        /// </summary>
        /// <param name="no">データ表示状態</param>
        /// <returns>true:表示 false:非表示</returns>
        public override bool IsDisplay(int no)
        {

            // Only the two confirmation screens belong to this page; any other number, including
            // those of other wizard screens, gives false.
            switch (no)
            {
                case (int)EDispNo.DataSaveConfirm:
                case (int)EDispNo.SettingConfirm:
                    return true;

                default:
                    return false;
            }
        }

        /// <summary>
        /// 表示
        /// </summary>
        /// <param name="no"></param>
        public override void Show(int no)
        {
            // These are divisors that turn the stored integer unit values into their displayed
            // form; only the D2 unit-settings section uses them.
            int psScale = 10;
            int uumScale = 1000;

            base.Show(no);

            // All text below is appended with +=, so both labels must start empty on every Show;
            // otherwise a second visit would repeat the earlier summary. The width reset also
            // leaves a one-column lblCon1 for any case that does not set its own width.
            this.lblCon1.Text = "";
            this.lblCon1.Width = this.lblCon2.Width;
            this.lblCon2.Text = "";

            switch (no)
            {
                #region [No.4：データ保存確認]
                // The data-save confirmation uses a single wide column; lblCon2 is hidden here.
                case (int)EDispNo.DataSaveConfirm:
                    this.lblComment.Text = ResMng.Resource.GetString("USR_DataSaveConf_Comment");

                    this.lblCon1.Visible = true;
                    this.lblCon2.Visible = false;

                    // With the designer sizes, 2 × 264 = 528 px, which spans nearly all of the 532
                    // px panel, so long file names get the full width.
                    this.lblCon1.Width = this.lblCon2.Width * 2;

                    // The text is one heading line followed by a blank line, then one file name
                    // per line.
                    this.lblCon1.Text += String.Format("{0}\n", ResMng.Resource.GetString("USR_DataSaveConf_ItemTitle2"));
                    this.lblCon1.Text += "\n";

                    // DataSave is treated as a flag set, and each flag set in it adds its own
                    // SaveData entries: PowerLog adds indices 0 to 2, PowerSaveLog adds index 3
                    // and ErrorLog adds index 4. For example, PowerLog plus ErrorLog lists four
                    // names, from indices 0, 1, 2 and 4. SaveData must be long enough for every
                    // flag that is set.
                    if ((this.Kpcm2.D2.DataSave & DataSaveType.PowerLog) == DataSaveType.PowerLog)
                    {
                        this.lblCon1.Text += this.Kpcm2.D2.SaveData[0].FileName + "\n";
                        this.lblCon1.Text += this.Kpcm2.D2.SaveData[1].FileName + "\n";
                        this.lblCon1.Text += this.Kpcm2.D2.SaveData[2].FileName + "\n";
                    }

                    if ((this.Kpcm2.D2.DataSave & DataSaveType.PowerSaveLog) == DataSaveType.PowerSaveLog)
                    {
                        this.lblCon1.Text += this.Kpcm2.D2.SaveData[3].FileName + "\n";
                    }

                    if ((this.Kpcm2.D2.DataSave & DataSaveType.ErrorLog) == DataSaveType.ErrorLog)
                    {
                        this.lblCon1.Text += this.Kpcm2.D2.SaveData[4].FileName + "\n";
                    }
                    break;
                #endregion

                #region [No.10：各種設定の確認]
                // The settings confirmation uses both columns.
                case (int)EDispNo.SettingConfirm:
                    this.lblCon1.Visible = true;
                    this.lblCon2.Visible = true;

                    // Two columns: lblCon1 stays one column wide, beside lblCon2.
                    this.lblCon1.Width = this.lblCon2.Width;

                    #region [D2本体設定の確認]
                    // The D2 and M2 blocks are separate ifs. If SelectUnit is neither value, both
                    // labels stay empty and lblComment keeps whatever text it held before.
                    if (this.Kpcm2.SelectUnit == EUnitType.D2)
                    {
                        SettingD2 D2Set;
                        string hourFmt;
                        int hour;
                        string[] zoneText;
                        int zone;
                        int[] count;

                        // D2Set is a local alias for the D2 settings object and is used by every
                        // D2 section below.
                        D2Set = this.Kpcm2.D2.Setting;

                        this.lblComment.Text = ResMng.Resource.GetString("CMN_D2_SetConf_Comment");

                        #region [表示・操作設定]

                        // Each section has the same shape: a bracketed heading, indented
                        // "label：value" lines, and a blank line to close it. Sections go to
                        // alternate columns: lblCon1 gets the display/operation, buzzer, demand
                        // graph, power-save and unit sections, while lblCon2 gets the display,
                        // event, time-zone and control-display sections.
                        this.lblCon1.Text += string.Format("［{0}］\n", ResMng.Resource.GetString("CMN_D2_SetMenu_Item1"));

                        // Stored setting values are used directly as indices into the ItemLists
                        // tables, so each value must fall inside its table.
                        this.lblCon1.Text += string.Format(
                            "　{0}：{1}\n",
                            ResMng.Resource.GetString("CMN_D2_SetLcd_Item1"),
                            ItemLists.LCD1Items[D2Set.Lcds[0]]);

                        this.lblCon1.Text += string.Format(
                            "　{0}：{1}\n",
                            ResMng.Resource.GetString("CMN_D2_SetLcd_Item2"),
                            ItemLists.LCD2Items[D2Set.Lcds[1]]);

                        this.lblCon1.Text += string.Format(
                            "　{0}：{1}\n",
                            ResMng.Resource.GetString("CMN_D2_SetLcd_Item3"),
                            ItemLists.LCD3Items[D2Set.Lcds[2]]);

                        this.lblCon1.Text += "\n";

                        #endregion

                        #region [ブザー設定]
                        this.lblCon1.Text += string.Format("［{0}］\n", ResMng.Resource.GetString("CMN_D2_SetMenu_Item2"));

                        this.lblCon1.Text += string.Format(
                            "　{0}：{1}\n",
                            ResMng.Resource.GetString("CMN_D2_SetBuzzer_Item1"),
                            ItemLists.Buzzer1Items[D2Set.Buzzer]);

                        this.lblCon1.Text += "\n";
                        #endregion

                        #region [表示設定]
                        this.lblCon2.Text += string.Format("［{0}］\n", ResMng.Resource.GetString("CMN_D2_SetMenu_Item3"));

                        // The Displays array also holds the event and control LED settings; each
                        // is read at the position of its EDisplay member.
                        this.lblCon2.Text += string.Format(
                            "　{0}：{1}\n",
                            ResMng.Resource.GetString("CMN_D2_SetDisp_Item1"),
                            ItemLists.Disp1Items[D2Set.Displays[(int)EDisplay.Num]]);

                        this.lblCon2.Text += string.Format(
                            "　{0}：{1}\n",
                            ResMng.Resource.GetString("CMN_D2_SetDisp_Item2"),
                            ItemLists.Disp2Items[D2Set.Displays[(int)EDisplay.OpenMode]]);

                        this.lblCon2.Text += "\n";
                        #endregion

                        #region [イベント設定]
                        this.lblCon2.Text += string.Format("［{0}］\n", ResMng.Resource.GetString("CMN_D2_SetMenu_Item4"));

                        this.lblCon2.Text += string.Format(
                            "　{0}：{1}\n",
                            ResMng.Resource.GetString("CMN_D2_SetEvent_Item1"),
                            ItemLists.Event1Items[D2Set.Displays[(int)EDisplay.Event1]]);

                        this.lblCon2.Text += string.Format(
                            "　{0}：{1}\n",
                            ResMng.Resource.GetString("CMN_D2_SetEvent_Item2"),
                            ItemLists.Event2Items[D2Set.Displays[(int)EDisplay.Event2]]);

                        this.lblCon2.Text += "\n";
                        #endregion

                        #region [デマンド・グラフ設定]
                        this.lblCon1.Text += string.Format("［{0}］\n", ResMng.Resource.GetString("CMN_D2_SetMenu_Item5"));

                        // Both the slot and the value are one-based here. The EGraph member minus
                        // 1 gives the array position, and the stored value minus 1 gives the list
                        // index, so a stored 1 shows Graph1Items[0].
                        this.lblCon1.Text += string.Format(
                            "　{0}：{1}\n",
                            ResMng.Resource.GetString("CMN_D2_SetGraph_Item1"),
                            ItemLists.Graph1Items[D2Set.Graphs[(int)EGraph.BaseTime - 1] - 1]);

                        this.lblCon1.Text += string.Format(
                            "　{0}：{1}\n",
                            ResMng.Resource.GetString("CMN_D2_SetGraph_Item2"),
                            ItemLists.Graph2Items[D2Set.Graphs[(int)EGraph.DemandHand - 1] - 1]);

                        this.lblCon1.Text += string.Format(
                            "　{0}：{1}\n",
                            ResMng.Resource.GetString("CMN_D2_SetGraph_Item3"),
                            ItemLists.Graph3Items[D2Set.Graphs[(int)EGraph.GraphMode - 1] - 1]);

                        this.lblCon1.Text += "\n";
                        #endregion

                        #region [省エネ設定]
                        this.lblCon1.Text += string.Format("［{0}］\n", ResMng.Resource.GetString("CMN_D2_SetMenu_Item6"));

                        this.lblCon1.Text += string.Format(
                            "　{0}：{1}\n",
                            ResMng.Resource.GetString("CMN_D2_SetPSave_Item1"),
                            ItemLists.PwrSave1Items[D2Set.PowerSaves[(int)EPowerSave.Mode]]);

                        // Unlike the other items, the base power value is printed as the raw
                        // stored number, with no list lookup and no scaling.
                        this.lblCon1.Text += string.Format(
                            "　{0}：{1}\n",
                            ResMng.Resource.GetString("CMN_D2_SetPSave_Item2"),
                            D2Set.PowerSaves[(int)EPowerSave.BasePower]);

                        this.lblCon1.Text += "\n";
                        #endregion

                        #region [単位設定]
                        this.lblCon1.Text += string.Format("［{0}］\n", ResMng.Resource.GetString("CMN_D2_SetMenu_Item7"));

                        // The stored value is a whole number in tenths: 25 divided by psScale (10)
                        // shows as 2.5. The decimal cast keeps the division from truncating as an
                        // int division would.
                        this.lblCon1.Text += string.Format(
                            "　{0}：{1:0.0}\n",
                            ResMng.Resource.GetString("CMN_D2_SetUnit_Item1"),
                            (decimal)D2Set.Units[(int)EUnit.PS] / psScale);

                        // The stored value is in thousandths: 1500 divided by uumScale (1000) shows as
                        // 1.500.
                        this.lblCon1.Text += string.Format(
                            "　{0}：{1:0.000}\n",
                            ResMng.Resource.GetString("CMN_D2_SetUnit_Item2"),
                            (decimal)D2Set.Units[(int)EUnit.UUM] / uumScale);

                        this.lblCon1.Text += "\n";
                        #endregion

                        #region [契約時間帯設定]
                        // The array initializers must match the declared size, so ETimeZone.Num is
                        // 4. zoneText gathers the hour labels for each contract zone, and count
                        // records how many hours each zone has received.
                        zoneText = new string[(int)ETimeZone.Num] { "", "", "", "" };
                        count = new int[(int)ETimeZone.Num] { 0, 0, 0, 0 };
                        hourFmt = ResMng.Resource.GetString("CMN_D2_SetTZone_HourFmt");

                        // TimeZones holds one zone number per hourly slot. The slot index itself
                        // is the hour, and hourFmt formats it.
                        for (hour = 0; hour < (int)ETimeZone.SlotNum; hour++)
                        {
                            zone = D2Set.TimeZones[hour];
                            // A slot whose zone number falls outside 0 to 3 is skipped, so that
                            // hour appears under no zone.
                            if (zone >= 0 && zone < (int)ETimeZone.Num)
                            {
                                // The first hour of a zone gets no separator. After every fourth
                                // hour, the text wraps to a new line indented under the value
                                // column; otherwise a comma separates hours. Example: hours 8 to
                                // 12 in one zone produce 8, 9, 10 and 11 on the first line,
                                // because counts 1 to 3 add commas, and then at count 4 (4 % 4 ==
                                // 0) the text breaks and 12 starts the next line.
                                if (count[zone] == 0)
                                {
                                    zoneText[zone] = "";
                                }
                                else if ((count[zone] % 4) == 0)
                                {
                                    zoneText[zone] += "\n 　　　　　";
                                }
                                else
                                {
                                    zoneText[zone] += ",";
                                }
                                zoneText[zone] += String.Format(hourFmt, hour);
                                count[zone]++;
                            }
                        }

                        this.lblCon2.Text += string.Format("［{0}］\n", ResMng.Resource.GetString("CMN_D2_SetMenu_Item8"));
                        // A zone with no hours shows the resource's no-selection text instead of
                        // an empty value. Zone names come from TimeZoneName at the same index.
                        for (int i = 0; i < (int)ETimeZone.Num; i++)
                        {
                            if (count[i] == 0)
                            {
                                zoneText[i] = ResMng.Resource.GetString("CMN_D2_SetTZone_NoSelect");
                            }

                            this.lblCon2.Text += string.Format(
                                    "　{0}：{1}\n",
                            ItemLists.TimeZoneName[i],
                                    zoneText[i]);
                        }

                        this.lblCon2.Text += "\n";
                        #endregion

                        #region [コントロール表示設定]
                        // The two control LED values also come from Displays, at their own
                        // EDisplay positions.
                        this.lblCon2.Text += string.Format("［{0}］\n", ResMng.Resource.GetString("CMN_D2_SetMenu_Item9"));

                        this.lblCon2.Text += string.Format(
                            "　{0}：{1}\n",
                            ResMng.Resource.GetString("CMN_D2_SetCtrlDisp_Item1"),
                            ItemLists.CtrlDisp1Items[D2Set.Displays[(int)EDisplay.ControlLed1]]);

                        this.lblCon2.Text += string.Format(
                            "　{0}：{1}\n",
                            ResMng.Resource.GetString("CMN_D2_SetCtrlDisp_Item2"),
                            ItemLists.CtrlDisp2Items[D2Set.Displays[(int)EDisplay.ControlLed2]]);

                        this.lblCon2.Text += "\n";
                        #endregion
                    }
                    #endregion

                    #region [増設ユニット設定]
                    // The M2 settings use only lblCon1. lblCon2 is still visible but stays empty
                    // from the reset at the top.
                    if (this.Kpcm2.SelectUnit == EUnitType.M2)
                    {
                        this.lblComment.Text = ResMng.Resource.GetString("MNT_M2_SetConf_Comment");

                        #region [電力条件設定]
                        this.lblCon1.Text += string.Format(
                            "［{0}］\n", 
                            ResMng.Resource.GetString("MNT_M2_SetMenu_Item1"));

                        // The resource key is built from the one-based position, from
                        // MNT_M2_SetPwc_Item1 upward. A non-zero Connect shows the connected text
                        // with the unit number, and zero shows the unconnected text.
                        for (int i = 0; i < (int)EPwc.Num; i++)
                        {
                            this.lblCon1.Text += string.Format(
                                "　{0}：",
                                ResMng.Resource.GetString("MNT_M2_SetPwc_Item" + (i + 1)));
                            if (this.Kpcm2.M2.Setting.PowerCons[i].Connect != 0)
                                this.lblCon1.Text += string.Format(
                                    "{0} {1}{2}\n",
                                    ResMng.Resource.GetString("MNT_M2_SetConf_Connect2"),
                                    ResMng.Resource.GetString("MNT_M2_SetConf_UnitNo"),
                                    this.Kpcm2.M2.Setting.PowerCons[i].UnitNo);

                            else
                                this.lblCon1.Text += string.Format(
                                    "{0}\n",
                                    ResMng.Resource.GetString("MNT_M2_SetConf_Connect1"));
                        }

                        this.lblCon1.Text += "\n";
                        #endregion

                        #region [表示設定]
                        this.lblCon1.Text += string.Format(
                            "［{0}］\n",
                            ResMng.Resource.GetString("MNT_M2_SetMenu_Item2"));

                        // The loop covers exactly five display units, so DispUnits and DispIDs
                        // need at least five entries, and each DispIDs row needs six values for
                        // the ID line.
                        for (int i = 0; i < 5; i++)
                        {
                            this.lblCon1.Text += string.Format(
                                "　{0}：",
                                ResMng.Resource.GetString("MNT_M2_SetDisp_Item" + (i + 1)));

                            // AlarmPanel and D2 produce the same two-line layout and differ only
                            // in the connection text. None and any unrecognized value both show
                            // the no-connection text.
                            switch (this.Kpcm2.M2.Setting.DispUnits[i].Connect)
                            {
                                case (int)EDispConnect.None:
                                    this.lblCon1.Text += string.Format(
                                        "{0}\n",
                                        ResMng.Resource.GetString("MNT_M2_SetDisp_ConnectItem1"));
                                    break;
                                case (int)EDispConnect.AlarmPanel:
                                    this.lblCon1.Text += string.Format(
                                        "{0} {1}{2}\n",
                                        ResMng.Resource.GetString("MNT_M2_SetDisp_ConnectItem3"),
                                        ResMng.Resource.GetString("MNT_M2_SetConf_UnitNo"),
                                        this.Kpcm2.M2.Setting.DispUnits[i].UnitNo);

                                    // The full-width spaces indent the ID line under the value
                                    // column, and the six IDs follow on that line separated by
                                    // spaces.
                                    this.lblCon1.Text += string.Format(
                                        "　　　　　　{0}{1} {2} {3} {4} {5} {6}\n",
                                        ResMng.Resource.GetString("MNT_M2_SetConf_ID"),
                                        this.Kpcm2.M2.Setting.DispIDs[i][0],
                                        this.Kpcm2.M2.Setting.DispIDs[i][1],
                                        this.Kpcm2.M2.Setting.DispIDs[i][2],
                                        this.Kpcm2.M2.Setting.DispIDs[i][3],
                                        this.Kpcm2.M2.Setting.DispIDs[i][4],
                                        this.Kpcm2.M2.Setting.DispIDs[i][5]);
                                    break;
                                case (int)EDispConnect.D2:
                                    this.lblCon1.Text += string.Format(
                                        "{0} {1}{2}\n",
                                        ResMng.Resource.GetString("MNT_M2_SetDisp_ConnectItem2"),
                                        ResMng.Resource.GetString("MNT_M2_SetConf_UnitNo"),
                                        this.Kpcm2.M2.Setting.DispUnits[i].UnitNo);

                                    this.lblCon1.Text += string.Format(
                                        "　　　　　　{0}{1} {2} {3} {4} {5} {6}\n",
                                        ResMng.Resource.GetString("MNT_M2_SetConf_ID"),
                                        this.Kpcm2.M2.Setting.DispIDs[i][0],
                                        this.Kpcm2.M2.Setting.DispIDs[i][1],
                                        this.Kpcm2.M2.Setting.DispIDs[i][2],
                                        this.Kpcm2.M2.Setting.DispIDs[i][3],
                                        this.Kpcm2.M2.Setting.DispIDs[i][4],
                                        this.Kpcm2.M2.Setting.DispIDs[i][5]);
                                    break;
                                default:
                                    this.lblCon1.Text += string.Format(
                                        "{0}\n",
                                        ResMng.Resource.GetString("MNT_M2_SetDisp_ConnectItem1"));
                                    break;

                            }
                        }

                        this.lblCon1.Text += "\n";
                        #endregion

                        #region [無線通信]
                        // WirelessCH is one-based, so channel 1 shows WirelessItems[0]. This last
                        // section has no trailing blank line.
                        this.lblCon1.Text += string.Format(
                            "［{0}］\n", ResMng.Resource.GetString("MNT_M2_SetMenu_Item3"));

                        this.lblCon1.Text += string.Format(
                            "　{0} {1}\n",
                            ResMng.Resource.GetString("MNT_M2_SetChnnel_Item1"),
                            ItemLists.WirelessItems[this.Kpcm2.M2.Setting.WirelessCH-1]);

                        #endregion
                    }
                    #endregion

                    break;
                #endregion

                // Any other number leaves both labels empty from the reset and does not change
                // lblComment.
                default:
                    break;
            }
        }

        #endregion

        /// <summary>
        /// The back-button text comes from a resource chosen by DispNo; any other screen number
        /// gets an empty string.
        /// </summary>
        public override string PrevBtnText
        {
            get
            {
                string text = "";
                switch (this.DispNo)
                {
                    case (int)EDispNo.DataSaveConfirm:
                        text = ResMng.Resource.GetString("USR_DataSaveConf_BtnPrev");
                        break;

                    case (int)EDispNo.SettingConfirm:
                        text = ResMng.Resource.GetString("CMN_D2_SetConf_BtnPrev");
                        break;

                    default:
                        break;
                }

                return text;
            }
        }

        /// <summary>
        /// The next-button text follows the same pattern as the back-button text, using the
        /// confirm-and-proceed resource for each screen.
        /// </summary>
        public override string NextBtnText
        {
            get
            {
                string text = "";
                switch (this.DispNo)
                {
                    case (int)EDispNo.DataSaveConfirm:
                        text = ResMng.Resource.GetString("USR_DataSaveConf_BtnNext");
                        break;

                    case (int)EDispNo.SettingConfirm:
                        text = ResMng.Resource.GetString("CMN_D2_SetConf_BtnNext");
                        break;

                    default:
                        break;
                }

                return text;
            }
        }

        /// <summary>
        /// The title text is chosen the same way, and an unknown DispNo again gives an empty
        /// string.
        /// </summary>
        public override string TitleText
        {
            get
            {
                string text = "";
                switch (this.DispNo)
                {
                    case (int)EDispNo.DataSaveConfirm:
                        text = ResMng.Resource.GetString("USR_DataSaveConf_Title");
                        break;

                    case (int)EDispNo.SettingConfirm:
                        text = ResMng.Resource.GetString("CMN_D2_SetConf_Title");
                        break;

                    default:
                        break;
                }

                return text;
            }
        }

        /// <summary>
        /// Going back returns the data-save confirmation to file selection and the settings
        /// confirmation to the settings menu. Other numbers send no notification.
        /// </summary>
        public override void PrevBtnClick()
        {
            switch (this.DispNo)
            {
                case (int)EDispNo.DataSaveConfirm:
                    this.Notify(this, ExCtrls.WizardControl.ENotifyType.DisplayChange, EDispNo.DataSaveFileSelect);
                    break;

                case (int)EDispNo.SettingConfirm:
                    this.Notify(this, ExCtrls.WizardControl.ENotifyType.DisplayChange, EDispNo.SettingMenu);
                    break;

                default:
                    break;
            }
        }

        /// <summary>
        /// Proceeding moves each confirmation to its own progress screen, where the save or the
        /// settings transfer presumably happens; other numbers do nothing.
        /// </summary>
        public override void NextBtnClick()
        {
            switch (this.DispNo)
            {
                case (int)EDispNo.DataSaveConfirm:
                    this.Notify(this, ExCtrls.WizardControl.ENotifyType.DisplayChange, EDispNo.DataSaveProgress);
                    break;

                case (int)EDispNo.SettingConfirm:
                    this.Notify(this, ExCtrls.WizardControl.ENotifyType.DisplayChange, EDispNo.SettingProgress);
                    break;

                default:
                    break;
            }
        }
    }
}
