/*
 * The base class for wizard pages, which report to the hosting wizard through the Notify delegate.
 * Show records the screen number, shows the control, then asks for both button texts to be
 * reloaded and both buttons to be enabled. Derived pages override IsDisplay, the text properties
 * and the click handlers. OnNotify drops all notices when no handler is set.
 */
using System;
using System.Windows.Forms;

namespace ExCtrls
{
	/// <summary>
	/// ウィザードの各ページの基底クラスです。
	/// </summary>
	public class WizardControl : UserControl
	{
		/// <summary>
		/// ページからウィザードへの通知の種類です。
		/// </summary>
		public enum ENotifyType
		{
			DisplayChange,
			PrevBtnTextChange,
			NextBtnTextChange,
			PrevBtnEnableChange,
			NextBtnEnableChange,
			NotifyCommand,
			// 両ボタンのテキストを読み直す
			UPDATE_BUTTON_STATE,
			// ウィザードに対応する処理のない通知
			UPDATE_TITLE,
			ENotifyProgress,
			LedConnect,
		}

		/// <summary>
		/// obj carries the notice's argument: null for text changes, true for enable changes, and a
		/// screen number for DisplayChange in the derived pages.
		/// </summary>
		public delegate void NotifyEventHandler(object sender, ENotifyType type, object obj);

		/// <summary>
		/// ウィザードが登録する通知先です。派生ページからも直接呼び出されます。
		/// </summary>
		public NotifyEventHandler Notify;

		private object m_Data;
		private int m_DispNo;

		public WizardControl()
		{
			this.Name = "WizardControl";
			this.Size = new System.Drawing.Size(632, 386);
		}

		public object Data
		{
			get { return m_Data; }
			set { m_Data = value; }
		}

		public int DispNo
		{
			get { return m_DispNo; }
			set { m_DispNo = value; }
		}

		/// <summary>
		/// 画面切り替え時の有効範囲チェック
		/// </summary>
		public virtual bool IsDisplay(int no)
		{
			// The base class returns false, so a page that does not override this is never chosen
			// for any screen number.
			return false;
		}

		/// <summary>
		/// 画面を表示し、ウィザードのボタンにこのページのテキストを表示させ、使用可能にします。
		/// </summary>
		public virtual void Show(int no)
		{
			m_DispNo = no;
			base.Show();
			// The page is shown before the notices go out, and the texts are requested before the
			// buttons are enabled.
			OnNotify(this, ENotifyType.PrevBtnTextChange, null);
			OnNotify(this, ENotifyType.NextBtnTextChange, null);
			OnNotify(this, ENotifyType.PrevBtnEnableChange, true);
			OnNotify(this, ENotifyType.NextBtnEnableChange, true);
		}

		public virtual string TitleText
		{
			get { return ""; }
		}

		public virtual string PrevBtnText
		{
			get { return null; }
		}

		public virtual string NextBtnText
		{
			get { return null; }
		}

		public virtual void PrevBtnClick()
		{
		}

		public virtual void NextBtnClick()
		{
		}

		/// <summary>
		/// 表示の更新
		/// </summary>
		public virtual void UpdateDisplay()
		{
		}

		protected void OnNotify(object sender, ENotifyType type, object obj)
		{
			// The delegate is copied into a local first, so the null check and the calls all use
			// the same handler.
			NotifyEventHandler handler = Notify;
			if (handler == null)
			{
				return;
			}
			if (type == ENotifyType.UPDATE_BUTTON_STATE)
			{
				// The obj argument is dropped, and the single notice is replaced by the two
				// text-change notices.
				handler(sender, ENotifyType.PrevBtnTextChange, null);
				handler(sender, ENotifyType.NextBtnTextChange, null);
				return;
			}
			handler(sender, type, obj);
		}
	}
}
