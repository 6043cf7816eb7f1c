/*
 * Keeps a form's position, size and maximized state across runs, stored as one comma-separated
 * string in an application settings entry or a registry value depending on the Create overload
 * used. Attaching a form hooks its Load, Closed, LocationChanged and SizeChanged events plus the
 * system display-change event. Load restores the bounds, moves and resizes record the last normal
 * bounds, and closing saves and then detaches. Bounds are pulled back onto a screen's working area
 * when restored and when display settings change. Minimizing can hide the form and raises
 * Minimized.
 */
using Microsoft.Win32;
using System;
using System.Configuration;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.Text;
using System.Windows.Forms;

namespace Solveto.Windows.Forms
{
	/// <summary>
	/// Class desinged to control the persistent state (position, size) of a form.
	/// </summary>
	/// <remarks>For cleanup Form must be closed or Dispose called manually.  The Form could also be left do be garbage collected.</remarks>
	public abstract class FormState : IDisposable
	{
		/// <summary>
		/// Stores the string under a settings key, named "FormState" when the given name is null or
		/// empty.
		/// </summary>
		private class SettingsFormState : FormState
		{
			private readonly SettingsBase _Settings;
			private readonly String _SettingsKeyName;

			public SettingsFormState(Form form, SettingsBase settings, String keyName)
				: base(form)
			{
				Logging.ValidateArgumentIsNotNull(settings, @"settings");
				_Settings = settings;
				_SettingsKeyName = (!String.IsNullOrEmpty(keyName) ? keyName : "FormState");
			}
			public SettingsBase Settings
			{
				get { return _Settings; }
			}
			public String SettingsKeyName
			{
				get { return _SettingsKeyName; }
			}
			protected override String LoadValue()
			{
				// A missing entry gives null, and a non-string value is asserted and also returned
				// as null. Either way the Value setter then fails on the null, and Load returns
				// false.
				object o = _Settings[_SettingsKeyName];
				if (o == null)
					return null;
				Logging.Assert(o is String, @"Settings[{0}]={1}", _SettingsKeyName, o);
				return o as String;
			}
			protected override void SaveValue(string value)
			{
				_Settings[_SettingsKeyName] = value;
			}
		}
		/// <summary>
		/// Stores the string as a named value under the given registry key, named "Position" when
		/// the name is null or empty.
		/// </summary>
		private class RegistryFormState : FormState
		{
			private readonly RegistryKey _RegistryKey;
			private readonly string _RegistryKeyName;

			public RegistryFormState(Form form, RegistryKey key, string keyName)
				: base(form)
			{
				Logging.ValidateArgumentIsNotNull(key, "key");
				_RegistryKey = key;
				_RegistryKeyName = (!String.IsNullOrEmpty(keyName) ? keyName : "Position");
			}

			public RegistryKey RegistryKey
			{
				get { return _RegistryKey; }
			}
			public String RegistryKeyName
			{
				get { return _RegistryKeyName; }
			}
			protected override string LoadValue()
			{
				// A missing value gives null, and a non-string value throws InvalidCastException.
				// Load catches both cases and returns false.
				return (string) RegistryKey.GetValue(RegistryKeyName);
			}
			protected override void SaveValue(String value)
			{
				RegistryKey.SetValue(RegistryKeyName, value);
			}
		}

		#region Fields

		private Form _form;
		/// <summary>
		/// When set, minimizing also hides the form, and RestoreFromMinimized makes it visible
		/// again.
		/// </summary>
		public bool HideWhenMinimized;
		/// <summary>
		/// Holds the location and size the form had the last time it was seen in Normal state.
		/// These bounds, not the maximized ones, are what gets saved.
		/// </summary>
		private Rectangle LastNormalClientRectangle;
		/// <summary>
		/// Holds the state seen at the previous move or resize and is used to notice a state
		/// change. It starts as Normal, the enum default, so a form first seen minimized also
		/// counts as a change.
		/// </summary>
		private FormWindowState LastWindowState;
		/// <summary>
		/// Holds Normal or Maximized, whichever was seen last before minimizing. It starts as
		/// Normal.
		/// </summary>
		private FormWindowState LastWindowStateBeforeMinimize;

		#endregion

		#region Methods

		protected FormState(Form form)
		{
			Form = form;
		}

		#region Abstract

