using System.Windows.Forms;

namespace ExCtrls
{
    /// <summary>
    /// Drop-down column whose cells are DataGridViewComboBoxCell.
    /// </summary>
    public class DataGridViewExComboBoxColumn : DataGridViewComboBoxColumn
    {
        public DataGridViewExComboBoxColumn()
            : base()
        {
            CellTemplate = new DataGridViewComboBoxCell();
        }
    }
}
