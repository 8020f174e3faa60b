// Stand-in for the Xamarin.TreeView library: a tree of real node views built by the adapter; folders expand and collapse, a leaf's tap reaches the root adapter's Click with its view.
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Util;
using Android.Views;
using Android.Widget;

namespace Xamarin.TreeView
{
	public interface ITreeViewNode { }

	public abstract class TreeViewNodeAbstract : ITreeViewNode
	{
		internal readonly List<ITreeViewNode> Children = new List<ITreeViewNode>();

		public void AddChild(ITreeViewNode child) => Children.Add(child);
	}

	public abstract class TreeViewLeafAbstract : ITreeViewNode { }

	public class TreeView : LinearLayout
	{
		Adapter adapter;

		public TreeView(Context context) : base(context) { }
		public TreeView(Context context, IAttributeSet attrs) : base(context, attrs) { }

		public void SetAdapter(Adapter adapter)
		{
			this.adapter = adapter;
			adapter.tree = this;
			Build();
		}

		public static void ExpandView(View view) => view.Visibility = ViewStates.Visible;
		public static void CollapseView(View view) => view.Visibility = ViewStates.Gone;

		void Build()
		{
			RemoveAllViews();
			for (int i = 0; i < adapter.Nodes.Count; i++)
			{
				var node = adapter.Nodes[i];
				var viewType = adapter.GetViewType(i);
				var children = (node as TreeViewNodeAbstract)?.Children;
				var folder = children?.Count > 0;
				var item = LayoutInflater.From(Context).Inflate(adapter.GetLayout(folder ? Adapter.NodeType.Node : Adapter.NodeType.Leaf, viewType), this, false);
				AddView(item);
				if (folder)
				{
					var subtree = new TreeView(Context);
					var holder = adapter.OnCreateViewHolder(this, subtree, item, viewType);
					holder.Node = node;
					AddView(subtree);
					subtree.adapter.parent = adapter;
					subtree.adapter.AddNodes(children);
					adapter.OnBindViewHolder(holder, i);
				}
				else
				{
					var holder = adapter.OnCreateViewHolder(this, item, viewType);
					item.Click += (s, e) => adapter.OnClick(new ClickEventArgs(Adapter.NodeType.Leaf, node, item));
					adapter.OnBindViewHolder(holder, i);
				}
			}
		}

		public class ClickEventArgs : EventArgs
		{
			public ClickEventArgs(Adapter.NodeType nodeType, ITreeViewNode node, View view) { NodeType = nodeType; Node = node; View = view; }

			public Adapter.NodeType NodeType { get; }
			public ITreeViewNode Node { get; }
			public View View { get; }
		}

		public abstract class Adapter
		{
			internal TreeView tree;
			internal Adapter parent;

			public enum NodeType { Node, Leaf }

			protected Adapter() { }
			protected Adapter(IList<ITreeViewNode> items) { Nodes.AddRange(items); }

			public List<ITreeViewNode> Nodes { get; } = new List<ITreeViewNode>();

			public event EventHandler<ClickEventArgs> Click;

			public void AddNodes(IEnumerable<ITreeViewNode> nodes)
			{
				Nodes.AddRange(nodes);
				tree?.Build();
			}

			internal void OnClick(ClickEventArgs e)
			{
				for (var a = this; a != null; a = a.parent) a.Click?.Invoke(a, e);
			}

			public abstract short GetViewType(int position);
			public abstract int GetLayout(NodeType nodeType, int viewType);
			public abstract NodeViewHolder OnCreateViewHolder(ViewGroup parent, TreeView tree, View itemView, int viewType);
			public abstract LeafViewHolder OnCreateViewHolder(ViewGroup parent, View itemView, int viewType);
			public abstract void OnBindViewHolder(NodeViewHolder viewHolder, int position);
			public abstract void OnBindViewHolder(LeafViewHolder viewHolder, int position);
		}

		public class NodeViewHolder
		{
			public NodeViewHolder(TreeView tree, View itemView) { TreeContainer = tree; ItemView = Head = itemView; }

			public View ItemView { get; }
			public View Head { get; }
			public View TreeContainer { get; }
			public ITreeViewNode Node { get; internal set; }
		}

		public class LeafViewHolder
		{
			public LeafViewHolder(View itemView) { ItemView = itemView; }

			public View ItemView { get; }
		}
	}
}
