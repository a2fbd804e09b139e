/*
 * Shows one settings screen at a time in a DataGridView. Show and UpdateDisplay call SetCellStyle,
 * which empties the grid, re-adds a set of column objects for the screen in base.DispNo, and fills
 * the rows from the D2 or M2 settings of the Kpcm2Data held in base.Data. Edits come back through
 * dgvData_CellValueChanged, which turns each cell value into its stored form and writes it into
 * the same settings. Stored forms include combo indexes, scaled integers, one-based channel
 * numbers, parsed unit numbers and hex IDs. Each display conversion has a matching save
 * conversion, so changing one side needs the same change on the other. The m_bRefreshRow flag
 * stops saving while the handler rebuilds a display-unit row itself.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Data;
using System.Windows.Forms;

using ExCtrls;

namespace OMRON
{
    /// <summary>
    /// セル表示処理を自動化するためのクラス
    /// </summary>
    public partial class GridPanel : MenuPanel
    {
        /// <summary>
        /// コンテナ
        /// </summary>
        private Container components = null;

        /// <summary>
        /// 単位設定の表示値と保存値の倍率（1 行目 PS、2 行目 UUM）
        /// </summary>
        private const int PS_SCALE = 10;
        private const int UUM_SCALE = 1000;

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public GridPanel()
        {
            // If any step of construction throws, the panel is disposed and the exception is
            // re-thrown, so the caller never gets a half-built control.
            try
            {
                // Creates the grid and its column objects before the loops below fill their item
                // lists.
                InitializeComponent();

                //Unitの登録
                colUnitNo.Items.Clear();
                // Fills the unit-number list with "0" to "63". The M2 screens replace it with "0"
                // to "99" before they use it.
                for (int i = 0; i < 64; i++)
                {
                    colUnitNo.Items.Add(i.ToString());
                }

                //Wirelessチャンネルの登録
                colWirelessCh.Items.Clear();
                colWirelessCh.Items.AddRange(ItemLists.WirelessItems);

                //接続有無コンボボックスの登録
                colCmbConnect.Items.Clear();
                colCmbConnect.Items.AddRange(ItemLists.DispConnectItems);

                // Makes the panel visible only long enough for PerformLayout to run a layout pass,
                // then leaves it hidden again.
                this.Visible = true;

                this.PerformLayout();

                this.Visible = false;
            }
            catch
            {
                base.Dispose(true);
                throw;
            }
        }


        /// <summary>
        /// 使用中のリソースをすべてクリーンアップします。
        /// </summary>
        /// <param name="disposing">マネージ リソースが破棄される場合に true。アンマネージ リソースのみを破棄する場合は false。</param>
        [System.Runtime.ExceptionServices.HandleProcessCorruptedStateExceptions]
        protected override void Dispose(bool disposing)
        {
            // Disposes the designer container only on an explicit Dispose. The finally block makes
            // base.Dispose run even if disposing the container throws.
            if (disposing)
            {
                try
                {
                    if (components != null)
                    {
                        components.Dispose();
                    }
                }
                finally
                {
                    base.Dispose(disposing);
                }
            }
            else
            {
                base.Dispose(disposing);
            }
        }

        #region Component Designer generated code
        /// <summary>
        /// デザイナ サポートに必要なメソッドです。このメソッドの内容を、
        /// コード エディタで変更しないでください。
        /// </summary>
        private void InitializeComponent()
        {
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle1 = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle2 = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle3 = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle4 = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle5 = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle6 = new System.Windows.Forms.DataGridViewCellStyle();
            this.gbFrame = new System.Windows.Forms.GroupBox();
            this.dgvData = new System.Windows.Forms.DataGridView();
            this.ofdImage = new System.Windows.Forms.OpenFileDialog();
            this.colTitle = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.colValue = new ExCtrls.DataGridViewCombineColumn();
            this.colConnect = new System.Windows.Forms.DataGridViewCheckBoxColumn();
            this.colCmbConnect = new ExCtrls.DataGridViewExComboBoxColumn();
            this.colUnitNo = new ExCtrls.DataGridViewExComboBoxColumn();
            this.colIdentNum = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.colWirelessCh = new System.Windows.Forms.DataGridViewComboBoxColumn();
            this.gbFrame.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.dgvData)).BeginInit();
            this.SuspendLayout();
            // 
            // gbFrame
            // 
            this.gbFrame.Controls.Add(this.dgvData);
            this.gbFrame.Dock = System.Windows.Forms.DockStyle.Fill;
            this.gbFrame.Location = new System.Drawing.Point(0, 0);
            this.gbFrame.Name = "gbFrame";
            this.gbFrame.Size = new System.Drawing.Size(440, 380);
            this.gbFrame.TabIndex = 1;
            this.gbFrame.TabStop = false;
            // 
            // dgvData
            // 
            this.dgvData.AllowUserToAddRows = false;
            this.dgvData.AllowUserToDeleteRows = false;
            this.dgvData.AllowUserToResizeColumns = false;
            this.dgvData.AllowUserToResizeRows = false;
            this.dgvData.BackgroundColor = System.Drawing.SystemColors.Control;
            this.dgvData.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.dgvData.ColumnHeadersBorderStyle = System.Windows.Forms.DataGridViewHeaderBorderStyle.Single;
            dataGridViewCellStyle1.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleCenter;
            dataGridViewCellStyle1.BackColor = System.Drawing.Color.LightBlue;
            dataGridViewCellStyle1.Font = new System.Drawing.Font("MS UI Gothic", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(128)));
            dataGridViewCellStyle1.ForeColor = System.Drawing.Color.Black;
            dataGridViewCellStyle1.Padding = new System.Windows.Forms.Padding(2, 7, 2, 7);
            dataGridViewCellStyle1.SelectionBackColor = System.Drawing.Color.LightBlue;
            dataGridViewCellStyle1.SelectionForeColor = System.Drawing.Color.Black;
            dataGridViewCellStyle1.WrapMode = System.Windows.Forms.DataGridViewTriState.True;
            this.dgvData.ColumnHeadersDefaultCellStyle = dataGridViewCellStyle1;
            this.dgvData.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.dgvData.ColumnHeadersVisible = false;
            this.dgvData.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.colTitle,
            this.colValue,
            this.colConnect,
            this.colCmbConnect,
            this.colUnitNo,
            this.colIdentNum,
            this.colWirelessCh});
            this.dgvData.EditMode = System.Windows.Forms.DataGridViewEditMode.EditOnEnter;
            this.dgvData.EnableHeadersVisualStyles = false;
            this.dgvData.Location = new System.Drawing.Point(20, 26);
            this.dgvData.Name = "dgvData";
            this.dgvData.RowHeadersVisible = false;
            this.dgvData.RowTemplate.Height = 30;
            this.dgvData.Size = new System.Drawing.Size(401, 337);
            this.dgvData.TabIndex = 1;
            this.dgvData.CellValueChanged += new System.Windows.Forms.DataGridViewCellEventHandler(this.dgvData_CellValueChanged);
            this.dgvData.CellContentClick += new System.Windows.Forms.DataGridViewCellEventHandler(this.dgvData_CellContentClick);
            // 
            // ofdImage
            // 
            this.ofdImage.DefaultExt = "jpeg";
            // 
            // colTitle
            // 
            this.colTitle.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.None;
            dataGridViewCellStyle2.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleLeft;
            dataGridViewCellStyle2.BackColor = System.Drawing.Color.LightBlue;
            dataGridViewCellStyle2.ForeColor = System.Drawing.Color.Black;
            dataGridViewCellStyle2.Padding = new System.Windows.Forms.Padding(5, 2, 5, 2);
            dataGridViewCellStyle2.SelectionBackColor = System.Drawing.Color.LightBlue;
            dataGridViewCellStyle2.SelectionForeColor = System.Drawing.Color.Black;
            this.colTitle.DefaultCellStyle = dataGridViewCellStyle2;
            this.colTitle.HeaderText = "項目";
            this.colTitle.Name = "colTitle";
            this.colTitle.ReadOnly = true;
            this.colTitle.Resizable = System.Windows.Forms.DataGridViewTriState.False;
            this.colTitle.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
            this.colTitle.Width = 160;
            // 
            // colValue
            // 
            this.colValue.HeaderText = "値";
            this.colValue.Name = "colValue";
            this.colValue.Resizable = System.Windows.Forms.DataGridViewTriState.False;
            this.colValue.Width = 240;
            // 
            // colConnect
            // 
            this.colConnect.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.None;
            this.colConnect.HeaderText = "接続有無";
            this.colConnect.Name = "colConnect";
            this.colConnect.Resizable = System.Windows.Forms.DataGridViewTriState.False;
            // 
            // colCmbConnect
            // 
            this.colCmbConnect.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.None;
            dataGridViewCellStyle3.Padding = new System.Windows.Forms.Padding(2, 5, 2, 4);
            this.colCmbConnect.DefaultCellStyle = dataGridViewCellStyle3;
            this.colCmbConnect.DisplayStyle = System.Windows.Forms.DataGridViewComboBoxDisplayStyle.ComboBox;
            this.colCmbConnect.HeaderText = "接続有無";
            this.colCmbConnect.Name = "colCmbConnect";
            this.colCmbConnect.Resizable = System.Windows.Forms.DataGridViewTriState.False;
            // 
            // colUnitNo
            // 
            this.colUnitNo.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.None;
            dataGridViewCellStyle4.Padding = new System.Windows.Forms.Padding(2, 5, 2, 4);
            this.colUnitNo.DefaultCellStyle = dataGridViewCellStyle4;
            this.colUnitNo.DisplayStyle = System.Windows.Forms.DataGridViewComboBoxDisplayStyle.ComboBox;
            this.colUnitNo.HeaderText = "ユニット№";
            this.colUnitNo.Name = "colUnitNo";
            this.colUnitNo.Resizable = System.Windows.Forms.DataGridViewTriState.False;
            // 
            // colIdentNum
            // 
            this.colIdentNum.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.None;
            dataGridViewCellStyle5.Padding = new System.Windows.Forms.Padding(6, 0, 6, 0);
            this.colIdentNum.DefaultCellStyle = dataGridViewCellStyle5;
            this.colIdentNum.HeaderText = "固体識別№";
            this.colIdentNum.Name = "colIdentNum";
            this.colIdentNum.Resizable = System.Windows.Forms.DataGridViewTriState.False;
            this.colIdentNum.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
            this.colIdentNum.Width = 120;
            // 
            // colWirelessCh
            // 
            this.colWirelessCh.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.None;
            dataGridViewCellStyle6.Padding = new System.Windows.Forms.Padding(2, 5, 2, 4);
            this.colWirelessCh.DefaultCellStyle = dataGridViewCellStyle6;
            this.colWirelessCh.DisplayStyle = System.Windows.Forms.DataGridViewComboBoxDisplayStyle.ComboBox;
            this.colWirelessCh.HeaderText = "無線チャンネル";
            this.colWirelessCh.Name = "colWirelessCh";
            this.colWirelessCh.Resizable = System.Windows.Forms.DataGridViewTriState.False;
            this.colWirelessCh.Width = 240;
            // 
            // GridPanel
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.Controls.Add(this.gbFrame);
            this.Name = "GridPanel";
            this.gbFrame.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.dgvData)).EndInit();
            this.ResumeLayout(false);

        }
        #endregion

        /// <summary>
        /// These column objects are created once and kept for the life of the panel. SetCellStyle
        /// removes them from dgvData and the AddColumn methods add them back, so widths, alignment
        /// and header text changed for one screen remain until another screen resets them.
        /// </summary>
        private GroupBox gbFrame = null;
        private DataGridView dgvData = null;
        private OpenFileDialog ofdImage = null;
        private DataGridViewTextBoxColumn colTitle = null;
        private DataGridViewCombineColumn colValue = null;
        private DataGridViewCheckBoxColumn colConnect = null;
        private DataGridViewExComboBoxColumn colCmbConnect = null;
        private DataGridViewExComboBoxColumn colUnitNo = null;
        private DataGridViewTextBoxColumn colIdentNum = null;
        private DataGridViewComboBoxColumn colWirelessCh = null;

        /// <summary>
        /// 表示に使用するデータの取得
        /// </summary>
        private Kpcm2Data Kpcm2 { get { return base.Data as Kpcm2Data; } }

        /// <summary>
        /// 指定された番号が表示可能かどうかを取得する
        /// </summary>
        public override bool IsDisplay(int no)
        {
            // Returns true only for the screen numbers listed here. D2_SetCtrlRelay and every
            // unlisted number return false, and SetCellStyle builds nothing for them.
            switch (no)
            {
                case (int)SetNo.D2_SetLcd:
                case (int)SetNo.D2_SetBuzzer:
                case (int)SetNo.D2_SetDisp:
                case (int)SetNo.D2_SetEvent:
                case (int)SetNo.D2_SetGraph:
                case (int)SetNo.D2_SetPSave:
                case (int)SetNo.D2_SetUnit:
                case (int)SetNo.M2_SetPwr:
                case (int)SetNo.M2_SetDisp:
                case (int)SetNo.M2_SetChnnel:
                case (int)SetNo.D2_SetCtrlDisp:
                    return true;

                case (int)SetNo.D2_SetCtrlRelay:
                default:
                    return false;
            }
        }

        /// <summary>
        /// 指定された画面に切替えた後に呼ばれる
        /// </summary>
        public override void Show(int no)
        {
            // 編集中の値を切替前の画面の設定に保存して編集を終える（行を消す間に新しい画面の設定へ保存しない）
            dgvData.CurrentCell = null;
            // Mono は編集を終えても編集コントロールを表示したまま残すので隠す（.NET では null になる）
            if (dgvData.EditingControl != null)
            {
                // The editing control is hidden here, before base.Show runs and SetCellStyle
                // rebuilds the grid.
                dgvData.EditingControl.Hide();
            }

            // 基底クラスの処理を実行
            base.Show(no);

            // 表示画面の切替
            this.SetCellStyle();
        }

        /// <summary>
        /// 表示状態のみを変化させる場合に呼ばれる
        /// </summary>
        public override void UpdateDisplay()
        {
            // Rebuilds the whole grid from the current settings, so any value not yet committed to
            // a setting is replaced by the stored one.
            this.SetCellStyle();
        }

            /// <summary>
            /// セルスタイル設定
            /// </summary>
            private void SetCellStyle()
            {
                // Limits for the power-save base-power row, which shows whole numbers from 0 to
                // 9999.
                const int MAX_BASE_POWER = 9999;
                const int MIN_BASE_POWER = 0;

                // Rows are removed before the columns, and each row helper below grows RowCount
                // again as it needs. Every screen is therefore built from an empty grid, and no
                // cells from the last screen remain.
                dgvData.RowCount = 0;

                dgvData.Columns.Clear();
                dgvData.RowTemplate.Height = 30;
                dgvData.ColumnHeadersVisible = false;

                // base.DispNo picks the layout. Each case first adds its columns, then fills rows
                // 0, 1, 2 and so on with one helper call per row.
                switch (base.DispNo)
                {
                    #region D2_SetLcd
                    case (int)SetNo.D2_SetLcd:
                        this.AddColumnCombine();

                        SetComboBoxRow(0, ResMng.Resource.GetString("CMN_D2_SetLcd_Item1"),
                            ItemLists.LCD1Items, Kpcm2.D2.Setting.GetLcds(0));
                        SetComboBoxRow(1, ResMng.Resource.GetString("CMN_D2_SetLcd_Item2"),
                            ItemLists.LCD2Items, Kpcm2.D2.Setting.GetLcds(1));
                        SetComboBoxRow(2, ResMng.Resource.GetString("CMN_D2_SetLcd_Item3"),
                            ItemLists.LCD3Items, Kpcm2.D2.Setting.GetLcds(2));

                        break;
                    #endregion

                    #region D2_SetBuzzer
                    case (int)SetNo.D2_SetBuzzer:
                        this.AddColumnCombine();

                        SetComboBoxRow(0, ResMng.Resource.GetString("CMN_D2_SetBuzzer_Item1"),
                            ItemLists.Buzzer1Items, Kpcm2.D2.Setting.Buzzer);

                        break;
                    #endregion

                    #region D2_SetDisp
                    case (int)SetNo.D2_SetDisp:
                        this.AddColumnCombine();

                        SetComboBoxRow(0, ResMng.Resource.GetString("CMN_D2_SetDisp_Item1"),
                            ItemLists.Disp1Items, Kpcm2.D2.Setting.GetDisplays((int)EDisplay.Num));
                        SetComboBoxRow(1, ResMng.Resource.GetString("CMN_D2_SetDisp_Item2"),
                            ItemLists.Disp2Items, Kpcm2.D2.Setting.GetDisplays((int)EDisplay.OpenMode));

                        break;
                    #endregion

                    #region D2_SetEvent
                    case (int)SetNo.D2_SetEvent:
                        this.AddColumnCombine();

                        SetComboBoxRow(0, ResMng.Resource.GetString("CMN_D2_SetEvent_Item1"),
                            ItemLists.Event1Items, Kpcm2.D2.Setting.GetDisplays((int)EDisplay.Event1));
                        SetComboBoxRow(1, ResMng.Resource.GetString("CMN_D2_SetEvent_Item2"),
                            ItemLists.Event2Items, Kpcm2.D2.Setting.GetDisplays((int)EDisplay.Event2));

                        break;
                    #endregion

                    #region D2_setGraph
                    case (int)SetNo.D2_SetGraph:
                        this.AddColumnCombine();

                        // The graph settings are stored one-based and the combo shows a zero-based
                        // index. A stored 1 selects the first item, and the change handler adds 1
                        // back when saving.
                        SetComboBoxRow(0, ResMng.Resource.GetString("CMN_D2_SetGraph_Item1"),
                            ItemLists.Graph1Items, Kpcm2.D2.Setting.GetGraphs(0) - 1);

                        SetComboBoxRow(1, ResMng.Resource.GetString("CMN_D2_SetGraph_Item2"),
                            ItemLists.Graph2Items, Kpcm2.D2.Setting.GetGraphs(1) - 1);

                        SetComboBoxRow(2, ResMng.Resource.GetString("CMN_D2_SetGraph_Item3"),
                            ItemLists.Graph3Items, Kpcm2.D2.Setting.GetGraphs(2) - 1);

                        break;
                    #endregion

                    #region D2_SetPSave
                    case (int)SetNo.D2_SetPSave:
                        this.AddColumnCombine();

                        SetComboBoxRow(0, ResMng.Resource.GetString("CMN_D2_SetPSave_Item1"),
                             ItemLists.PwrSave1Items, Kpcm2.D2.Setting.GetPowerSaves((int)EPowerSave.Mode));

                        // Row 1 uses a numeric up-down with 0 decimal places and the range
                        // MIN_BASE_POWER to MAX_BASE_POWER. In the change handler, row 0 of this
                        // screen is saved to SetPowerSaves(0) and row 1 to SetPowerSaves(1).
                        SetNumUpDownRow(1, ResMng.Resource.GetString("CMN_D2_SetPSave_Item2"),
                            MIN_BASE_POWER, MAX_BASE_POWER, 0, Kpcm2.D2.Setting.GetPowerSaves((int)EPowerSave.BasePower));

                        break;
                    #endregion

                    #region D2_SetUnit
                    case (int)SetNo.D2_SetUnit:
                        this.AddColumnCombine();
                        // Dividing the stored integer by the scale gives the shown value. For
                        // example, a stored 1234 shows as 123.4 with one decimal place. The range
                        // 0 to 999.9 matches a stored range of 0 to 9999.
                        SetNumUpDownRow(0, ResMng.Resource.GetString("CMN_D2_SetUnit_Item1"), 0, (decimal)999.9, 1,
                            (decimal)Kpcm2.D2.Setting.GetUnits((int)EUnit.PS) / PS_SCALE);

                        // With three decimal places, a stored 2500 shows as 2.5 and the maximum
                        // 9.999 matches a stored 9999. The change handler multiplies by UUM_SCALE
                        // to get back to the integer.
                        SetNumUpDownRow(1, ResMng.Resource.GetString("CMN_D2_SetUnit_Item2"), 0, (decimal)9.999, 3,
                            (decimal)Kpcm2.D2.Setting.GetUnits((int)EUnit.UUM) / UUM_SCALE);

                        break;
                    #endregion

                    #region M2_SetPwr
                    case (int)SetNo.M2_SetPwr:

                        // Widens the list from the constructor's 64 entries to 100.
                        // SetConnectNoRow picks Items[val] by position, and position n holds the
                        // text of n, so any UnitNo from 0 to 99 shows as its own number.
                        colUnitNo.Items.Clear();
                        for (int i = 0; i < 100; i++)
                        {
                            colUnitNo.Items.Add(i.ToString());
                        }

                        this.AddColumnConnectNo();

                        // A stored Connect of exactly 1 shows as checked. Any other value shows as
                        // unchecked, and saving writes back only 1 or 0.
                        SetConnectNoRow(0, ResMng.Resource.GetString("MNT_M2_SetPwc_Item1"), Kpcm2.M2.Setting.GetPowerCons(0).Connect == 1,
                            Kpcm2.M2.Setting.GetPowerCons(0).UnitNo);

                        SetConnectNoRow(1, ResMng.Resource.GetString("MNT_M2_SetPwc_Item2"), Kpcm2.M2.Setting.GetPowerCons(1).Connect == 1,
                            Kpcm2.M2.Setting.GetPowerCons(1).UnitNo);

                        SetConnectNoRow(2, ResMng.Resource.GetString("MNT_M2_SetPwc_Item3"), Kpcm2.M2.Setting.GetPowerCons(2).Connect == 1,
                            Kpcm2.M2.Setting.GetPowerCons(2).UnitNo);

                        SetConnectNoRow(3, ResMng.Resource.GetString("MNT_M2_SetPwc_Item4"), Kpcm2.M2.Setting.GetPowerCons(3).Connect == 1,
                            Kpcm2.M2.Setting.GetPowerCons(3).UnitNo);

                        SetConnectNoRow(4, ResMng.Resource.GetString("MNT_M2_SetPwc_Item5"), Kpcm2.M2.Setting.GetPowerCons(4).Connect == 1,
                            Kpcm2.M2.Setting.GetPowerCons(4).UnitNo);
                        break;
                    #endregion

                    #region M2_SetDisp
                    case (int)SetNo.M2_SetDisp:
                        colUnitNo.Items.Clear();
                        for (int i = 0; i < 100; i++)
                        {
                            colUnitNo.Items.Add(i.ToString());
                        }

                        this.AddColumnConnectNoText();
                        // Connect is passed as an int, not a bool, because this screen uses the
                        // connect combo. The value is an index into its items and also selects the
                        // unit-number range in SetConnectNoRowText.
                        SetConnectNoRowText(0, ResMng.Resource.GetString("MNT_M2_SetDisp_Item1"), Kpcm2.M2.Setting.GetDispUnits(0).Connect,
                            Kpcm2.M2.Setting.GetDispUnits(0).UnitNo, Kpcm2.M2.Setting.DispIDs[0]);
                        SetConnectNoRowText(1, ResMng.Resource.GetString("MNT_M2_SetDisp_Item2"), Kpcm2.M2.Setting.GetDispUnits(1).Connect,
                            Kpcm2.M2.Setting.GetDispUnits(1).UnitNo, Kpcm2.M2.Setting.DispIDs[1]);
                        SetConnectNoRowText(2, ResMng.Resource.GetString("MNT_M2_SetDisp_Item3"), Kpcm2.M2.Setting.GetDispUnits(2).Connect,
                            Kpcm2.M2.Setting.GetDispUnits(2).UnitNo, Kpcm2.M2.Setting.DispIDs[2]);
                        SetConnectNoRowText(3, ResMng.Resource.GetString("MNT_M2_SetDisp_Item4"), Kpcm2.M2.Setting.GetDispUnits(3).Connect,
                            Kpcm2.M2.Setting.GetDispUnits(3).UnitNo, Kpcm2.M2.Setting.DispIDs[3]);
                        SetConnectNoRowText(4, ResMng.Resource.GetString("MNT_M2_SetDisp_Item5"), Kpcm2.M2.Setting.GetDispUnits(4).Connect,
                            Kpcm2.M2.Setting.GetDispUnits(4).UnitNo, Kpcm2.M2.Setting.DispIDs[4]);
                        break;
                    #endregion

                    #region M2_SetChnnel
                    case (int)SetNo.M2_SetChnnel:
                        this.AddColumnWirelessCh();
                        // WirelessCH is one-based. SetWirelessCH subtracts 1 to pick the list
                        // entry, and the change handler adds 1 back to the found index.
                        SetWirelessCH(0, ResMng.Resource.GetString("MNT_M2_SetChnnel_Item1"), Kpcm2.M2.Setting.WirelessCH);
                        break;
                    #endregion

                    #region D2_SetCtrlDisp
                    case (int)SetNo.D2_SetCtrlDisp:
                        this.AddColumnCombine();

                        SetComboBoxRow(0, ResMng.Resource.GetString("CMN_D2_SetCtrlDisp_Item1"),
                            ItemLists.CtrlDisp1Items, Kpcm2.D2.Setting.GetDisplays((int)EDisplay.ControlLed1));

                        SetComboBoxRow(1, ResMng.Resource.GetString("CMN_D2_SetCtrlDisp_Item2"),
                            ItemLists.CtrlDisp2Items, Kpcm2.D2.Setting.GetDisplays((int)EDisplay.ControlLed2));

                        break;
                    #endregion

                    #region D2_SetCtrlRelay
                    case (int)SetNo.D2_SetCtrlRelay:
                    default:
                        break;
                    #endregion

                }
            }

                #region 設定画面項目追加
                /// <summary>
                /// 列作成（値列）
                /// </summary>
                private void AddColumnCombine()
                {
                    // Width and alignment are reset here because AddColumnConnectNo and
                    // AddColumnConnectNoText narrow colTitle to 80 and centre it for the M2 unit
                    // screens.
                    colTitle.Width = 160;
                    colTitle.DefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleLeft;
                    dgvData.Columns.Add(colTitle);

                    // The single value column holds a combine cell, whose CtrlType each row helper
                    // sets to a combo box, text box or numeric up-down.
                    dgvData.Columns.Add(colValue);
                }

                /// <summary>
                /// 列作成(Unit列)
                /// </summary>
                private void AddColumnConnectNo()
                {
                    // The unit screens show column headers, which SetCellStyle had hidden. The
                    // header texts come from resource strings for the current screen.
                    colTitle.Width = 80;
                    colTitle.DefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleCenter;
                    colConnect.Width = 160;
                    colUnitNo.Width = 160;

                    colTitle.HeaderText = ResMng.Resource.GetString("MNT_M2_SetPwr_Title1");
                    colConnect.HeaderText = ResMng.Resource.GetString("MNT_M2_SetPwr_Title2");
                    colUnitNo.HeaderText = ResMng.Resource.GetString("MNT_M2_SetPwr_Title3");

                    dgvData.ColumnHeadersVisible = true;

                    dgvData.Columns.Add(colTitle);
                    dgvData.Columns.Add(colConnect);
                    dgvData.Columns.Add(colUnitNo);
                }

                /// <summary>
                /// 列作成(UnitＩＤ列)
                /// </summary>
                private void AddColumnConnectNoText()
                {
                    colTitle.Width = 80;
                    colTitle.DefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleCenter;
                    // The combo connect column is used here instead of the check-box column, so
                    // the connect type can take more than two values.
                    colCmbConnect.Width = 100;
                    colUnitNo.Width = 100;
                    colIdentNum.Width = 120;

                    colTitle.HeaderText = ResMng.Resource.GetString("MNT_M2_SetDisp_Title1");
                    colCmbConnect.HeaderText = ResMng.Resource.GetString("MNT_M2_SetDisp_Title2");
                    colUnitNo.HeaderText = ResMng.Resource.GetString("MNT_M2_SetDisp_Title3");
                    colIdentNum.HeaderText = ResMng.Resource.GetString("MNT_M2_SetDisp_Title4");

                    dgvData.ColumnHeadersVisible = true;

                    dgvData.Columns.Add(colTitle);
                    dgvData.Columns.Add(colCmbConnect);
                    dgvData.Columns.Add(colUnitNo);
                    dgvData.Columns.Add(colIdentNum);
                }

                /// <summary>
                /// 列作成(ソフトチャンネル列)
                /// </summary>
                private void AddColumnWirelessCh()
                {
                    // colWirelessCh keeps the 240 width set by the designer, because no other
                    // screen changes it.
                    colTitle.Width = 160;
                    colTitle.DefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleLeft;

                    dgvData.Columns.Add(colTitle);
                    dgvData.Columns.Add(colWirelessCh);
                }
                #endregion

                #region 行作成
                /// <summary>
                /// 行作成（コンボボックス）
                /// </summary>
                private void SetComboBoxRow(int row, string title, string[] list, int val)
                {
                    // The grid grows only when row is past the last row, so calling rows in order
                    // 0, 1, 2 adds one row per call. Calling a row that already exists reuses it.
                    if (dgvData.RowCount <= row)
                    {
                        dgvData.RowCount = row + 1;
                    }

                    dgvData.Rows[row].Cells[colTitle.Index].Value = title;

                    // The as-cast depends on colValue creating DataGridViewCombineCell cells; a
                    // cell of any other type gives null here.
                    DataGridViewCombineCell cell = dgvData.Rows[row].Cells[colValue.Index] as DataGridViewCombineCell;
                    cell.CtrlType = EnumCombineCtrlType.ComboBox;
                    // Clears the items left from the previous screen. A null list leaves the combo
                    // empty, and val is still stored as the cell value.
                    cell.Items.Clear();
                    if (list != null)
                    {
                        cell.Items.AddRange(list);
                    }

                    // The cell value is the int index itself, not the item text. The change
                    // handler unboxes it with an (int) cast.
                    cell.Value = val;
                }

                /// <summary>
                /// 行作成(テキストフィールド)
                /// </summary>
                private void SetTextBoxRow(int row, string title, string val)
                {
                    if (dgvData.RowCount <= row)
                    {
                        dgvData.RowCount = row + 1;
                    }

                    dgvData.Rows[row].Cells[colTitle.Index].Value = title;

                    DataGridViewCombineCell cell = dgvData.Rows[row].Cells[colValue.Index] as DataGridViewCombineCell;
                    // Switches the shared value cell to a text box and stores the string as it is,
                    // with no item list or numeric limits.
                    cell.CtrlType = EnumCombineCtrlType.TextBox;
                    cell.Value = val;
                }

                /// <summary>
                /// 行作成(数値アップダウンフィールド)
                /// </summary>
                private void SetNumUpDownRow(int row, string title, decimal min, decimal max, int place, decimal val)
                {
                    if (dgvData.RowCount <= row)
                    {
                        dgvData.RowCount = row + 1;
                    }

                    dgvData.Rows[row].Cells[colTitle.Index].Value = title;

                    DataGridViewCombineCell cell = dgvData.Rows[row].Cells[colValue.Index] as DataGridViewCombineCell;
                    // The min, max and decimal places are set before the value, so the up-down
                    // uses this row's limits and not ones left over from another row or screen.
                    cell.CtrlType = EnumCombineCtrlType.NumUpDown;
                    cell.NumericMin = min;
                    cell.NumericMax = max;
                    cell.NumericDecimalPlaces = place;
                    cell.Value = val;
                }

                /// <summary>
                /// 行作成(Unit)
                /// </summary>
                private void SetConnectNoRow(int row, string title, bool bChk, int val)
                {
                    if (dgvData.RowCount <= row)
                    {
                        dgvData.RowCount = row + 1;
                    }

                    dgvData.Rows[row].Cells[colTitle.Index].Value = title;
                    // The check box column takes a bool, true where SetCellStyle found a stored
                    // Connect of 1.
                    dgvData.Rows[row].Cells[colConnect.Index].Value = bChk;
                    // The unit-number cell gets the list entry at position val, not val itself.
                    // With the 0 to 99 list set in SetCellStyle, UnitNo 7 shows as "7".
                    dgvData.Rows[row].Cells[colUnitNo.Index].Value = colUnitNo.Items[val];
                }

                /// <summary>
                /// 行作成(Unit ID)
                /// </summary>
                private void SetConnectNoRowText(int row, string title, int nConnect, int val, byte[] IdenNum)
                {
                    if (dgvData.RowCount <= row)
                    {
                        dgvData.RowCount = row + 1;
                    }

                    dgvData.Rows[row].Cells[colTitle.Index].Value = title;
                    // nConnect indexes the connect combo's items, so 0, 1 and 2 pick its first
                    // three entries. The same index is read back with IndexOf in the change
                    // handler.
                    dgvData.Rows[row].Cells[colCmbConnect.Index].Value = colCmbConnect.Items[nConnect];

                    // When not connected (0), the unit-number cell is read-only and keeps the
                    // items and value it already had.
                    if (nConnect == 0)
                    {
                        dgvData.Rows[row].Cells[colUnitNo.Index].ReadOnly = true;
                    }
                    else
                    {
                        dgvData.Rows[row].Cells[colUnitNo.Index].ReadOnly = false;
                    }

                    DataGridViewComboBoxCell cell = dgvData.Rows[row].Cells[colUnitNo.Index] as DataGridViewComboBoxCell;

                    // Connect type 1 limits this cell to units "2" to "63". For example, val 10
                    // sits at position 8 and shows as "10", while a val of 70 or 0 falls back to
                    // the first item, "2".
                    if (nConnect == 1)
                    {
                        cell.Items.Clear();
                        for (int i = 2; i < 64; i++)
                        {
                            cell.Items.Add(i.ToString());
                        }

                        if ((2 <= val) && (val <= 63))
                        {
                            dgvData.Rows[row].Cells[colUnitNo.Index].Value = cell.Items[val - 2];
                        }
                        else
                        {
                            dgvData.Rows[row].Cells[colUnitNo.Index].Value = cell.Items[0];
                        }

                    }

                    else if (nConnect == 2)
                    {
                        // Connect type 2 allows units "1" to "98". For example, val 98 sits at
                        // position 97, and an out-of-range val shows as "1".
                        cell.Items.Clear();
                        for (int i = 1; i < 99; i++)
                        {
                            cell.Items.Add(i.ToString());
                        }

                        if ((1 <= val) && (val <= 98))
                        {
                            dgvData.Rows[row].Cells[colUnitNo.Index].Value = cell.Items[val - 1];
                        }
                        else
                        {
                            dgvData.Rows[row].Cells[colUnitNo.Index].Value = cell.Items[0];
                        }
                    }

                    // IdenNum must hold at least six bytes. Each byte is shown as two uppercase
                    // hex digits separated by spaces, which is the form the change handler parses
                    // back.
                    dgvData.Rows[row].Cells[colIdentNum.Index].Value = string.Format("{0:X2} {1:X2} {2:X2} {3:X2} {4:X2} {5:X2}", IdenNum[0], IdenNum[1], IdenNum[2], IdenNum[3], IdenNum[4], IdenNum[5]);
                }

                /// <summary>
                /// 行作成(WirelessChanel行作成)
                /// </summary>
                private void SetWirelessCH(int row, string title, int Ch)
                {
                    if (dgvData.RowCount <= row)
                    {
                        dgvData.RowCount = row + 1;
                    }

                    dgvData.Rows[row].Cells[colTitle.Index].Value = title;
                    // Converts the one-based channel to a list position. Ch 1 shows
                    // WirelessItems[0], so Ch must be from 1 to the list length.
                    dgvData.Rows[row].Cells[colWirelessCh.Index].Value = ItemLists.WirelessItems[Ch - 1];
                }
                #endregion


        /// <summary>
        /// コンボボックスのItemを生成
        /// </summary>
        private string[] CreateNumItems(int st, int ed, int step, string format)
        {
            int max_len = 0;
            // The count includes both ends when the step fits exactly. For example, st 0, ed 10
            // and step 5 give "0", "5" and "10", while st 0, ed 9 and step 5 give only "0" and
            // "5". A step of 0 throws DivideByZeroException.
            string[] items = new string[(ed-st)/step+1];
            for (int i = 0, j = st; i < items.Length; i++)
            {
                // Each item is the current number formatted with format, so "{0:D2}" with st 1
                // gives "01", "02" and so on.
                items[i] = string.Format(format, j);
                if (items[i].Length > max_len)
                {
                    max_len = items[i].Length;
                }
                j += step;
            }

            return items;
        }

        /// <summary>
        /// コンボボックスのItemを生成
        /// </summary>
        private string[] CreateNumItems(int st, int ed)
        {
            // Makes one item per whole number from st to ed with plain formatting. For example,
            // (1, 3) gives "1", "2" and "3".
            return CreateNumItems(st, ed, 1, "{0}");
        }

        /// <summary>
        /// 行を作り直している間の値変更は設定に戻さない
        /// </summary>
        private bool m_bRefreshRow = false;

        /// <summary>
        /// DataGridViewのCellValueChangedイベントをハンドルする
        /// 編集された値を表示中の画面の設定（D2.Setting / M2.Setting）に保存する
        /// </summary>
        private void dgvData_CellValueChanged(object sender, DataGridViewCellEventArgs e)
        {
            // Ignores header cells (index -1), changes made while a row is being rebuilt, and any
            // time no Kpcm2Data is attached.
            if (m_bRefreshRow || e.RowIndex < 0 || e.ColumnIndex < 0 || Kpcm2 == null)
            {
                return;
            }
            int row = e.RowIndex;
            DataGridViewColumn col = dgvData.Columns[e.ColumnIndex];
            object value = dgvData.Rows[row].Cells[e.ColumnIndex].Value;
            // A cleared cell leaves the stored setting unchanged.
            if (value == null)
            {
                return;
            }
            // Both settings objects are fetched once. Each case then writes to whichever one
            // matches base.DispNo.
            SettingD2 d2 = Kpcm2.D2.Setting;
            SettingM2 m2 = Kpcm2.M2.Setting;

            // D2 の画面は値の列だけ、M2 の画面は項目名以外の列を保存する
            if (col == colTitle || (base.DispNo < (int)SetNo.M2_SetPwr && col != colValue))
            {
                return;
            }
            switch (base.DispNo)
            {
                case (int)SetNo.D2_SetLcd:
                    // The row number is also the setting index, because SetCellStyle builds rows 0
                    // to 2 from GetLcds(0) to GetLcds(2).
                    d2.SetLcds(row, (int)value);
                    break;
                case (int)SetNo.D2_SetBuzzer:
                    d2.Buzzer = (int)value;
                    break;
                case (int)SetNo.D2_SetDisp:
                    // Each row is saved as an offset from the first display item, so row 1 is
                    // saved to EDisplay.Num + 1.
                    d2.SetDisplays((int)EDisplay.Num + row, (int)value);
                    break;
                case (int)SetNo.D2_SetEvent:
                    d2.SetDisplays((int)EDisplay.Event1 + row, (int)value);
                    break;
                case (int)SetNo.D2_SetGraph:
                    // Reverses the -1 used at display: combo index 0 is saved as graph value 1.
                    d2.SetGraphs(row, (int)value + 1);
                    break;
                case (int)SetNo.D2_SetPSave:
                    // Convert.ToInt32 accepts both the int index from row 0's combo and the
                    // decimal from row 1's up-down. A decimal with a fraction is rounded to the
                    // nearest integer.
                    d2.SetPowerSaves(row, Convert.ToInt32(value));
                    break;
                case (int)SetNo.D2_SetUnit:
                    // 表示値を 10 倍（1 行目）または 1000 倍（2 行目）して保存する
                    d2.SetUnits(row, (int)Math.Round(Convert.ToDecimal(value) * (row == 0 ? PS_SCALE : UUM_SCALE)));
                    break;
                case (int)SetNo.D2_SetCtrlDisp:
                    d2.SetDisplays((int)EDisplay.ControlLed1 + row, (int)value);
                    break;
                case (int)SetNo.M2_SetPwr:
                    if (col == colConnect)
                    {
                        // The check box value is a bool, which is stored as 1 for checked and 0
                        // for unchecked.
                        m2.GetPowerCons(row).Connect = (bool)value ? 1 : 0;
                    }
                    else if (col == colUnitNo)
                    {
                        // The cell holds item text such as "42", so it is parsed back to an int.
                        m2.GetPowerCons(row).UnitNo = int.Parse(value.ToString());
                    }
                    break;
                case (int)SetNo.M2_SetDisp:
                    if (col == colCmbConnect)
                    {
                        // 接続の種類でユニット番号の範囲が変わるので行を作り直す
                        NodeData node = m2.GetDispUnits(row);
                        // IndexOf gives the position of the chosen text in the connect items,
                        // matching how SetConnectNoRowText picks the item by position.
                        node.Connect = colCmbConnect.Items.IndexOf(value);
                        // The flag makes the handler ignore the cell changes that the rebuild
                        // makes on this same row. It is cleared right after, so later user edits
                        // are saved again.
                        m_bRefreshRow = true;
                        SetConnectNoRowText(row, dgvData.Rows[row].Cells[colTitle.Index].Value as string, node.Connect, node.UnitNo, m2.DispIDs[row]);
                        m_bRefreshRow = false;
                        object unitNo = dgvData.Rows[row].Cells[colUnitNo.Index].Value;
                        // Stores the unit number the rebuilt row now shows, which may have been
                        // moved into the new range. For example, unit 80 under type 2 switched to
                        // type 1 shows and stores 2, while a type of 0 stores 0.
                        node.UnitNo = (node.Connect == 0 || unitNo == null) ? 0 : int.Parse(unitNo.ToString());
                    }
                    else if (col == colUnitNo)
                    {
                        m2.GetDispUnits(row).UnitNo = int.Parse(value.ToString());
                    }
                    else if (col == colIdentNum)
                    {
                        // "01 02 03 04 05 FF" の 16 進 6 バイト。形式が違う入力は保存しない
                        string[] hex = value.ToString().Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                        byte[] id = new byte[6];
                        for (int i = 0; i < id.Length; i++)
                        {
                            // Any count other than six parts, or any part that is not a one-byte
                            // hex number, returns before DispIDs is touched, so a partial ID is
                            // never stored. The cell still shows the typed text until the grid is
                            // rebuilt.
                            if (hex.Length != id.Length || !byte.TryParse(hex[i], System.Globalization.NumberStyles.HexNumber, null, out id[i]))
                            {
                                return;
                            }
                        }
                        // The new array replaces the row's ID only after all six parts have
                        // parsed.
                        m2.DispIDs[row] = id;
                    }
                    break;
                case (int)SetNo.M2_SetChnnel:
                    // Stores the one-based position of the chosen text. Text not found in
                    // WirelessItems gives IndexOf -1, so 0 is stored.
                    m2.WirelessCH = Array.IndexOf(ItemLists.WirelessItems, value) + 1;
                    break;
            }
        }

        /// <summary>
        /// DataGridViewのCellContentClickイベントをハンドルする
        /// </summary>
        private void dgvData_CellContentClick(object sender, DataGridViewCellEventArgs e)
        {
            if (dgvData.Columns[e.ColumnIndex].GetType() == typeof(DataGridViewButtonColumn))
            {
            }
        }
    }
}
