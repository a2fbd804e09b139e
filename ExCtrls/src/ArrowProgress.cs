/*
 * Draws a horizontal arrow-shaped progress bar. The Value and Orient setters clamp or store their
 * input and then invalidate the control. On every paint, OnPaint rebuilds a seven-point arrow
 * polygon from the client size and fills it white. It then refills, under a clip, only the part
 * that the progress covers, and finally outlines the whole arrow.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace ExCtrls
{
	/// <summary>
	/// 転送元から転送先への矢印で進捗（0～100）を表示するコントロールです。
	/// </summary>
	public class ArrowProgress : Control
	{
		private int m_Value;
		private EArrowOrient m_Orient;

		public ArrowProgress()
		{
			// UserPaint with double buffering lets OnPaint draw everything without flicker, and
			// ResizeRedraw makes the arrow reshape whenever the control's size changes.
			this.SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer | ControlStyles.ResizeRedraw | ControlStyles.UserPaint, true);
			this.Size = new Size(244, 46);
		}

		/// <summary>
		/// 進捗値（0～100）
		/// </summary>
		[Category("ArrowProgress"), DefaultValue(0)]
		public int Value
		{
			get { return m_Value; }
			set
			{
				// Clamps the value to 0..100, so 150 stores 100 and -5 stores 0; OnPaint relies on
				// this range when it works out the fill width.
				m_Value = Math.Max(0, Math.Min(100, value));
				this.Invalidate();
			}
		}

		/// <summary>
		/// 矢印の向き
		/// </summary>
		[Category("ArrowProgress"), DefaultValue(EArrowOrient.Right)]
		public EArrowOrient Orient
		{
			get { return m_Orient; }
			set
			{
				m_Orient = value;
				this.Invalidate();
			}
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			base.OnPaint(e);
			Rectangle rc = this.ClientRectangle;
			// Below 2 px in either direction the polygon would collapse, so nothing is drawn at
			// all.
			if (rc.Width < 2 || rc.Height < 2)
			{
				return;
			}
			// 右向きの矢印を作り、左向きのときは左右を反転する
			int head = Math.Min(rc.Height, rc.Width / 2);
			// The shaft reaches a quarter of the height above and below the middle. Example at
			// 244x46: head = min(46, 122) = 46, shaft = 11, mid = 23, so the shaft spans y 12..34
			// and the tip sits at x 243.
			int shaft = rc.Height / 4;
			int right = rc.Width - 1;
			int mid = rc.Height / 2;
			Point[] pts = new Point[] {
				new Point(0, mid - shaft),
				new Point(right - head, mid - shaft),
				new Point(right - head, 0),
				new Point(right, mid),
				new Point(right - head, rc.Height - 1),
				new Point(right - head, mid + shaft),
				new Point(0, mid + shaft),
			};
			if (m_Orient == EArrowOrient.Left)
			{
				for (int i = 0; i < pts.Length; i++)
				{
					// Mirrors each point around x = right, so the tip moves to x 0 and the shaft's
					// base moves to the right edge.
					pts[i].X = right - pts[i].X;
				}
			}
			using (GraphicsPath path = new GraphicsPath())
			{
				path.AddPolygon(pts);
				e.Graphics.SmoothingMode = SmoothingMode.AntiAlias;
				e.Graphics.FillPath(Brushes.White, path);
				// 矢印の根元から進捗の割合だけ塗る
				int filled = rc.Width * m_Value / 100;
				// The fill always grows from the base of the arrow. Example: width 244 at value 50
				// gives filled = 122; facing left that is x 122..244, and facing right it is x
				// 0..122.
				Rectangle fill = (m_Orient == EArrowOrient.Left)
					? new Rectangle(rc.Width - filled, 0, filled, rc.Height)
					: new Rectangle(0, 0, filled, rc.Height);
				// The clip is restored before the outline is drawn, so the navy border covers the
				// whole arrow and not just the filled part.
				Region old = e.Graphics.Clip;
				e.Graphics.SetClip(fill);
				e.Graphics.FillPath(Brushes.RoyalBlue, path);
				e.Graphics.Clip = old;
				e.Graphics.DrawPath(Pens.Navy, path);
			}
		}
	}
}
