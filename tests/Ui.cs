using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Win32;
using PRITAVIO.Dialogs;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace PRITAVIO.Tests
{
	/// <summary>
	/// Runs the program's window code on one thread with a message loop, starts the program through
	/// its Main as a user would, and answers the dialogs it opens as they appear.
	/// </summary>
	public static class Ui
	{
		static Control s_Marshal;
		static readonly List<Func<Form, bool>> s_Answers = new List<Func<Form, bool>>();
		static VisualModel s_Window;

		static Ui()
		{
			ManualResetEvent ready = new ManualResetEvent(false);
			Control marshal = null;
			Thread thread = new Thread(() =>
			{
				marshal = new Control();
				marshal.CreateControl();
				System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer();
				timer.Interval = 50;
				timer.Tick += (s, e) => AnswerOpenForms();
				timer.Start();
				ready.Set();
				Application.Run();
			});
			thread.SetApartmentState(ApartmentState.STA);
			thread.IsBackground = true;
			thread.Start();
			ready.WaitOne();
			s_Marshal = marshal;
		}

		/// <summary>Runs the action on the window thread and waits for it.</summary>
		public static void Run(Action action)
		{
			Exception error = null;
			s_Marshal.Invoke((MethodInvoker)delegate
			{
				try { action(); }
				catch (Exception e) { error = e; }
			});
			if (error != null)
				ExceptionDispatchInfo.Capture(error).Throw();
		}

		public static T Run<T>(Func<T> f)
		{
			T result = default(T);
			Run(() => { result = f(); });
			return result;
		}

		/// <summary>The next visible form of type T is handed to answer, which fills it in and closes it.</summary>
		public static void Answer<T>(Action<T> answer) where T : Form
		{
			lock (s_Answers)
				s_Answers.Add(f =>
				{
					T form = f as T;
					if (form == null || !form.Visible)
						return false;
					answer(form);
					return true;
				});
		}

		/// <summary>Closes the next message box with the given result and hands its text to seen.</summary>
		public static void AnswerMessage(DialogResult result, Action<string> seen = null)
		{
			lock (s_Answers)
				s_Answers.Add(f =>
				{
					if (f.GetType().Name != "MessageBoxForm" || !f.Visible)
						return false;
					FieldInfo text = f.GetType().GetField("msgbox_text", BindingFlags.Instance | BindingFlags.NonPublic);
					if (seen != null)
						seen(text != null ? (string)text.GetValue(f) : f.Text);
					f.DialogResult = result;
					return true;
				});
		}

		public static int PendingAnswers
		{
			get { lock (s_Answers) return s_Answers.Count; }
		}

		static void AnswerOpenForms()
		{
			foreach (Form form in Application.OpenForms.Cast<Form>().ToList())
			{
				Func<Form, bool> match;
				lock (s_Answers)
					match = s_Answers.FirstOrDefault(a => a(form));
				if (match != null)
					lock (s_Answers)
						s_Answers.Remove(match);
			}
		}

		/// <summary>Waits, letting the window thread work, until the condition holds.</summary>
		public static void WaitFor(Func<bool> condition, int seconds = 30)
		{
			DateTime end = DateTime.Now.AddSeconds(seconds);
			while (!Run(condition))
			{
				if (DateTime.Now > end)
					throw new TimeoutException("The program did not get there in time.");
				Thread.Sleep(50);
			}
		}

		public static Control Find(Control parent, string name)
		{
			return parent.Controls.Find(name, true).First();
		}

		public static void Click(Control parent, string name)
		{
			((Button)Find(parent, name)).PerformClick();
		}

		public static void Menu(Form form, params string[] path)
		{
			Menu items = form.Menu;
			MenuItem item = null;
			foreach (string text in path)
			{
				item = items.MenuItems.Cast<MenuItem>().First(m => m.Text.Replace("&", "") == text);
				items = item;
			}
			item.PerformClick();
		}

		/// <summary>
		/// Clears what the program keeps of earlier runs, so that it starts as on a new machine:
		/// the disclaimer and the registration prompt come up again.
		/// </summary>
		public static void FirstRun()
		{
			Registry.CurrentUser.DeleteSubKeyTree("Software\\QUADERIO", false);
		}

		/// <summary>Starts the program through Main with args; the dialogs it opens must be answered first.</summary>
		public static void Start(params string[] args)
		{
			VisualModel.MainWnd = null;
			MethodInfo main = typeof(VisualModel).GetMethod("Main", BindingFlags.Static | BindingFlags.NonPublic);
			s_Marshal.BeginInvoke((MethodInvoker)delegate { main.Invoke(null, new object[] { args }); });
		}

		/// <summary>The running main window, started behind the disclaimer and the registration prompt.</summary>
		public static VisualModel Window
		{
			get
			{
				if (s_Window == null || s_Window.IsDisposed)
				{
					FirstRun();
					Answer<Disclaimer>(d => Click(d, "ctlOK"));
					Answer<Registration>(Register);
					Start();
					WaitFor(() => VisualModel.MainWnd != null && VisualModel.MainWnd.Visible && PendingAnswers == 0 &&
						!Application.OpenForms.Cast<Form>().Any(f => f.Modal));
					s_Window = VisualModel.MainWnd;
				}
				return s_Window;
			}
		}

		public static void Register(Registration dlg)
		{
			Find(dlg, "txtName").Text = "Test User";
			Find(dlg, "txtEmail").Text = "test@localhost";
			Click(dlg, "btnRegister");
		}

		/// <summary>A new empty folder under the temporary folder.</summary>
		public static string TempFolder()
		{
			string path = Path.Combine(Path.GetTempPath(), "pritavio-tests", Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(path);
			return path;
		}
	}
}
