// Stand-in for Android.Views.View and ViewGroup: a tree of views whose properties hold values (no rendering).
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.StandIn;
using Android.Util;

namespace Android.Views
{
	public enum ViewStates { Visible = 0, Invisible = 4, Gone = 8 }

	public interface IViewParent { }

	public partial class View : Java.Lang.Object
	{
		static int nextId = 0x1000000;
		ViewPropertyAnimator animator;

		public View(Context context) { Context = context; }
		public View(Context context, IAttributeSet attrs) : this(context) { }
		public View(Context context, IAttributeSet attrs, int defStyleAttr) : this(context) { }

		public Context Context { get; }
		public virtual int Id { get; set; } = -1;
		public ViewStates Visibility { get; set; }
		public virtual bool Enabled { get; set; } = true;
		public bool Focusable { get; set; } = true;
		public bool SaveEnabled { get; set; } = true;
		public bool Selected { get; set; }
		public float Alpha { get; set; } = 1;
		public float ScaleX { get; set; } = 1;
		public float ScaleY { get; set; } = 1;
		public float TranslationX { get; set; }
		public float RotationY { get; set; }
		public float PivotX { get; set; }
		public float PivotY { get; set; }
		/// <summary>
		/// Width and height are always 300, unlike Android, which gives the size from the last
		/// layout pass.
		/// </summary>
		public int Width => 300;
		public int Height => 300;
		public IViewParent Parent { get; internal set; }
		public Drawable Background { get; set; }
		public Android.Content.Res.Resources Resources => Context.Resources;
		public ImportantForAccessibility ImportantForAccessibility { get; set; }
		public int MeasuredWidth { get; private set; }
		public Android.Views.Animations.Animation Animation { get; private set; }
		public IBinder WindowToken => Window;
		public bool IsAttachedToWindow => Window != null;
		public bool IsShown => Visibility == ViewStates.Visible && (Parent is View p ? p.IsShown : Window != null);
		internal Window Window => Parent is View p ? p.Window : ownWindow;
		internal Window ownWindow;

		public event EventHandler Click;
		public event EventHandler<TouchEventArgs> Touch;

		public static int GenerateViewId() => nextId++;

		public T FindViewById<T>(int id) where T : View => FindViewTraversal(id) as T;
		public View FindViewById(int id) => FindViewTraversal(id);
		internal virtual View FindViewTraversal(int id) => Id == id ? this : null;

		public virtual bool PerformClick()
		{
			if (Click == null) return false;
			Click(this, EventArgs.Empty);
			return true;
		}

		internal bool DispatchTouch(MotionEvent e)
		{
			if (Touch == null) return false;
			var args = new TouchEventArgs(true, e);
			Touch(this, args);
			return args.Handled;
		}

		public ViewPropertyAnimator Animate() => animator ??= new ViewPropertyAnimator(this);

		public void StartAnimation(Android.Views.Animations.Animation animation)
		{
			Animation = animation;
			animation.Run(this);
		}

		public void ClearAnimation()
		{
			Animation?.Cancel();
			Animation = null;
		}

		public void SetBackgroundColor(Color color) => Background = new ColorDrawable(color);
		public void SetBackgroundResource(int resId) => Background = Context.Resources.GetDrawable(resId, null);
		/// <summary>
		/// Always returns true and ignores whether the view can take focus, unlike Android, which
		/// returns false when it cannot.
		/// </summary>
		public bool RequestFocus() { Device.Current.Focus = this; return true; }
		public void Invalidate() { }
		/// <summary>
		/// The measure specs are ignored and the measured width is always 300; Android measures the
		/// view from the specs.
		/// </summary>
		public void Measure(int widthMeasureSpec, int heightMeasureSpec) => MeasuredWidth = Width;
		public void SetLayerType(LayerType layerType, Paint paint) { }
		public void BringToFront() { }

		public virtual string Describe() => null;

		internal virtual void ApplyAttribute(string name, string value)
		{
			if (name == "id") Id = ResourceTable.Id("id", value.Split('/')[1]);
			else if (name == "visibility") Visibility = value == "gone" ? ViewStates.Gone : value == "invisible" ? ViewStates.Invisible : ViewStates.Visible;
			else if (name == "background" && value.StartsWith("#")) Background = new ColorDrawable(new Color(ResourceTable.Color(value)));
			else if (name == "background") Background = Context.Resources.GetDrawable(ResourceTable.Id(value.Substring(1).Split('/')[0], value.Split('/')[1]), null);
		}

		public class TouchEventArgs : EventArgs
		{
			public TouchEventArgs(bool handled, MotionEvent e) { Handled = handled; Event = e; }
			public bool Handled { get; set; }
			public MotionEvent Event { get; }
		}
	}

	public partial class ViewGroup : View, IViewParent
	{
		readonly List<View> children = new List<View>();

		public ViewGroup(Context context) : base(context) { }
		public ViewGroup(Context context, IAttributeSet attrs) : base(context) { }

		public int ChildCount => children.Count;
		public View GetChildAt(int index) => index >= 0 && index < children.Count ? children[index] : null;
		public int IndexOfChild(View child) => children.IndexOf(child);
		public void SetClipChildren(bool clipChildren) { }
		public void SetClipToPadding(bool clipToPadding) { }

		public virtual void AddView(View child) => AddView(child, -1);

		public virtual void AddView(View child, int index)
		{
			if (child.Parent != null) throw new InvalidOperationException("The specified child already has a parent.");
			if (index < 0 || index > children.Count) children.Add(child);
			else children.Insert(index, child);
			child.Parent = this;
		}

		public virtual void RemoveView(View child)
		{
			if (children.Remove(child)) child.Parent = null;
		}

		public virtual void RemoveAllViews()
		{
			foreach (var c in children) c.Parent = null;
			children.Clear();
		}

		internal override View FindViewTraversal(int id)
		{
			if (Id == id) return this;
			foreach (var c in children.ToArray())
				if (c.FindViewTraversal(id) is View v) return v;
			return null;
		}

	}
}
