using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;

namespace Keymap.Tests
{
	/// <summary>
	/// Drives the program's forms as a user would: dialogs are handled from a timer of the modal
	/// loop that shows them; private members are reached by reflection.
	/// </summary>
	static class Gui
	{
		const BindingFlags Members = BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance;

		/// <summary>
		/// Runs act on the first shown form that matches, once.
		/// </summary>
		public static Timer When(Func<Form, bool> match, Action<Form> act)
		{
			Timer timer = new Timer { Interval = 50 };
			timer.Tick += (sender, e) =>
			{
				Form form = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Visible && match(f));
				if (form != null)
				{
					timer.Stop();
					act(form);
				}
			};
			timer.Start();
			return timer;
		}

		public static Timer When<T>(Action<T> act) where T : Form
		{
			return When(f => f is T, f => act((T) f));
		}

		public static T Get<T>(object o, string field)
		{
			return (T) o.GetType().GetField(field, Members).GetValue(o);
		}

		public static object Call(object o, string method, params object[] args)
		{
			return o.GetType().GetMethod(method, Members).Invoke(o, args);
		}

		/// <summary>
		/// Calls a menu handler of the form, as a click on that menu item does.
		/// </summary>
		public static void Menu(Form form, string handler)
		{
			Call(form, handler, form, EventArgs.Empty);
		}

		public static void Click(Form form, string button)
		{
			Get<Button>(form, button).PerformClick();
		}

		public static IEnumerable<Control> Controls(Control parent)
		{
			foreach (Control control in parent.Controls)
			{
				yield return control;
				foreach (Control child in Controls(control))
				{
					yield return child;
				}
			}
		}
	}
}
