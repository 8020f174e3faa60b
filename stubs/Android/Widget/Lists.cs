// Stand-in for Android.Widget's ListView/ArrayAdapter and PopupMenu and Android.Views' IMenu: rows and items as views and entries the device can choose.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Graphics.Drawables;
using Android.StandIn;
using Android.Util;
using Android.Views;

namespace Android.Widget
{
	public enum ChoiceMode { None = 0, Single = 1, Multiple = 2 }

	public abstract class BaseAdapter : Java.Lang.Object
	{
		public abstract int Count { get; }
		public virtual int ViewTypeCount => 1;
		public virtual int GetItemViewType(int position) => 0;
		public abstract View GetView(int position, View convertView, ViewGroup parent);
	}

	public class ArrayAdapter<T> : BaseAdapter
	{
		readonly Context context;
		readonly IList<T> items;

		/// <summary>
		/// The layout resource is ignored and each row is a TextView with id Text1, while Android
		/// inflates the given layout.
		/// </summary>
		public ArrayAdapter(Context context, int resource, T[] objects) { this.context = context; items = objects; }

		public override int Count => items.Count;

		public override View GetView(int position, View convertView, ViewGroup parent) =>
			new TextView(context) { Id = Android.Resource.Id.Text1, Text = items[position]?.ToString() };
	}

	public class ListView : ViewGroup
	{
		BaseAdapter adapter;

		public ListView(Context context) : base(context) { }
		public ListView(Context context, IAttributeSet attrs) : base(context) { }

		public ChoiceMode ChoiceMode { get; set; }
		public event EventHandler<AdapterView.ItemClickEventArgs> ItemClick;

		public BaseAdapter Adapter
		{
			get => adapter;
			set
			{
				adapter = value;
				RemoveAllViews();
				// Builds every row at once with no reuse, while Android's ListView builds only the
				// visible rows and recycles them.
				for (var i = 0; i < adapter.Count; i++) AddView(adapter.GetView(i, null, this));
			}
		}

		/// <summary>
		/// Checked state lives only in the row's Selected flag here, while Android's ListView keeps
		/// it by position.
		/// </summary>
		public void SetItemChecked(int position, bool value) => GetChildAt(position).Selected = value;

		internal bool PerformItemClick(int position)
		{
			if (GetChildAt(position) is not View row) return false;
			ItemClick?.Invoke(this, new AdapterView.ItemClickEventArgs(this, row, position, position));
			return true;
		}
	}

	public static class AdapterView
	{
		public class ItemClickEventArgs : EventArgs
		{
			public ItemClickEventArgs(View parent, View view, int position, long id) { Parent = parent; View = view; Position = position; Id = id; }
			public View Parent { get; }
			public View View { get; }
			public int Position { get; }
			public long Id { get; }
		}
	}

	public class PopupMenu : Java.Lang.Object
	{
		IOnDismissListener dismissListener;

		public PopupMenu(Context context, View anchor) { }

		public IMenu Menu { get; } = new Menu();
		public GravityFlags Gravity { get; set; }
		public event EventHandler<MenuItemClickEventArgs> MenuItemClick;

		public void SetForceShowIcon(bool forceShowIcon) { }
		public void SetOnDismissListener(IOnDismissListener listener) => dismissListener = listener;
		public void Show() => Device.Current.Popup = this;

		public void Dismiss()
		{
			if (Device.Current.Popup != this) return;
			Device.Current.Popup = null;
			dismissListener?.OnDismiss(this);
		}

		internal IList<IMenuItem> Items => ((Menu)Menu).Items;

		internal void Choose(int index)
		{
			var item = Items[index];
			Dismiss();
			MenuItemClick?.Invoke(this, new MenuItemClickEventArgs(true, item));
		}

		public interface IOnDismissListener : Android.Runtime.IJavaObject
		{
			void OnDismiss(PopupMenu menu);
		}

		public class MenuItemClickEventArgs : EventArgs
		{
			public MenuItemClickEventArgs(bool handled, IMenuItem item) { Handled = handled; Item = item; }
			public bool Handled { get; set; }
			public IMenuItem Item { get; }
		}
	}
}

namespace Android.Views
{
	public interface IMenu : Android.Runtime.IJavaObject
	{
		IMenuItem Add(int groupId, int itemId, int order, string title);
	}

	public interface IMenuItem : Android.Runtime.IJavaObject
	{
		int ItemId { get; }
		string Title { get; }
		IMenuItem SetIcon(Drawable icon);
	}

	sealed class Menu : Java.Lang.Object, IMenu
	{
		public List<IMenuItem> Items { get; } = new List<IMenuItem>();

		/// <summary>
		/// groupId and order are dropped, so items keep the order they were added in; Android sorts
		/// menu items by order.
		/// </summary>
		public IMenuItem Add(int groupId, int itemId, int order, string title)
		{
			var item = new MenuItem(itemId, title);
			Items.Add(item);
			return item;
		}

		sealed class MenuItem : Java.Lang.Object, IMenuItem
		{
			public MenuItem(int id, string title) { ItemId = id; Title = title; }
			public int ItemId { get; }
			public string Title { get; }
			public IMenuItem SetIcon(Drawable icon) => this;
		}
	}
}

namespace Android
{
	public static class Resource
	{
		public static class Id
		{
			public const int Text1 = 16908308;
		}

		public static class Layout
		{
			public const int SimpleListItem1 = 17367043;
		}
	}
}
