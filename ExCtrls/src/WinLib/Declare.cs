/*
 * Declares a callback delegate that takes a window handle and an int parameter and returns an int.
 */
using System;

namespace WinLib
{
	internal delegate int CallbackWNDENUMPROC(IntPtr hwnd, int lParam);
}
