using System;
using System.Drawing;
using System.Windows.Forms;

using ExCtrls;

namespace OMRON
{
    /// <summary>
    /// 契約時間帯の設定パネル
    /// 行が時間帯（enumTimeZoneRows）、列が時刻（0～23時）で、各時刻はどれか一つの時間帯に属する。
    /// </summary>
    public class TimeZonePanel : MenuPanel
    {
        private GroupBox gbFrame;
        private DataGridView dgvData;

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public TimeZonePanel()
        {
            InitializeComponent();
            this.Visible = false;
        }

        private void InitializeComponent()
        {
            this.gbFrame = new GroupBox();
            this.dgvData = new DataGridView();
            this.gbFrame.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.dgvData)).BeginInit();
            this.SuspendLayout();
            // 
            // gbFrame
            // 
            this.gbFrame.Controls.Add(this.dgvData);
            this.gbFrame.Dock = DockStyle.Fill;
            this.gbFrame.Name = "gbFrame";
            // 
            // dgvData
            // 
            this.dgvData.AllowUserToAddRows = false;
            this.dgvData.AllowUserToDeleteRows = false;
            this.dgvData.AllowUserToResizeColumns = false;
            this.dgvData.AllowUserToResizeRows = false;
            this.dgvData.Location = new Point(10, 26);
            this.dgvData.Name = "dgvData";
            this.dgvData.RowHeadersVisible = false;
            this.dgvData.RowTemplate.Height = 30;
            this.dgvData.Size = new Size(420, 150);
            this.dgvData.ScrollBars = ScrollBars.None;
            this.dgvData.CurrentCellDirtyStateChanged += new EventHandler(this.dgvData_CurrentCellDirtyStateChanged);
            this.dgvData.CellValueChanged += new DataGridViewCellEventHandler(this.dgvData_CellValueChanged);
            // 
            // TimeZonePanel
            // 
            this.Controls.Add(this.gbFrame);
            this.Name = "TimeZonePanel";
            this.gbFrame.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.dgvData)).EndInit();
            this.ResumeLayout(false);
        }

        /// <summary>
        /// 表示に使用するデータの取得
        /// </summary>
        private Kpcm2Data Kpcm2 { get { return base.Data as Kpcm2Data; } }

        public override bool IsDisplay(int no)
        {
            return no == (int)EPanelNo.SettingTimeZone;
        }

        public override void Show(int no)
        {
            base.Show(no);
            UpdateDisplay();
        }

        /// <summary>
        /// 時間帯ごとの行を SettingD2 の TimeZones から作り直す
        /// </summary>
        public override void UpdateDisplay()
        {
            m_bRefresh = true;
            if (dgvData.Columns.Count == 0)
            {
                DataGridViewTextBoxColumn title = new DataGridViewTextBoxColumn();
                title.Width = 60;
                title.ReadOnly = true;
                dgvData.Columns.Add(title);
                for (int hour = 0; hour < (int)ETimeZone.SlotNum; hour++)
                {
                    DataGridViewCheckBoxColumn col = new DataGridViewCheckBoxColumn();
                    col.HeaderText = hour.ToString();
                    col.Width = 15;
                    dgvData.Columns.Add(col);
                }
                dgvData.RowCount = (int)enumTimeZoneRows.MAX;
            }
            for (int row = 0; row < (int)enumTimeZoneRows.MAX; row++)
            {
                dgvData.Rows[row].Cells[0].Value = ItemLists.TimeZoneName[row];
                for (int hour = 0; hour < (int)ETimeZone.SlotNum; hour++)
                {
                    dgvData.Rows[row].Cells[hour + 1].Value = (Kpcm2.D2.Setting[hour] == row);
                }
            }
            m_bRefresh = false;
        }

        /// <summary>
        /// 行を作り直している間の値変更は設定に戻さない
        /// </summary>
        private bool m_bRefresh = false;

        /// <summary>
        /// チェックはクリックしたときに確定させる
        /// </summary>
        private void dgvData_CurrentCellDirtyStateChanged(object sender, EventArgs e)
        {
            if (dgvData.IsCurrentCellDirty)
            {
                dgvData.CommitEdit(DataGridViewDataErrorContexts.Commit);
            }
        }

        /// <summary>
        /// チェックした時刻をその行の時間帯に移す（チェックを外しても時刻は今の時間帯に残る）
        /// </summary>
        private void dgvData_CellValueChanged(object sender, DataGridViewCellEventArgs e)
        {
            if (m_bRefresh || e.RowIndex < 0 || e.ColumnIndex < 1)
            {
                return;
            }
            if (true.Equals(dgvData.Rows[e.RowIndex].Cells[e.ColumnIndex].Value))
            {
                Kpcm2.D2.Setting[e.ColumnIndex - 1] = e.RowIndex;
            }
            UpdateDisplay();
        }
    }
}
