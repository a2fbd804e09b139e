using System;
using System.Linq;
using System.Windows.Forms;

namespace Tests
{
	/// <summary>
	/// Shows forms under Xvfb and finds their controls by name.
	/// </summary>
	static class Ui
	{
		public static void ShowAndWait(Form form)
		{
			bool shown = false;
			form.Shown += delegate { shown = true; };
			form.Show();
			Pump(() => shown, 10000);
		}

		public static bool Pump(Func<bool> done, int ms)
		{
			DateTime end = DateTime.Now.AddMilliseconds(ms);
			while (!done())
			{
				if (DateTime.Now > end)
				{
					return false;
				}
				QueueContext queue = System.Threading.SynchronizationContext.Current as QueueContext;
				if (queue != null)
				{
					queue.Run(10);
				}
				else
				{
					Application.DoEvents();
					System.Threading.Thread.Sleep(10);
				}
			}
			return true;
		}

		/// <summary>A text of the program's resource file.</summary>
		public static string Res(string key)
		{
			return OMRON.ResMng.Resource.GetString(key);
		}

		/// <summary>The control of that name under root.</summary>
		public static T Find<T>(Control root, string name) where T : Control
		{
			return (T)root.Controls.Find(name, true).Single();
		}

		/// <summary>The page the wizard shows.</summary>
		public static ExCtrls.WizardControl Shown(ExCtrls.WizardForm form)
		{
			return form.Pages.Cast<ExCtrls.WizardControl>().Single(p => p.Visible);
		}

		/// <summary>Calls a private method of the program.</summary>
		public static object Call(object target, string name, params object[] args)
		{
			System.Reflection.MethodInfo m = target.GetType().GetMethods(System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)
				.Single(x => x.Name == name && x.GetParameters().Select(p => p.ParameterType).SequenceEqual(args.Select(a => a.GetType())));
			return m.Invoke(target, args);
		}

		/// <summary>Types a path into a file dialog's file name box and clicks its Open button.</summary>
		public static bool ChooseFile(Form dialog, string path)
		{
			ComboBox name = dialog.Controls.OfType<ComboBox>().Single(c => c.DropDownStyle == ComboBoxStyle.DropDown);
			name.Text = path;
			dialog.Controls.OfType<Button>().Single(b => b.Text == "Open").PerformClick();
			return false;
		}

		public static Button Button(Control root, string name)
		{
			return (Button)root.Controls.Find(name, true).First();
		}
	}
}