		protected abstract string LoadValue();
		protected abstract void SaveValue(string value);

		#endregion

		public static FormState Create(Form form, RegistryKey key, string keyName)
		{
			return new RegistryFormState(form, key, keyName);
		}

		public static FormState Create(Form form, SettingsBase settings, String keyName)
		{
			return new SettingsFormState(form, settings, keyName);
		}

		#endregion

		#region Implementation

		#region IDisposable

		public void Dispose()
		{
			// Only detaches from the form and from the static display event, which would otherwise
			// keep this object reachable. Nothing is saved here.
			Form = null;
		}

		#endregion

		private Form Form
		{
			get { return _form; }
			set
			{
				// unhook previous handlers
				if (Form != null)
				{
					Form.Load -= OnFormLoad;
					Form.Closed -= OnFormClosed;
					Form.LocationChanged -= OnClientRectangleChanged;
					Form.SizeChanged -= OnClientRectangleChanged;
					SystemEvents.DisplaySettingsChanged -= OnDisplaySettingsChanged;
				}
				_form = value;
				// hook handlers for new value
				if (value != null)
				{
					Form.Load += OnFormLoad;
					Form.Closed += OnFormClosed;
					Form.LocationChanged += OnClientRectangleChanged;
					Form.SizeChanged += OnClientRectangleChanged;
					SystemEvents.DisplaySettingsChanged += OnDisplaySettingsChanged;
				}
			}
		}

		private void OnFormLoad(object sender, EventArgs e)
		{
			Logging.Assert(Form == (Form) sender, @"sender={0}", sender);
			Load();
		}

		private void OnFormClosed(object sender, EventArgs e)
		{
			Logging.Assert(Form == (Form) sender, @"sender={0}", sender);
			// Save runs before Dispose because it reads the form through the Form property, which
			// Dispose clears.
			Save();
			Dispose();
		}

		private void OnClientRectangleChanged(object sender, EventArgs e)
		{
			Logging.Assert(Form == (Form) sender, @"sender={0}", sender);
			SaveStates();
		}

		private void OnDisplaySettingsChanged(object sender, EventArgs e)
		{
			// After Dispose no form is attached, so there is nothing to move.
			if (Form == null)
				return; // don't fail
			EnsureInScreen();
		}

		private void SaveStates()
		{
			Form form = Form;
			// Bounds are recorded only in Normal state, so moving or resizing a maximized or
			// minimized form keeps the previous restore bounds.
			switch (form.WindowState)
			{
				case FormWindowState.Normal:
					LastNormalClientRectangle = new Rectangle(form.Location, form.Size);
					LastWindowStateBeforeMinimize = form.WindowState;
					break;
				case FormWindowState.Maximized:
					LastWindowStateBeforeMinimize = form.WindowState;
					break;
			}
			// The change handler runs before LastWindowState is updated.
			if (form.WindowState != LastWindowState)
			{
				OnFormStateChanged();
				LastWindowState = form.WindowState;
			}
		}

		private void OnFormStateChanged()
		{
			Form form = Form;
			switch (form.WindowState)
			{
				case FormWindowState.Minimized:
					// The form is hidden before Minimized is raised, so handlers already see it
					// invisible.
					if (HideWhenMinimized)
					{
						Form.Visible = false;
					}
					if (Minimized != null)
						Minimized(this, EventArgs.Empty);
					break;
			}
		}

		#region Events

		public event EventHandler Minimized;

		#endregion

		public void RestoreFromMinimized()
		{
			// Does nothing unless the form is minimized. It first shows the form, in case
			// HideWhenMinimized hid it, then returns it to the pre-minimize state. EnsureInScreen
			// acts only when that state is Normal.
			if (Form.WindowState == FormWindowState.Minimized)
			{
				Form.Visible = true;
				Form.WindowState = LastWindowStateBeforeMinimize;
				EnsureInScreen();
			}
		}

		public void Activate()
		{
			RestoreFromMinimized();
			// A hidden form is shown rather than activated.
			if (Form.Visible)
				Form.Activate();
			else
				Form.Show();
		}

		public bool Load()
		{
			try
			{
				// Any failure is swallowed and reported as false, including a missing value or a
				// bad number. An unknown state name fails only after the bounds have been applied,
				// so the form moves but is not maximized.
				Value = LoadValue();
				return true;
			}
			catch
			{
			}
			return false;
		}

