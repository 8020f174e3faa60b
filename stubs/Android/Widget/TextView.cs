// Stand-in for Android.Widget's text views (TextView, EditText, Button, CompoundButton, CheckBox): text and state held, events fired.
using System;
using Android.Content;
using Android.Graphics;
using Android.StandIn;
using Android.Text;
using Android.Util;
using Android.Views;
using Android.Views.InputMethods;

namespace Android.Widget
{
	public class TextView : View
	{
		string text = "";

		public TextView(Context context) : base(context) { }
		public TextView(Context context, IAttributeSet attrs) : base(context) { }

		public virtual string Text
		{
			get => text;
			set
			{
				text = value ?? "";
				TextChanged?.Invoke(this, new TextChangedEventArgs(text));
			}
		}

		public string Hint { get; set; }
		public float TextSize { get; set; } = 14;
		public int CurrentTextColor { get; private set; } = unchecked((int)0xFF000000);
		public Typeface Typeface { get; set; }
		public PaintFlags PaintFlags { get; set; }
		public Paint Paint { get; } = new Paint();
		public ImeAction ImeOptions { get; set; }
		public BreakStrategy BreakStrategy { get; set; }

		public event EventHandler<TextChangedEventArgs> TextChanged;
		public event EventHandler<EditorActionEventArgs> EditorAction;

		internal bool TextColorSet { get; private set; }

		public void SetTextColor(Color color) { CurrentTextColor = color; TextColorSet = true; }
		/// <summary>
		/// Only pixel sizes are converted here (divided by ScaledDensity); other units are stored
		/// as given, unlike Android, which converts every unit to pixels.
		/// </summary>
		public void SetTextSize(ComplexUnitType unit, float size) => TextSize = unit == ComplexUnitType.Px ? size / Device.Current.Metrics.ScaledDensity : size;
		/// <summary>
		/// The style is ignored here, unlike Android, which applies it to the typeface.
		/// </summary>
		public void SetTypeface(Typeface tf, TypefaceStyle style) => Typeface = tf;
		/// <summary>
		/// Empty here; Android limits the text to this many lines.
		/// </summary>
		public void SetMaxLines(int maxLines) { }
		/// <summary>
		/// Empty here; Android turns on uniform text auto-sizing.
		/// </summary>
		public void SetAutoSizeTextTypeUniformWithConfiguration(int min, int max, int step, int unit) { }

		internal bool OnEditorAction(ImeAction action)
		{
			if (EditorAction == null) return false;
			var args = new EditorActionEventArgs(true, action);
			EditorAction(this, args);
			return args.Handled;
		}

		internal override void ApplyAttribute(string name, string value)
		{
			if (name == "text") Text = ResourceTable.Resolve(value);
			else if (name == "hint") Hint = ResourceTable.Resolve(value);
			else base.ApplyAttribute(name, value);
		}

		public override string Describe() => '"' + Text + '"' + (Text.Length == 0 && Hint != null ? " hint \"" + Hint + '"' : "");

		public class EditorActionEventArgs : EventArgs
		{
			public EditorActionEventArgs(bool handled, ImeAction actionId) { Handled = handled; ActionId = actionId; }
			public bool Handled { get; set; }
			public ImeAction ActionId { get; }
		}
	}

	public class EditText : TextView
	{
		public EditText(Context context) : base(context) { }
		public EditText(Context context, IAttributeSet attrs) : base(context) { }
		public bool ShowSoftInputOnFocus { get; set; } = true;
	}

	public class Button : TextView
	{
		public Button(Context context) : base(context) { }
		public Button(Context context, IAttributeSet attrs) : base(context) { }
	}

	public class CompoundButton : Button
	{
		public CompoundButton(Context context) : base(context) { }
		public CompoundButton(Context context, IAttributeSet attrs) : base(context) { }

		public bool Checked { get; set; }

		public override bool PerformClick()
		{
			Checked = !Checked;
			return base.PerformClick();
		}

		internal override void ApplyAttribute(string name, string value)
		{
			if (name == "checked") Checked = value == "true";
			else base.ApplyAttribute(name, value);
		}

		public override string Describe() => (Checked ? "[x] " : "[ ] ") + base.Describe();
	}

	public class CheckBox : CompoundButton
	{
		public CheckBox(Context context) : base(context) { }
		public CheckBox(Context context, IAttributeSet attrs) : base(context) { }
	}
}

namespace Android.Text
{
	public enum BreakStrategy { Simple = 0, HighQuality = 1, Balanced = 2 }

	public class TextChangedEventArgs : EventArgs
	{
		public TextChangedEventArgs(string text) { Text = text; }
		public string Text { get; }
	}
}
