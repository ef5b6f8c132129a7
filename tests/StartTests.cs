/*
 * Checks the program's first start and a restart. The first start must show the window and record
 * registration. A restart must put the window where it closed, and declining registration must set
 * the program to close itself. Registration is read from the current user's registry. The second
 * test starts a fresh window and puts the shared one back afterwards, so other tests keep using
 * it.
 */
using System.ComponentModel;
using System.Drawing;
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
			// True only when the key exists and IsRegistered reads as true.ToString(); a missing
			// key or value counts as not registered.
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
		public void TheWindowStartsWhereItClosedAndDecliningRegistrationClosesTheProgram()
		{
			// A private static flag, read and reset by reflection, that is true once declining
			// registration has set the program to close.
			FieldInfo autoClose = typeof(VisualModel).GetField("gAutoClose", Ui.Any);
			VisualModel running = Ui.Window;
			Ui.FirstRun();
			// Closing, on a project without changes (so nothing is asked), saves the window's size and
			// place, and the next start puts its window there.
			Ui.Open(Data.Project(Data.ProjectFolder()));
			Rectangle place = new Rectangle(20, 10, 1200, 700);
			// The bounds set here are what OnClosing saves, and the restarted window must come
			// back with them.
			Ui.Run(() => { running.Hide(); running.Bounds = place; Ui.Call(running, "OnClosing", new CancelEventArgs()); });
			bool asked = false;
			Ui.Answer<Disclaimer>(d => Ui.Click(d, "ctlOK"));
			Ui.Answer<Registration>(r => { asked = true; Ui.Click(r, "btnCancel"); });
			Ui.Start();
			Ui.WaitFor(() => asked && VisualModel.MainWnd != null && (bool)autoClose.GetValue(null));
			Assert.False(Registered());
			Ui.Run(() =>
			{
				VisualModel restarted = VisualModel.MainWnd;
				Assert.Equal(place, restarted.Bounds);
				// The pane must reach the client area's right and bottom edges.
				Assert.Equal(restarted.ClientSize, new Size(restarted.Pane.Right, restarted.Pane.Bottom));
				restarted.Dispose();
			});
			// The flag is cleared and the first window is made MainWnd and shown again, so later
			// tests find the window they expect.
			autoClose.SetValue(null, false);
			VisualModel.MainWnd = running;
			Ui.Run(() => running.Show());
		}
	}
}
