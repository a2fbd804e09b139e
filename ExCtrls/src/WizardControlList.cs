/*
 * An ArrayList of wizard pages whose indexer casts with "as", so an item that is not a
 * WizardControl reads as null.
 */
using System.Collections;

namespace ExCtrls
{
	/// <summary>
	/// Wizardのページリストクラスです.
	/// </summary>
	public class WizardControlList : ArrayList
	{
		public WizardControlList()
		{
		}

		public new ExCtrls.WizardControl this[int index]
		{
			get
			{
				return base[index] as WizardControl;
			}
		}
	}
}