		public void Save()
		{
			// Refreshes the recorded bounds from the form before the string is built.
			SaveStates();
			SaveValue(Value);
		}

		public String Value
		{
			get
			{
				// The getter reads the form's state, so Form must be attached; after Dispose it
				// throws NullReferenceException. For example, last normal bounds (100,50,800,600)
				// on a maximized form give "100,50,800,600,Maximized".
				Form form = Form;
				var sb = new StringBuilder();
				sb.Append(LastNormalClientRectangle.Left);
				sb.Append(",");
				sb.Append(LastNormalClientRectangle.Top);
				sb.Append(",");
				sb.Append(LastNormalClientRectangle.Width);
				sb.Append(",");
				sb.Append(LastNormalClientRectangle.Height);
				sb.Append(",");
				sb.Append(form.WindowState);
				return sb.ToString();
			}
			set
			{
				Form form = Form;
				String[] p = value.Split(',');
				// Fewer than four fields throws FormatException. The fifth field is optional.
				if (p.Length < 4)
					throw new FormatException(@"FormStateSaver.Value " + value + " contains less than 4 comma-delimitted values");
				var location = new Point(int.Parse(p[0]), int.Parse(p[1]));
				var size = new Size(int.Parse(p[2]), int.Parse(p[3]));
				LastNormalClientRectangle = new Rectangle(location, size);
				form.Location = location;
				form.Size = size;
				// Manual start position stops Windows Forms from replacing the restored location
				// with its default placement when the form is shown.
				form.StartPosition = FormStartPosition.Manual;
				// This runs before maximizing because EnsureInScreen does nothing unless the form
				// is Normal.
				EnsureInScreen();
				if (p.Length > 4)
				{
					var windowState = (FormWindowState) Enum.Parse(typeof (FormWindowState), p[4]);
					// Only Maximized is applied, so a stored Minimized or Normal leaves the form
					// Normal.
					switch (windowState)
					{
						case FormWindowState.Maximized:
							form.WindowState = windowState;
							break;
					}
				}
			}
		}
		public void EnsureInScreen()
		{
			EnsureInScreen(Form);
		}
		/// <summary>
		/// A static alias that forwards to EnsureInScreen.
		/// </summary>
		[Obsolete("Use EnsureInScreen")]
		public static void EnsureInMonitor(Form form)
		{
			EnsureInScreen(form);
		}

		public static void EnsureInScreen(Form form)
		{
			Logging.Assert(form != null, @"form");
			if (form == null)
				throw new NullReferenceException(@"Form");
			// Maximized and minimized forms are left as they are.
			if (form.WindowState != FormWindowState.Normal)
				return;
			Rectangle r = form.Bounds;
			// Screen.FromRectangle picks the screen the bounds overlap most. Only its working
			// area, which excludes taskbars, is used.
			Screen scr = Screen.FromRectangle(r); 
			Logging.Assert(scr != null, @"scr");
			if (scr == null)
				return;
			Rectangle rScreen = scr.WorkingArea;
			if (rScreen.Contains(r))
				return;
			// shrink to fit
			int iMaxWidth = rScreen.Width;
			// Shrinking first guarantees that the shifts below can always fit the rectangle on the
			// screen.
			if (r.Width > iMaxWidth)
				r.Width = iMaxWidth;
			int iMaxHeight = rScreen.Height;
			if (r.Height > iMaxHeight)
				r.Height = iMaxHeight;
			int iDiff;
			// shift left/right
			iDiff = rScreen.Right - r.Right;
			// For example, with working area (0,0,1920,1040) and bounds (1800,100,400,300), iDiff
			// is 1920 − 2200 = −280, which moves the form to x 1520. The other three checks find
			// nothing to change.
			if (iDiff < 0)
				r.Offset(iDiff, 0);
			iDiff = rScreen.Left - r.Left;
			if (iDiff > 0)
				r.Offset(iDiff, 0);
			// shift up/down
			iDiff = rScreen.Bottom - r.Bottom;
			if (iDiff < 0)
				r.Offset(0, iDiff);
			iDiff = rScreen.Top - r.Top;
			if (iDiff > 0)
				r.Offset(0, iDiff);
			form.Bounds = r;
			form.StartPosition = FormStartPosition.Manual;
		}

		#endregion
	}
}
