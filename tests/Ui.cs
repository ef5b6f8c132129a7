using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Win32;
using PRITAVIO.Dialogs;
using Xunit;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace PRITAVIO.Tests
{
	/// <summary>
	/// Runs the program's window code on one thread with a message loop, starts the program through
	/// its Main as a user would, and answers the dialogs it opens as they appear.
	/// </summary>
	public static class Ui
	{
		/// <summary>Members of any access, instance or static, declared on the type itself.</summary>
		public const BindingFlags Any = BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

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
					FieldInfo text = f.GetType().GetField("msgbox_text", Any);
					if (seen != null)
						seen(text != null ? (string)text.GetValue(f) : f.Text);
					f.DialogResult = result;
					return true;
				});
		}

		/// <summary>Answers the next common dialog (file, print, page setup): fill sets it up, then button is pressed.</summary>
		public static void AnswerCommonDialog(string button, Action<CommonDialog> fill)
		{
			lock (s_Answers)
				s_Answers.Add(f =>
				{
					if (f.GetType().Name != "DialogForm" || !f.Visible)
						return false;
					CommonDialog dialog = (CommonDialog)Get(f, "owner");
					fill(dialog);
					((Button)Get(dialog, button)).PerformClick();
					return true;
				});
		}

		/// <summary>Answers the next file dialog with a path, as a user typing it and pressing Open or Save.</summary>
		public static void AnswerFileDialog(string path)
		{
			AnswerCommonDialog("openSaveButton", d => ((ComboBox)Get(d, "fileNameComboBox")).Text = path);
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

		/// <summary>The value of the field or property of o of that name, of any access, on its type or a base type.</summary>
		public static object Get(object o, string name)
		{
			for (Type t = o.GetType(); t != null; t = t.BaseType)
			{
				FieldInfo f = t.GetField(name, Any);
				if (f != null)
					return f.GetValue(o);
				PropertyInfo p = t.GetProperty(name, Any);
				if (p != null)
					return p.GetValue(o);
			}
			throw new MissingMemberException(o.GetType().Name, name);
		}

		/// <summary>Calls the method of that name of o that takes args, of any access; throws what the method throws.</summary>
		public static object Call(object o, string name, params object[] args)
		{
			for (Type t = o.GetType(); t != null; t = t.BaseType)
			{
				MethodInfo m = t.GetMethod(name, Any, null, args.Select(a => a.GetType()).ToArray(), null);
				if (m == null)
					continue;
				try { return m.Invoke(o, args); }
				catch (TargetInvocationException e) { ExceptionDispatchInfo.Capture(e.InnerException).Throw(); }
			}
			throw new MissingMethodException(o.GetType().Name, name);
		}

		/// <summary>Raises the mouse handler (OnMouseDown, OnMouseMove...) of the control with the left button at (x, y).</summary>
		public static void Mouse(object control, string handler, int x, int y)
		{
			Call(control, handler, new MouseEventArgs(MouseButtons.Left, 1, x, y, 0));
		}

		/// <summary>Opens a project as File > Open does once its file is chosen.</summary>
		public static void Open(string mcas)
		{
			VisualModel window = Window;
			Assert.True(Run(() => (bool)Call(window, "OpenFile", mcas)));
		}

		/// <summary>Drops what a popup or toolbar button drags at a point of the pane; returns the layer the drop selected.</summary>
		public static DataLayerItem Drop(object item, Point at)
		{
			return Run(() =>
			{
				Point screen = Window.Pane.PointToScreen(at);
				Call(Window.Pane, "OnDragDrop", new DragEventArgs(new DataObject(item), 0, screen.X, screen.Y, DragDropEffects.Copy, DragDropEffects.Copy));
				return Window.Pane.SingleSelectedLayer;
			});
		}

		/// <summary>Selects the layers on the pane, as a click on the first and shift-clicks on the others do.</summary>
		public static void Select(params DataLayerItem[] layers)
		{
			Run(() =>
			{
				Call(Window.Pane, "SetSelectedLayer", layers[0]);
				foreach (DataLayerItem layer in layers.Skip(1))
					Call(Window.Pane, "ToggleSelection", layer);
			});
		}

		/// <summary>
		/// Clicks the item of the pane's context menu (shown by a right click on a layer) for the selected layers.
		/// Posted, the click runs after this returns, so that what it opens (a message box) can't hold the test up.
		/// </summary>
		public static void LayerMenu(string text, bool posted = false)
		{
			Run(() =>
			{
				MenuItem item = ((ContextMenu)Get(Window.Pane, "ctlItemContextMenu")).MenuItems.Cast<MenuItem>().First(m => m.Text == text);
				if (posted)
					Window.Pane.BeginInvoke((MethodInvoker)item.PerformClick);
				else
					item.PerformClick();
			});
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
			MethodInfo main = typeof(VisualModel).GetMethod("Main", Any);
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
