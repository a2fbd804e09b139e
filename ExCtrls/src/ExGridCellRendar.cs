/*
 * Static helpers for painting a custom grid cell. BackGround picks a fill color from the
 * read-only, focus and selection state and paints the cell's bounds. DrawText draws a single
 * unwrapped line, trimmed as the caller asks. Its horizontal position comes from the cell style's
 * alignment, and it is always centered vertically.
 */
using System.Drawing;
using System.Windows.Forms;

namespace ExCtrls
{
    /// <summary>
    /// DataGridViewCombineCell の背景と文字列の描画
    /// </summary>
    public static class ExGridCellRendar
    {
        /// <summary>
        /// セルの背景を描画する。読み取り専用のセルはコントロール色、選択中のセルは選択色で塗る。
        /// </summary>
        public static void BackGround(Graphics gr, bool bFirstCell, bool bReadOnly, bool bFocused, Rectangle cellBounds, AccessibleStates state, DataGridViewCellStyle cellStyle)
        {
            // Read-only cells use the system control color instead of the style's back color.
            Color color = bReadOnly ? SystemColors.Control : cellStyle.BackColor;
            // The selection color overrides even the read-only color, but only when the caller
            // passes focused and the state also includes Selected.
            if (bFocused && (state & AccessibleStates.Selected) == AccessibleStates.Selected)
            {
                color = cellStyle.SelectionBackColor;
            }
            // 先頭セルは左端の罫線もセル内にあるため 1 px 内側から塗る
            if (bFirstCell)
            {
                // Rectangle is a struct, so only the local copy shrinks. Example: X 10 and width
                // 80 become X 11 and width 79.
                cellBounds.X = cellBounds.X + 1;
                cellBounds.Width = cellBounds.Width - 1;
            }
            using (SolidBrush brush = new SolidBrush(color))
            {
                gr.FillRectangle(brush, cellBounds);
            }
        }

        /// <summary>
        /// セルスタイルの配置と文字色で文字列を描画する
        /// </summary>
        public static void DrawText(Graphics gr, string text, Rectangle rect, DataGridViewElementStates cellState, DataGridViewCellStyle cellStyle, StringTrimming trimming)
        {
            // Null or empty text draws nothing and returns before any StringFormat is created.
            if (string.IsNullOrEmpty(text))
            {
                return;
            }
            // NoWrap keeps the text on one line, and the trimming argument decides how overflowing
            // text ends.
            StringFormat format = new StringFormat(StringFormatFlags.NoWrap);
            format.Trimming = trimming;
            switch (cellStyle.Alignment)
            {
                case DataGridViewContentAlignment.TopCenter:
                case DataGridViewContentAlignment.MiddleCenter:
                case DataGridViewContentAlignment.BottomCenter:
                    format.Alignment = StringAlignment.Center;
                    break;
                case DataGridViewContentAlignment.TopRight:
                case DataGridViewContentAlignment.MiddleRight:
                case DataGridViewContentAlignment.BottomRight:
                    format.Alignment = StringAlignment.Far;
                    break;
                // The left-hand alignments and NotSet all fall through to Near.
                default:
                    format.Alignment = StringAlignment.Near;
                    break;
            }
            // The top and bottom parts of the style's alignment are ignored, because the line is
            // always centered vertically.
            format.LineAlignment = StringAlignment.Center;
            using (SolidBrush brush = new SolidBrush(cellStyle.ForeColor))
            {
                // Falls back to Control.DefaultFont when the style has no font.
                gr.DrawString(text, cellStyle.Font ?? Control.DefaultFont, brush, rect, format);
            }
            format.Dispose();
        }
    }
}
