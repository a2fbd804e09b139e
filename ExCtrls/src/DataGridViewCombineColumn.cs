/*
 * Grid column whose new cells are copies of a default DataGridViewCombineCell template.
 */
using System.Windows.Forms;

namespace ExCtrls
{
    public class DataGridViewCombineColumn : DataGridViewColumn
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        public DataGridViewCombineColumn()
            : base()
        {
            CellTemplate = new DataGridViewCombineCell();
        }
    }
}
