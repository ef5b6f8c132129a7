using System.Reflection;
using Microsoft.Win32;
using PRITAVIO.Dialogs;
using Xunit;

namespace PRITAVIO.Tests
{
	public class StartTests
	{
		static bool Registered()
		{
			RegistryKey key = Registry.CurrentUser.OpenSubKey("Software\\QUADERIO\\MCAS");
			return key != null && true.ToString() == (key.GetValue("IsRegistered") ?? "").ToString();
		}

		[Fact]
		public void FirstStartShowsDisclaimerThenRegistrationThenTheWindow()
		{
			VisualModel window = Ui.Window;
			Assert.True(Ui.Run(() => window.Visible));
			Assert.True(Registered());
		}

		[Fact]
		public void DecliningRegistrationClosesTheProgramAndAsksAgainNextTime()
		{
			FieldInfo autoClose = typeof(VisualModel).GetField("gAutoClose", Ui.Any);
			VisualModel running = VisualModel.MainWnd;
			Ui.Run(() => { if (running != null) running.Hide(); });
			Ui.FirstRun();
			bool asked = false;
			Ui.Answer<Disclaimer>(d => Ui.Click(d, "ctlOK"));
			Ui.Answer<Registration>(r => { asked = true; Ui.Click(r, "btnCancel"); });
			Ui.Start();
			Ui.WaitFor(() => asked && VisualModel.MainWnd != null && (bool)autoClose.GetValue(null));
			Assert.False(Registered());
			Ui.Run(() => VisualModel.MainWnd.Dispose());
			autoClose.SetValue(null, false);
			VisualModel.MainWnd = running;
			Ui.Run(() => { if (running != null) running.Show(); });
		}
	}
}
