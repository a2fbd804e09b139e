/*
 * Makes one grid cell type act as a text box, a drop-down list, a numeric spinner or a check box,
 * chosen per cell by CtrlType. The three type properties set the value model: text is stored as a
 * string, the drop-down stores the int position of its item in Items and shows that item's text,
 * and the spinner stores a decimal shown as text. Editing starts in InitializeEditingControl, and
 * ParseFormattedValue turns the edited text back into a stored value. Painting draws a look-alike
 * of the control into an off-screen buffer. GetControlRect is the one layout rule shared by
 * painting, mouse hit tests and editor placement.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;
using System.ComponentModel;

namespace ExCtrls
{
    public class DataGridViewCombineCell : DataGridViewCell
    {
        /// <summary>
        /// One NumericUpDown shared by every cell of this class in any grid. It exists only to be
        /// drawn into a bitmap by DrawNumericUpDown, and it is created on first use or again after
        /// it has been disposed.
        /// </summary>
        private static NumericUpDown m_NumericUpDown = null;

        // コントロール用変数
        private EnumCombineCtrlType m_CtrlType;
        /// <summary>
        /// Drop-down entries. The stored value of the drop-down kind is a position in this list, so
        /// reordering or replacing the list changes which text an existing value shows.
        /// </summary>
        private System.Collections.ArrayList m_Items;
        /// <summary>
        /// Spinner limits and decimal places are copied into both the editing control and the
        /// shared drawing control, so the edited spinner and the painted spinner agree.
        /// </summary>
        private decimal m_NumericMin;
        private decimal m_NumericMax;
        private int m_NumericDecimalPlaces;

        /// <summary>
        /// Constructor.
        /// </summary>
        public DataGridViewCombineCell()
            : base()
        {
            // Defaults: text box kind, an empty list, and a spinner range of 0 to 100 with whole
            // numbers.
            m_Items = new System.Collections.ArrayList();
            m_CtrlType = EnumCombineCtrlType.TypeTextBox;
            m_NumericMin = 0;
            m_NumericMax = 100;
            m_NumericDecimalPlaces = 0;
        }

        #region implemented abstract members of DataGridViewCell

        /// <summary>
        /// 編集時に使用するコントロールの型情報を取得する
        /// </summary>
        public override Type EditType
        {
            get
            {
                Type ControlType = null;

                // Only three kinds get an editor type here; for TypeCheckBox no case matches and
                // null is returned.
                switch (m_CtrlType)
                {
                    case EnumCombineCtrlType.TypeTextBox:
                        ControlType = typeof(DataGridViewTextBoxEditingControl);
                        break;
                    case EnumCombineCtrlType.TypeComboBox:
                        ControlType = typeof(DataGridViewComboBoxEditingControl);
                        break;
                    case EnumCombineCtrlType.TypeNumericUpDown:
                        ControlType = typeof(DataGridViewNumericUpDownEditingControl);
                        break;
                }

                return ControlType;
            }
        }

        /// <summary>
        /// 編集前と編集後の値の型情報を取得する
        /// </summary>
        public override Type FormattedValueType
        {
            get
            {
                Type FormattedType = null;

                // Every kind except the check box is shown and edited as text. The check box works
                // on bool directly, so its formatted type and stored type are the same.
                switch (m_CtrlType)
                {
                    case EnumCombineCtrlType.TypeTextBox:
                        FormattedType = typeof(string);
                        break;
                    case EnumCombineCtrlType.TypeComboBox:
                        FormattedType = typeof(string);
                        break;
                    case EnumCombineCtrlType.TypeCheckBox:
                        FormattedType = typeof(bool);
                        break;
                    case EnumCombineCtrlType.TypeNumericUpDown:
                        FormattedType = typeof(string);
                        break;
                }

                return FormattedType;
            }
        }

        /// <summary>
        /// 実際の値の型情報を取得する
        /// </summary>
        public override Type ValueType
        {
            get
            {
                Type ValueType = null;

                // The drop-down stores an int index, and GetFormattedValue and ParseFormattedValue
                // convert between that index and the item text. The spinner stores the decimal
                // that ParseFormattedValue makes from its text.
                switch (m_CtrlType)
                {
                    case EnumCombineCtrlType.TypeTextBox:
                        ValueType = typeof(string);
                        break;
                    case EnumCombineCtrlType.TypeComboBox:
                        ValueType = typeof(int);
                        break;
                    case EnumCombineCtrlType.TypeCheckBox:
                        ValueType = typeof(bool);
                        break;
                    case EnumCombineCtrlType.TypeNumericUpDown:
                        ValueType = typeof(decimal);
                        break;
                }

                return ValueType;
            }
        }

        /// <summary>
        /// 編集用のコントロールを初期化する
        /// </summary>
        public override void InitializeEditingControl(int rowIndex, object initialFormattedValue, DataGridViewCellStyle dataGridViewCellStyle)
        {
            // The base call runs first so the grid's editing control is in place. Each Initialize
            // method below reads that control from DataGridView.EditingControl and casts it to the
            // type EditType named.
            base.InitializeEditingControl(rowIndex, initialFormattedValue, dataGridViewCellStyle);

            switch (m_CtrlType)
            {
                case EnumCombineCtrlType.TypeTextBox:   //TextBox
                    InitializeTextBox(rowIndex, initialFormattedValue, dataGridViewCellStyle);
                    break;
                case EnumCombineCtrlType.TypeComboBox:  //ComboBox
                    InitializeComboBox(rowIndex, initialFormattedValue, dataGridViewCellStyle);
                    break;
                case EnumCombineCtrlType.TypeNumericUpDown: //NumericUpDown
                    InitializeNumericUpDown(rowIndex, initialFormattedValue, dataGridViewCellStyle);
                    break;
            }
        }

        public void InitializeTextBox(int rowIndex, Object initialFormattedValue, DataGridViewCellStyle dataGridViewCellStyle)
        {
            DataGridViewTextBoxEditingControl ctl = this.DataGridView.EditingControl as DataGridViewTextBoxEditingControl;

            // A non-string initial value becomes null through the as cast, while a null initial
            // value gives empty text.
            if (initialFormattedValue != null)
            {
                ctl.Text = initialFormattedValue as String;
            }
            else
            {
                ctl.Text = "";
            }

            // The editor takes its look from the cell style so the edit box matches the painted
            // text box.
            ctl.BorderStyle = BorderStyle.Fixed3D;
            ctl.Font = dataGridViewCellStyle.Font;
            ctl.ForeColor = dataGridViewCellStyle.ForeColor;
            ctl.BackColor = dataGridViewCellStyle.BackColor;
        }

        public void InitializeComboBox(int rowIndex, Object initialFormattedValue, DataGridViewCellStyle dataGridViewCellStyle)
        {
            DataGridViewComboBoxEditingControl ctl = this.DataGridView.EditingControl as DataGridViewComboBoxEditingControl;

            //DropDownの要素を追加する
            ctl.Items.Clear();
            // Items are copied in list order, and Sorted is set false below. This keeps an item's
            // position in the drop-down equal to its index in Items, which ParseFormattedValue
            // relies on through IndexOf.
            for (int i = 0; i < Items.Count; i++)
            {
                ctl.Items.Add(Items[i]);
            }

            ctl.Font = dataGridViewCellStyle.Font;
            ctl.ForeColor = dataGridViewCellStyle.ForeColor;
            ctl.BackColor = dataGridViewCellStyle.BackColor;
            ctl.Sorted = false;

            ctl.Text = initialFormattedValue as String;

            // The style is set last; DropDownList lets the user pick only listed items.
            ctl.DropDownStyle = ComboBoxStyle.DropDownList;
        }

        public void InitializeNumericUpDown(int rowIndex, Object initialFormattedValue, DataGridViewCellStyle dataGridViewCellStyle)
        {
            DataGridViewNumericUpDownEditingControl ctl = this.DataGridView.EditingControl as DataGridViewNumericUpDownEditingControl;

            // BeginInit and EndInit bracket the property changes. Minimum and Maximum are set
            // before any value, so the clamp below uses this cell's range.
            ctl.BeginInit();

            ctl.Minimum = m_NumericMin;
            ctl.Maximum = m_NumericMax;
            ctl.DecimalPlaces = m_NumericDecimalPlaces;

            //1, 0.1, 0.01, 0.001となるように計算
            decimal increment = 1;
            // Example: with NumericDecimalPlaces 3 the loop runs three times and gives 0.001, the
            // smallest digit shown. With 0 the loop does not run and the step stays 1.
            for (int i = 0; i < m_NumericDecimalPlaces; i++)
            {
                increment = increment / 10;
            }
            ctl.Increment = increment;

            if (initialFormattedValue != null)
            {
                ctl.Text = initialFormattedValue as String;
                // Value is set from the text too (EndInit under Mono does not parse it), kept
                // within Minimum and Maximum.
                decimal initialValue;
                if (decimal.TryParse(ctl.Text, out initialValue))
                {
                    // Clamp example: with range 0 to 100, text "150" gives Value 100 and "-5"
                    // gives 0. Text that does not parse leaves Value as it was.
                    ctl.Value = Math.Min(Math.Max(initialValue, m_NumericMin), m_NumericMax);
                }
            }
            else
            {
                ctl.Text = "";
            }

            ctl.BorderStyle = BorderStyle.Fixed3D;
            ctl.Font = dataGridViewCellStyle.Font;
            ctl.ForeColor = dataGridViewCellStyle.ForeColor;
            ctl.BackColor = dataGridViewCellStyle.BackColor;
            ctl.Padding = dataGridViewCellStyle.Padding;
            // IME is turned off so the spinner takes key input directly.
            ctl.ImeMode = ImeMode.Disable;

            ctl.EndInit();
        }

        /// <summary>
        /// 表示する値を取得する（ドロップダウンは保存した位置の項目の文字列）
        /// </summary>
        protected override object GetFormattedValue(object value, int rowIndex, ref DataGridViewCellStyle cellStyle, TypeConverter valueTypeConverter, TypeConverter formattedValueTypeConverter, DataGridViewDataErrorContexts context)
        {
            // Only an int from 0 to Items.Count-1 is mapped to its item text. A -1 from a failed
            // IndexOf, a null, or any other value falls through to the base formatting.
            if (m_CtrlType == EnumCombineCtrlType.TypeComboBox && value is int && (int)value >= 0 && (int)value < m_Items.Count)
            {
                return m_Items[(int)value].ToString();
            }
            return base.GetFormattedValue(value, rowIndex, ref cellStyle, valueTypeConverter, formattedValueTypeConverter, context);
        }

        /// <summary>
        /// 値を解析する
        /// </summary>
        public override object ParseFormattedValue(object formattedValue, DataGridViewCellStyle cellStyle, TypeConverter formattedValueTypeConverter, TypeConverter valueTypeConverter)
        {
            Object ResultValue = null;

            switch (m_CtrlType)
            {
                case EnumCombineCtrlType.TypeTextBox: //TextBox
                    // Text and check box values pass through unchanged, because their formatted
                    // and stored types are the same.
                    ResultValue = formattedValue;
                    break;
                case EnumCombineCtrlType.TypeComboBox:  //ComboBox
                    // IndexOf compares items with Equals, so text that is not in Items stores -1,
                    // which GetFormattedValue then does not map to an item.
                    ResultValue = Items.IndexOf(formattedValue);
                    break;
                case EnumCombineCtrlType.TypeCheckBox:  //CheckBox
                    ResultValue = formattedValue;
                    break;
                case EnumCombineCtrlType.TypeNumericUpDown: //NumericUpDown

                    decimal resultDecimal;

                    // コンバートでエラーの場合は「0」を返却
                    if (decimal.TryParse(formattedValue as String, out resultDecimal))
                    {
                        ResultValue = resultDecimal;
                    }
                    else
                    {
                        ResultValue = 0m;
                    }

                    break;
            }

            return ResultValue;
        }

        /// <summary>
        /// セルの編集コントロールのサイズ(幅)を调整する
        /// </summary>
        public override void PositionEditingControl(bool setLocation, bool setSize, Rectangle cellBounds, Rectangle cellClip, DataGridViewCellStyle cellStyle, bool singleVerticalBorderAdded, bool singleHorizontalBorderAdded, bool isFirstDisplayedColumn, bool isFirstDisplayedRow)
        {
            base.PositionEditingControl(setLocation, setSize, cellBounds, cellClip, cellStyle, singleVerticalBorderAdded, singleHorizontalBorderAdded, isFirstDisplayedColumn, isFirstDisplayedRow);

            // For the drop-down, the open list is given the same width as the drawn control frame.
            if (CtrlType == EnumCombineCtrlType.TypeComboBox)
            {
                DataGridViewComboBoxEditingControl ctl = this.DataGridView.EditingControl as DataGridViewComboBoxEditingControl;
                Rectangle r = GetControlRect(this.CtrlType, cellBounds, cellStyle, true);

                ctl.DropDownWidth = r.Width;
            }
        }

        /// <summary>
        /// セルパネルのサイズ(高さ)を変更する
        /// </summary>
        public override Rectangle PositionEditingPanel(Rectangle cellBounds, Rectangle cellClip, DataGridViewCellStyle cellStyle, bool singleVerticalBorderAdded, bool singleHorizontalBorderAdded, bool isFirstDisplayedColumn, bool isFirstDisplayedRow)
        {
            // GetControlRect narrows the grid's own panel rectangle and centres it vertically,
            // without removing padding or border (bEdge false). The editor therefore sits in a
            // centred band of control height instead of filling the cell.
            Rectangle base_edit_Rect = base.PositionEditingPanel(cellBounds, cellClip, cellStyle, singleVerticalBorderAdded, singleHorizontalBorderAdded, isFirstDisplayedColumn, isFirstDisplayedRow);
            return GetControlRect(CtrlType, base_edit_Rect, cellStyle, false);
        }

        #endregion

        protected override void Paint(Graphics graphics, Rectangle clipBounds, Rectangle cellBounds, int rowIndex, DataGridViewElementStates cellState, object value, object formattedValue, string errorText, DataGridViewCellStyle cellStyle, DataGridViewAdvancedBorderStyle advancedBorderStyle, DataGridViewPaintParts paintParts)
        {
            // DisplayIndex tells whether this cell is in the leftmost displayed column, which
            // changes the background and border handling.
            int DisplayIndex = this.DataGridView.Columns[ColumnIndex].DisplayIndex;

            // Drawing goes to an off-screen buffer the size of the cell. Render then copies it to
            // the screen in one step, so background, border and control appear together.
            BufferedGraphics VolatileGraphics = BufferedGraphicsManager.Current.Allocate(graphics, cellBounds);
            Graphics gr = VolatileGraphics.Graphics;
            // The buffer starts at the cell's corner, so drawing at cellBounds is moved to its
            // origin (.NET does this itself, Mono does not).
            gr.ResetTransform();
            gr.TranslateTransform(-cellBounds.X, -cellBounds.Y);

            #region Paint

            //Paint
            if ((paintParts & DataGridViewPaintParts.Background) == DataGridViewPaintParts.Background)
            {
                bool bReadOnly;

                // The check box kind is painted with the read-only background whatever ReadOnly
                // says.
                if (CtrlType == EnumCombineCtrlType.TypeCheckBox) //チェックボックスの場合は常に・・・
                {
                    bReadOnly = true;
                }
                else
                {
                    bReadOnly = ReadOnly;
                }

                bool bFirstCell;

                // The first-cell flag is set only when no row headers are shown and the column is
                // displayed first, so the cell touches the grid's left edge.
                if ((this.DataGridView.RowHeadersVisible == false) && (DisplayIndex == 0))
                {
                    bFirstCell = true;
                }
                else
                {
                    bFirstCell = false;
                }

                //背景描画
                ExGridCellRendar.BackGround(gr, bFirstCell, bReadOnly, this.DataGridView.Focused, cellBounds
                    , this.AccessibilityObject.State, cellStyle);

                //ボーダー線描画
                PaintBorder(gr, clipBounds, cellBounds, cellStyle, advancedBorderStyle);
            }

            //コントロール描画
            switch (m_CtrlType)
            {
                // Control drawing runs whatever paintParts asks for. The check box kind draws no
                // control, only the background above.
                case EnumCombineCtrlType.TypeTextBox:   //TextBox
                    DrawTextBox(gr, formattedValue, cellBounds, cellState, cellStyle);
                    break;
                case EnumCombineCtrlType.TypeComboBox:  //ComboBox
                    DrawComboBox(gr, formattedValue, cellBounds, cellState, cellStyle);
                    break;
                case EnumCombineCtrlType.TypeCheckBox:  //CheckBox
                    break;
                case EnumCombineCtrlType.TypeNumericUpDown: //NumericUpDown
                    // Mono's DrawToBitmap leaves an off-screen NumericUpDown blank, so there the
                    // value is drawn as a text cell.
                    if (Type.GetType("Mono.Runtime") != null)
                    {
                        DrawTextBox(gr, formattedValue, cellBounds, cellState, cellStyle);
                    }
                    else
                    {
                        DrawNumericUpDown(gr, formattedValue, cellBounds, cellState, cellStyle);
                    }
                    break;
            }

            // Render copies the buffer to the grid's Graphics. The buffer was allocated for this
            // one paint and is disposed afterwards.
            VolatileGraphics.Render(graphics);

            if (VolatileGraphics != null)
                VolatileGraphics.Dispose();

            #endregion
        }

        protected override void OnMouseMove(DataGridViewCellMouseEventArgs e)
        {
            base.OnMouseMove(e);

            if (!ReadOnly)
            {
                // e.X and e.Y are relative to the cell. The display rectangle is moved to 0,0 so
                // that GetControlRect and the hit test use the same coordinates.
                Rectangle rect = this.DataGridView.GetCellDisplayRectangle(e.ColumnIndex, e.RowIndex, true);

                switch (CtrlType)
                {
                    case EnumCombineCtrlType.TypeTextBox:
                        {
                            rect.Location = new Point(0, 0);
                            rect = GetControlRect(CtrlType, rect, this.Style, true);

                            if ((rect.Left <= e.Location.X) && (e.Location.X <= rect.Right)
                                && (rect.Top <= e.Location.Y) && (e.Location.Y <= rect.Bottom))
                            {
                                // The I-beam shows only over the drawn text box; over the padding
                                // around it, the grid's own cursor is restored.
                                Cursor.Current = Cursors.IBeam;
                            }
                            else
                            {
                                Cursor.Current = this.DataGridView.Cursor;
                            }
                        }
                        break;
                    case EnumCombineCtrlType.TypeNumericUpDown:
                        {
                            rect.Location = new Point(0, 0);
                            rect = GetControlRect(CtrlType, rect, this.Style, true);

                            // The spin buttons keep the normal cursor. Example: a control 93
                            // pixels wide with a scroll bar width of 17 leaves an I-beam area 76
                            // pixels wide.
                            rect.Width = rect.Width - SystemInformation.VerticalScrollBarWidth; //Scrollbar幅の分縮める

                            if ((rect.Left <= e.Location.X) && (e.Location.X <= rect.Right)
                                && (rect.Top <= e.Location.Y) && (e.Location.Y <= rect.Bottom))
                            {
                                Cursor.Current = Cursors.IBeam;
                            }
                            else
                            {
                                Cursor.Current = this.DataGridView.Cursor;
                            }
                        }
                        break;
                }
            }
        }

        protected override void OnMouseLeave(int rowIndex)
        {
            base.OnMouseLeave(rowIndex);

            // Leaving the cell restores the grid cursor for the two kinds whose OnMouseMove may
            // have set an I-beam.
            if (!ReadOnly)
            {
                switch (CtrlType)
                {
                    case EnumCombineCtrlType.TypeTextBox:
                        {
                            Cursor.Current = this.DataGridView.Cursor;
                        }
                        break;
                    case EnumCombineCtrlType.TypeNumericUpDown:
                        {
                            Cursor.Current = this.DataGridView.Cursor;
                        }
                        break;
                }
            }
        }

        protected override void OnMouseDown(DataGridViewCellMouseEventArgs e)
        {
            base.OnMouseDown(e);

            if (!ReadOnly)
            {
                Rectangle rect = this.DataGridView.GetCellDisplayRectangle(e.ColumnIndex, e.RowIndex, true);
            }
        }

        protected override void OnMouseUp(DataGridViewCellMouseEventArgs e)
        {
            base.OnMouseUp(e);

            if (!ReadOnly)
            {
                Rectangle rect = this.DataGridView.GetCellDisplayRectangle(e.ColumnIndex, e.RowIndex, true);
            }
        }

        protected override void OnMouseClick(DataGridViewCellMouseEventArgs e)
        {
            base.OnMouseClick(e);

            if (!ReadOnly)
            {
                Rectangle rect = this.DataGridView.GetCellDisplayRectangle(e.ColumnIndex, e.RowIndex, true);

                switch (CtrlType)
                {
                    // A left click inside the drawn drop-down opens its list only when the grid's
                    // current editing control is a drop-down editor. Otherwise the click gets only
                    // the base handling.
                    case EnumCombineCtrlType.TypeComboBox:
                        {
                            rect.Location = new Point(0, 0);
                            rect = GetControlRect(CtrlType, rect, this.Style, true);

                            if ((e.Button == MouseButtons.Left)
                                 && (rect.Left <= e.X) && (e.X <= rect.Right)
                                 && (rect.Top <= e.Y) && (e.Y <= rect.Bottom))
                            {
                                DataGridViewComboBoxEditingControl ComboBoxCtl = this.DataGridView.EditingControl as DataGridViewComboBoxEditingControl;

                                if (ComboBoxCtl != null)
                                {
                                    //マウスで選択させる場合は「ここ」
                                    ComboBoxCtl.DroppedDown = true;
                                }
                            }
                        }
                        break;
                }
            }
        }

        #region DrawContol

        //TextBox(List)
        private void DrawTextBox(Graphics gr, object formattedValue, System.Drawing.Rectangle cellBounds, DataGridViewElementStates cellState, DataGridViewCellStyle cellStyle)
        {
            // If visual styles are available, the renderer draws the text box frame. Otherwise the
            // back colour and a sunken 3D border are drawn by hand.
            Rectangle rect = GetControlRect(CtrlType, cellBounds, cellStyle, true);

            //枠を描画する　
            if (TextBoxRenderer.IsSupported)
            {
                TextBoxRenderer.DrawTextBox(gr, rect, System.Windows.Forms.VisualStyles.TextBoxState.Normal);
            }
            else
            {
                //TextBoxの外形が変わるとⅩ状に消えずに残るので、外形より少し狭めに描く
                SolidBrush myBrush = new SolidBrush(cellStyle.BackColor);    //基本は白だが、セル固有の色も有効に
                gr.FillRectangle(myBrush, rect.Left + 2, rect.Top + 2, rect.Width - 4, rect.Height - 4);
                myBrush.Dispose();

                //枠線省略
                ControlPaint.DrawBorder3D(gr, rect, Border3DStyle.Sunken);
            }

            // The text area starts 2 pixels inside the frame. Example: a 93x20 frame at 3,1 gives
            // text bounds at 5,3 sized 90x16.
            Rectangle TextRect = new Rectangle(rect.X + 2, rect.Y + 2, rect.Width - 3, rect.Height - 4);

            // formattedValue must be a string or null here; any other type makes this cast throw.
            // 要素を描画
            ExGridCellRendar.DrawText(gr, (String)formattedValue, TextRect, cellState, cellStyle, StringTrimming.EllipsisCharacter);
        }

        private void DrawComboBox(Graphics gr, object formattedValue, System.Drawing.Rectangle cellBounds, DataGridViewElementStates cellState, DataGridViewCellStyle cellStyle)
        {
            Rectangle rect = GetControlRect(CtrlType, cellBounds, cellStyle, true);

            //VerticalScrollbarを除いた表示に変更する---------------
            int VScroll = SystemInformation.VerticalScrollBarWidth;

            //枠を描画する
            if (ComboBoxRenderer.IsSupported)
            {
                ComboBoxRenderer.DrawTextBox(gr, rect, System.Windows.Forms.VisualStyles.ComboBoxState.Normal);
            }
            else
            {
                ControlPaint.DrawBorder3D(gr, rect, Border3DStyle.Sunken);
            }


            //背景を描画（基本は白だが、セル固有の色も有効に）
            //※Comboboxの外形が変わると、×字型にⅩ残りが発生する。外形より狭く描くことで回避
            SolidBrush myBrush = new SolidBrush(cellStyle.BackColor);
            // Example: with a 93x21 frame and VScroll 17, the fill is 72 pixels wide (93 - 4 -
            // 17), which leaves the button area untouched.
            gr.FillRectangle(myBrush, rect.Left + 2, rect.Top + 2, rect.Width - 4 - VScroll, rect.Height - 4);
            myBrush.Dispose();


            //文字列の描画-------------------
            // The text also stops before the button and is shortened with an ellipsis if it does
            // not fit.
            Rectangle TextRect = new Rectangle(rect.X + 3, rect.Y + 4, rect.Width - 6 - VScroll, rect.Height - 6);

            ExGridCellRendar.DrawText(gr, (String)formattedValue, TextRect, cellState, cellStyle, StringTrimming.EllipsisCharacter);

            //VerticalScrollbarを除いた表示に変更する
            rect.X = rect.Right - VScroll - 1;
            rect.Width = VScroll;

            rect.Y = rect.Y + 1;
            rect.Height = rect.Height - 2;

            //Scrollbar部の表示を変更する　
            if (ComboBoxRenderer.IsSupported)
            {
                ComboBoxRenderer.DrawDropDownButton(gr, rect, System.Windows.Forms.VisualStyles.ComboBoxState.Normal);
            }
            else
            {
                // Without visual styles, the classic button is drawn one more pixel in from top
                // and bottom and moved left by one pixel.
                rect.Y = rect.Y + 1;
                rect.X = rect.X - 1;
                rect.Height = rect.Height - 2;
                ControlPaint.DrawComboButton(gr, rect, ButtonState.Normal);
            }
        }

        private void DrawCheckBox()
        {
        }

        private void DrawNumericUpDown(Graphics gr, object formattedValue, System.Drawing.Rectangle cellBounds, DataGridViewElementStates cellState, DataGridViewCellStyle cellStyle)
        {
            // The cell's content alignment is reduced to left, centre or right for the spinner's
            // TextAlign.
            HorizontalAlignment HAlign = ContentAlignmentToH((cellStyle.Alignment));
            // A control with no width or height left is not drawn; the Bitmap constructor below
            // throws on zero or negative size.
            Rectangle Rct = GetControlRect(CtrlType, cellBounds, cellStyle, true);
            if (Rct.Width <= 0 || Rct.Height <= 0)
            {
                return;
            }

            //描画に使用するNumericUpDownコントロールを用意する
            // The shared control is disposed with the grid it was last placed on.
            if (m_NumericUpDown == null || m_NumericUpDown.IsDisposed)
            {
                m_NumericUpDown = new NumericUpDown();
            }

            // The control is placed on the grid, but at a negative location larger than its own
            // size, so it never shows on screen. Example: a 93x20 control goes to -193,-120.
            m_NumericUpDown.Parent = this.DataGridView;
            m_NumericUpDown.TextAlign = HAlign;
            m_NumericUpDown.ThousandsSeparator = false;

            m_NumericUpDown.ForeColor = cellStyle.ForeColor;
            m_NumericUpDown.BackColor = cellStyle.BackColor;
            m_NumericUpDown.Font = cellStyle.Font;
            m_NumericUpDown.Width = Rct.Width;
            m_NumericUpDown.Height = Rct.Height;

            m_NumericUpDown.RightToLeft = this.DataGridView.RightToLeft;

            m_NumericUpDown.Location = new Point(-100 - Rct.Width, -100 - Rct.Height);

            // Range and decimal places match the cell's editor, so the painted text is formatted
            // the same way.
            m_NumericUpDown.Minimum = m_NumericMin;
            m_NumericUpDown.Maximum = m_NumericMax;
            m_NumericUpDown.DecimalPlaces = m_NumericDecimalPlaces;

            m_NumericUpDown.Text = formattedValue as string;

            Rectangle rect = new Rectangle(0, 0, Rct.Width, Rct.Height);

            // Bitmapの描画先とするImageオブジェクトを作成します
            Bitmap canvas = new Bitmap(rect.Width, rect.Height);

            // NumericUpDownをBitmapへ描画します
            m_NumericUpDown.DrawToBitmap(canvas, rect);

            // The bitmap is exactly the control's size, so it is copied 1:1 into the control
            // rectangle of the cell.
            gr.DrawImage(canvas, Rct, rect, GraphicsUnit.Pixel);  // 切り抜いた領域をセルの指定の領域に描画
            canvas.Dispose();
        }

        #endregion

        #region Tools
        private HorizontalAlignment ContentAlignmentToH(DataGridViewContentAlignment ContAlign)
        {
            // new HorizontalAlignment() is Left, so any alignment not listed also gives Left.
            HorizontalAlignment ret_HorizAlign = new HorizontalAlignment();  //戻り値用

            switch (ContAlign)
            {
                case DataGridViewContentAlignment.TopLeft: //左上
                case DataGridViewContentAlignment.MiddleLeft: //左中
                case DataGridViewContentAlignment.BottomLeft: //左下
                case DataGridViewContentAlignment.NotSet: //未設定
                    ret_HorizAlign = HorizontalAlignment.Left;
                    break;

                case DataGridViewContentAlignment.TopCenter://上中
                case DataGridViewContentAlignment.MiddleCenter://中中
                case DataGridViewContentAlignment.BottomCenter: //下中
                    ret_HorizAlign = HorizontalAlignment.Center;
                    break;

                case DataGridViewContentAlignment.TopRight://右上
                case DataGridViewContentAlignment.MiddleRight://右中
                case DataGridViewContentAlignment.BottomRight://右下
                    ret_HorizAlign = HorizontalAlignment.Right;
                    break;
            }
            return ret_HorizAlign;
        }

        //WinFormsでは全てのコントールのTopLeftが微妙なので、修正する
        //（垂直センター化し、必要に応じて小さくする）
        private Rectangle GetControlRect(EnumCombineCtrlType CtrlType, Rectangle cellBounds, DataGridViewCellStyle cellStyle, bool bEdge)
        {
            int wt, hh;

            //必要に応じ縁部を取った四角形を作る
            if (bEdge == true)
            {
                //余白を除く
                cellBounds.X = cellStyle.Padding.Left + cellBounds.X;
                // Padding is removed from both sides: Horizontal is left plus right, and Vertical
                // is top plus bottom.
                cellBounds.Width = cellBounds.Width - cellStyle.Padding.Horizontal;
                cellBounds.Y = cellStyle.Padding.Top + cellBounds.Y;
                cellBounds.Height = cellBounds.Height - cellStyle.Padding.Vertical;

                //枠を含む場合は枠線を除く
                if (this.DataGridView.CellBorderStyle != DataGridViewCellBorderStyle.None)
                {
                    // Border pixels: one more comes off the left for the leftmost displayed column
                    // without row headers, and one more off the top for row 0 without column
                    // headers. One always comes off the right and the bottom. Example: a 100x24
                    // cell with no padding in an inner position becomes 99x23.
                    if ((this.DataGridView.RowHeadersVisible == false) && (this.DataGridView.Columns[ColumnIndex].DisplayIndex == 0))
                    {
                        cellBounds.X = cellBounds.X + 1;
                        cellBounds.Width = cellBounds.Width - 1;
                    }

                    if ((this.DataGridView.ColumnHeadersVisible == false) && (RowIndex == 0))
                    {
                        cellBounds.Y = cellBounds.Y + 1;
                        cellBounds.Height = cellBounds.Height - 1;
                    }
                    cellBounds.Width = cellBounds.Width - 1;
                    cellBounds.Height = cellBounds.Height - 1;
                }
            }

            switch (CtrlType)
            {
                case EnumCombineCtrlType.TypeTextBox:
                    // The control is the font height plus a fixed frame allowance, centred
                    // vertically. Example: font height 13 in a 23 pixel band gives height 20 at
                    // Y+1, with 3 pixels cut on each side. If the band is shorter than hh, the
                    // offset is negative and the rectangle reaches past the band.
                    hh = (cellStyle.Font == null ? this.DataGridView.DefaultCellStyle.Font.Height : cellStyle.Font.Height) + 7;
                    cellBounds.X = cellBounds.X + 3;
                    cellBounds.Y = cellBounds.Y + (cellBounds.Height - hh) / 2;
                    cellBounds.Width = cellBounds.Width - 6;
                    cellBounds.Height = hh;
                    break;

                case EnumCombineCtrlType.TypeComboBox:
                    // The drop-down is one pixel taller, 21 for a 13 pixel font.
                    hh = (cellStyle.Font == null ? this.DataGridView.DefaultCellStyle.Font.Height : cellStyle.Font.Height) + 8;
                    cellBounds.X = cellBounds.X + 3;
                    cellBounds.Y = cellBounds.Y + (cellBounds.Height - hh) / 2;
                    cellBounds.Width = cellBounds.Width - 6;
                    cellBounds.Height = hh;
                    break;

                case EnumCombineCtrlType.TypeCheckBox:
                    Graphics myGraphics;
                    // The glyph size is measured with a Graphics from the grid, and the glyph is
                    // centred in the band. Example: a 13x13 glyph in 99x23 gives offsets 43 and 5.
                    myGraphics = this.DataGridView.CreateGraphics();
                    Size glyphSize = CheckBoxRenderer.GetGlyphSize(myGraphics, System.Windows.Forms.VisualStyles.CheckBoxState.CheckedNormal);
                    myGraphics.Dispose();

                    wt = (cellBounds.Width - glyphSize.Width) / 2;
                    cellBounds.X = cellBounds.X + wt;
                    hh = (cellBounds.Height - glyphSize.Height) / 2;
                    cellBounds.Y = cellBounds.Y + hh;
                    cellBounds.Width = glyphSize.Width;
                    cellBounds.Height = glyphSize.Height;
                    break;

                case EnumCombineCtrlType.TypeNumericUpDown:
                    hh = (cellStyle.Font == null ? this.DataGridView.DefaultCellStyle.Font.Height : cellStyle.Font.Height) + 7;
                    cellBounds.X = cellBounds.X + 3;
                    cellBounds.Y = cellBounds.Y + (cellBounds.Height - hh) / 2;
                    cellBounds.Width = cellBounds.Width - 6;
                    cellBounds.Height = hh;
                    break;
            }
            return cellBounds;
        }
        #endregion

        #region Property

        /// <summary>
        /// 描画するコントロールの種類を設定/取得します
        /// </summary>
        [DefaultValue(EnumCombineCtrlType.TypeTextBox), Category("CombineCell"), Browsable(true)]
        public EnumCombineCtrlType CtrlType
        {
            set
            {
                // Changing the kind also changes EditType, ValueType and FormattedValueType. The
                // cell is repainted if it belongs to a grid.
                m_CtrlType = value;
                if (this.DataGridView != null)
                    this.DataGridView.InvalidateCell(this);
            }
            get
            {
                return m_CtrlType;
            }
        }

        /// <summary>
        /// 項目文字列を設定/取得します。
        /// </summary>
        [Category("ExComboBox"), Browsable(false)]
        public System.Collections.ArrayList Items
        {
            get
            {
                return m_Items;
            }
            set
            {
                // The setter keeps the given list itself, so later changes to that list show up in
                // the drop-down.
                m_Items = value;
            }
        }

        /// <summary>
        /// NumericUpDownの最小値を取得/設定します。
        /// </summary>
        [DefaultValue(0), Category("CombineCell"), Browsable(true)]
        public decimal NumericMin
        {
            get
            {
                return m_NumericMin;
            }
            set
            {
                // Limits take effect on the next edit; invalidating the cell repaints it at once
                // with the new range.
                m_NumericMin = value;
                if (this.DataGridView != null)
                    this.DataGridView.InvalidateCell(this);
            }
        }

        /// <summary>
        /// NumericUpDownの最大値を取得/設定します。
        /// </summary>
        [DefaultValue(0), Category("CombineCell"), Browsable(true)]
        public decimal NumericMax
        {
            get
            {
                return m_NumericMax;
            }
            set
            {
                m_NumericMax = value;
                if (this.DataGridView != null)
                    this.DataGridView.InvalidateCell(this);
            }
        }

        /// <summary>
        /// NumericUpDownの桁数を取得/設定します。
        /// </summary>
        [DefaultValue(0), Category("CombineCell"), Browsable(true)]
        public int NumericDecimalPlaces
        {
            get
            {
                return m_NumericDecimalPlaces;
            }
            set
            {
                // DecimalPlaces also sets the spin step computed in InitializeNumericUpDown.
                m_NumericDecimalPlaces = value;
                if (this.DataGridView != null)
                    this.DataGridView.InvalidateCell(this);
            }
        }

        #endregion
    }
}
