/*
 * A NumericUpDown that a DataGridView hosts as a cell editor. The grid assigns the owning grid and
 * the row index, and it reads the value back as text formatted with DecimalPlaces. Every value or
 * text change marks the editor as changed and tells the grid that the current cell is dirty, but
 * only while this control is the grid's active editor. The arrow, Home, End, Delete and Backspace
 * keys stay with the control instead of moving the grid's selection.
 */
using System;
using System.Windows.Forms;

namespace ExCtrls
{
    /// <summary>
    /// DataGridViewCombineCell の数値入力に使う NumericUpDown の編集コントロール
    /// </summary>
    public class DataGridViewNumericUpDownEditingControl : NumericUpDown, IDataGridViewEditingControl
    {
        private DataGridView m_DataGridView;
        private int m_RowIndex;
        /// <summary>
        /// NotifyChanged sets this to true, and the grid can clear it again through
        /// EditingControlValueChanged.
        /// </summary>
        private bool m_ValueChanged;

        public DataGridView EditingControlDataGridView
        {
            get { return m_DataGridView; }
            set { m_DataGridView = value; }
        }

        public object EditingControlFormattedValue
        {
            get { return GetEditingControlFormattedValue(DataGridViewDataErrorContexts.Formatting); }
            // A value that is not a string reaches Text as null through the "as" cast.
            set { this.Text = value as string; }
        }

        public int EditingControlRowIndex
        {
            get { return m_RowIndex; }
            set { m_RowIndex = value; }
        }

        public bool EditingControlValueChanged
        {
            get { return m_ValueChanged; }
            set { m_ValueChanged = value; }
        }

        public Cursor EditingPanelCursor
        {
            get { return base.Cursor; }
        }

        public bool RepositionEditingControlOnValueChange
        {
            // False means the grid never moves the editor when its value changes.
            get { return false; }
        }

        public object GetEditingControlFormattedValue(DataGridViewDataErrorContexts context)
        {
            // The context argument is ignored. Example: Value 3.5 with DecimalPlaces 2 gives
            // "3.50".
            return this.Value.ToString("F" + this.DecimalPlaces);
        }

        public void ApplyCellStyleToEditingControl(DataGridViewCellStyle dataGridViewCellStyle)
        {
            this.Font = dataGridViewCellStyle.Font;
            this.ForeColor = dataGridViewCellStyle.ForeColor;
            this.BackColor = dataGridViewCellStyle.BackColor;
        }

        public bool EditingControlWantsInputKey(Keys keyData, bool dataGridViewWantsInputKey)
        {
            // Masking with KeyCode drops the modifier bits, so Shift+Left or Ctrl+Home also match
            // here.
            switch (keyData & Keys.KeyCode)
            {
                case Keys.Left:
                case Keys.Right:
                case Keys.Up:
                case Keys.Down:
                case Keys.Home:
                case Keys.End:
                case Keys.Delete:
                case Keys.Back:
                    return true;
            }
            // Any other key goes to the grid whenever the grid wants it.
            return !dataGridViewWantsInputKey;
        }

        public void PrepareEditingControlForEdit(bool selectAll)
        {
            if (selectAll)
            {
                // Selects the text as it stands at the time of the call.
                this.Select(0, this.Text.Length);
            }
        }

        protected override void OnValueChanged(EventArgs e)
        {
            base.OnValueChanged(e);
            // Both value and text changes go through NotifyChanged, so typing already marks the
            // cell dirty before the typed text becomes the value.
            NotifyChanged();
        }

        protected override void OnTextChanged(EventArgs e)
        {
            base.OnTextChanged(e);
            NotifyChanged();
        }

        private void NotifyChanged()
        {
            // Changes made while the control is detached, or while it is not the grid's current
            // editing control, do not dirty the cell.
            if (m_DataGridView != null && m_DataGridView.EditingControl == this)
            {
                m_ValueChanged = true;
                m_DataGridView.NotifyCurrentCellDirty(true);
            }
        }
    }
}
