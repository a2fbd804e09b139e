/*
 * Runs the initialize screen from the menu with the chosen items ticked. Initialize always presses
 * Next, and it confirms with Yes only when the confirm page comes up. Ticking nothing keeps the
 * select page and shows an error. Results are checked through the bench's unit memory, its request
 * log and the messages shown.
 */
using System.Linq;
using System.Windows.Forms;
using OMRON;
using Xunit;
using Xunit.Abstractions;

namespace Tests
{
	/// <summary>Initialize of the D2 settings and of the M2 data and settings.</summary>
	[Collection("UI")]
	public class InitializeTest
	{
		private readonly ITestOutputHelper m_Log;

		public InitializeTest(ITestOutputHelper log)
		{
			m_Log = log;
		}

		/// <summary>Menu → items ticked → Next → Yes → Next.</summary>
		private static void Initialize(MaintWizardForm form, bool item1, bool item2)
		{
			form.Pages.OfType<MainMenuPage>().Single().btnMenu5.PerformClick();
			InitializePage page = (InitializePage)Ui.Shown(form);
			Ui.Find<CheckBox>(page, "chkItem1").Checked = item1;
			Ui.Find<CheckBox>(page, "chkItem2").Checked = item2;
			Ui.Button(form, "btnNext").PerformClick();
			// The confirm page appears only when at least one item is ticked.
			if (page.DispNo == (int)EDispNo.InitializeConfirm)
			{
				Ui.Find<RadioButton>(page, "rbYes").Checked = true;
				Ui.Button(form, "btnNext").PerformClick();
			}
		}

		[Fact]
		public void D2SettingsGoBackToTheUnitsInitialOnes()
		{
			using (Bench bench = new Bench(m_Log))
			using (MaintWizardForm form = new MaintWizardForm())
			{
				Ui.ShowAndWait(form);
				ConnectTest.ConnectFromMenu(form, EUnitType.D2, bench.D2.PortName);
				Initialize(form, false, false);
				Assert.Equal(ResMng.Resource.GetString("MSG_Init_SelectError"), bench.Messages.Last());
				Assert.Equal((int)EDispNo.InitializeSelect, Ui.Shown(form).DispNo);
				Ui.Button(form, "btnPrev").PerformClick();

				// Changes a settings byte so that the initialize has something to undo.
				bench.D2.Settings[0] = 3;
				Initialize(form, true, false);
				Assert.True(Ui.Pump(() => Ui.Shown(form) is MainMenuPage && form.Enabled, 10000));
				Assert.Contains(ResMng.Resource.GetString("MSG_D2_Init_Complete"), bench.Messages);
				Assert.Equal(Stubs.D2Unit.InitialSettings(), bench.D2.Settings);
				// The initial settings go out in exactly one 0x38 request.
				Assert.Single(bench.Requests, r => r.Contains("request 0x38"));
			}
		}

		[Fact]
		public void M2DataThenSettingsOnceAndLaterTheSettingsAlone()
		{
			using (Bench bench = new Bench(m_Log, d2: false, m2: true))
			using (MaintWizardForm form = new MaintWizardForm())
			{
				Ui.ShowAndWait(form);
				ConnectTest.ConnectFromMenu(form, EUnitType.M2, bench.M2.PortName);
				Initialize(form, true, true);
				Assert.True(Ui.Pump(() => Ui.Shown(form) is MainMenuPage && form.Enabled, 60000));
				InitializePage page = form.Pages.OfType<InitializePage>().Single();
				// The completion message joins the labels of both items with an ideographic comma.
				string both = Ui.Find<CheckBox>(page, "chkItem1").Text + "、" + Ui.Find<CheckBox>(page, "chkItem2").Text;
				Assert.Contains(string.Format(ResMng.Resource.GetString("MSG_M2_Init_Complete"), both), bench.Messages);
				// The data requests come first, then the settings ones, each once.
				Assert.Equal(new[] { "3005 0600", "3005 0700", "3006 22", "3006 20", "3006 21", "3005 0500" },
					bench.Requests.Where(r => r.Contains("request 300")).Select(r => r.Substring(r.IndexOf("request ") + 8)));

				Initialize(form, false, true);
				Assert.True(Ui.Pump(() => Ui.Shown(form) is MainMenuPage && form.Enabled, 30000));
				// Waits a further 4000 so that any late request is logged before counting.
				Ui.Pump(() => false, 4000);
				// The first run sent 3005 0500 once, and the settings-alone run adds exactly one
				// more.
				Assert.Equal(2, bench.Requests.Count(r => r.Contains("request 3005 0500")));
			}
		}
	}
}
