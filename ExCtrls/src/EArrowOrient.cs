/*
 * Defines two arrow orientations; Right is zero, so it is the default value.
 */
using System.Windows.Forms;
using System.Drawing.Drawing2D;

namespace ExCtrls
{
	public enum EArrowOrient
	{
		Left = 1,
		Right = 0,
	}
}
