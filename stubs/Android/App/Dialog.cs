// Stand-in for Android.App's Application, Dialog and AlertDialog (and AppCompat's AlertDialog): dialogs are windows on the stand-in screen.
using System;
using Android.Content;
using Android.StandIn;
using Android.Views;
using Android.Widget;

namespace Android.App
{
	public class Application : ContextWrapper
	{
		public static Context Context => Device.Current.Application;
	}

	public class Dialog : Java.Lang.Object, IDialogInterface
	{
		Window window;

		public Dialog(Context context) { Context = context; }

		public Context Context { get; }
		public Window Window => window ??= new Window(Context);
		public bool IsShowing { get; private set; }
		internal bool Cancelable { get; set; } = true;
		internal Action Dismissed;

		public void SetContentView(View view) => Window.SetContentView(view);
		public T FindViewById<T>(int id) where T : View => Window.DecorView.FindViewById<T>(id);
		public void SetCancelable(bool flag) => Cancelable = flag;

		public virtual void Show() => UiThread.Run(() =>
		{
			if (IsShowing) return;
			IsShowing = true;
			Device.Current.Dialogs.Add(this);
		});

		public void Dismiss() => UiThread.Run(() =>
		{
			if (!IsShowing) return;
			IsShowing = false;
			Device.Current.Dialogs.Remove(this);
			Dismissed?.Invoke();
		});

		/// <summary>
		/// In this stub Cancel only dismisses, whereas Android first notifies any cancel listener
		/// and then dismisses.
		/// </summary>
		public void Cancel() => Dismiss();
	}

	public class AlertDialog : Dialog
	{
		readonly LinearLayout content;
		readonly TextView title, message;

		public AlertDialog(Context context) : base(context)
		{
			content = new LinearLayout(context);
			title = new TextView(context) { Id = ResourceTable.Id("id", "alertTitle"), Visibility = ViewStates.Gone };
			message = new TextView(context) { Id = ResourceTable.Id("id", "message"), Visibility = ViewStates.Gone };
			content.AddView(title);
			content.AddView(message);
			SetContentView(content);
		}

		internal void SetTitle(string text) { title.Text = text; title.Visibility = ViewStates.Visible; }
		internal void SetMessage(string text) { message.Text = text; message.Visibility = ViewStates.Visible; }

		public void SetButton(int whichButton, string text, EventHandler<DialogClickEventArgs> handler)
		{
			var name = whichButton == (int)DialogButtonType.Positive ? "button1" : whichButton == (int)DialogButtonType.Negative ? "button2" : "button3";
			var button = new Button(Context) { Id = ResourceTable.Id("id", name), Text = text };
			button.Click += (s, e) =>
			{
				handler?.Invoke(this, new DialogClickEventArgs(whichButton));
				Dismiss();
			};
			content.AddView(button);
		}

		public class Builder : Java.Lang.Object
		{
			protected readonly Context context;
			protected string title, message;
			protected bool cancelable = true;
			protected (string text, EventHandler<DialogClickEventArgs> handler)? positive, negative;

			public Builder(Context context) { this.context = context; }

			public Builder SetTitle(string text) { title = text; return this; }
			public Builder SetMessage(string text) { message = text; return this; }
			public Builder SetCancelable(bool flag) { cancelable = flag; return this; }
			public AlertDialog Create() => Fill(new AlertDialog(context));

			internal protected T Fill<T>(T d) where T : AlertDialog
			{
				if (title != null) d.SetTitle(title);
				if (message != null) d.SetMessage(message);
				d.SetCancelable(cancelable);
				if (positive is var (pt, ph)) d.SetButton((int)DialogButtonType.Positive, pt, ph);
				if (negative is var (nt, nh)) d.SetButton((int)DialogButtonType.Negative, nt, nh);
				return d;
			}
		}
	}
}

namespace AndroidX.AppCompat.App
{
	public class AlertDialog : Android.App.AlertDialog
	{
		public AlertDialog(Context context) : base(context) { }

		public new class Builder : Android.App.AlertDialog.Builder
		{
			public Builder(Context context) : base(context) { }

			public new Builder SetTitle(string text) { title = text; return this; }
			public new Builder SetMessage(string text) { message = text; return this; }
			public Builder SetPositiveButton(string text, EventHandler<DialogClickEventArgs> handler) { positive = (text, handler); return this; }
			public Builder SetPositiveButton(int textId, EventHandler<DialogClickEventArgs> handler) => SetPositiveButton(context.GetString(textId), handler);
			public Builder SetNegativeButton(int textId, EventHandler<DialogClickEventArgs> handler) { negative = (context.GetString(textId), handler); return this; }
			public new AlertDialog Create() => Fill(new AlertDialog(context));
		}
	}
}
