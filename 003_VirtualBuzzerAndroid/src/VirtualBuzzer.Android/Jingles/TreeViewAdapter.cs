/*
 * Supplies the rows for the jingle tree. Folders and files inflate the same layout, and each
 * holder hides the parts it does not use. A folder holder expands or collapses its child container
 * when its header is tapped and flips the node's Collapsed flag. OnBindViewHolder reads that flag
 * back to restore the container's visibility when a row is bound again. Leaves get the file colour
 * and the node's text, while selection itself is handled by the activity's Click handler.
 */
using System.Collections.Generic;
using System.Linq;
using Android.Graphics;
using Android.Views;
using Android.Widget;
using AndroidX.RecyclerView.Widget;
using CYTEVIO.Client.Shared.Helpers;
using VirtualBuzzer.Android.Extensions;
using Xamarin.TreeView;
using static Android.Views.View;

namespace VirtualBuzzer.Android.Jingles;

/// <summary>
/// Node 'r' leaf view holders for TreeView within SelectJingleActivity.
/// </summary>
public class TreeViewAdapter : TreeView.Adapter
{
    
    /// <summary>
    /// Handles the treeview folders.
    /// </summary>
    private class NodeViewHolder : TreeView.NodeViewHolder
    {
        public TextView TextView { get; }
        
        /// <summary>
        /// Folder rows hide the arrow and the selection checkbox, so only leaf rows show a tick.
        /// </summary>
        public NodeViewHolder(TreeView tree, View itemView) : base(tree, itemView)
        {
            TextView = itemView.FindViewById<TextView>(Resource.Id.text_view_folder);

            // Hide unused views.
            itemView.FindViewById<ImageView>(Resource.Id.image_arrow).Visibility = ViewStates.Gone;
            itemView.FindViewById<CheckBox>(Resource.Id.check_box_folder_selected).Visibility = ViewStates.Gone;

            // A tap expands the folder when its node is marked collapsed and collapses it
            // otherwise. The flag is then flipped, so the next tap does the opposite and a later
            // rebind shows the same state.
            Head.Click += (sender, e) =>
            {
                TreeViewNode? node = Node as TreeViewNode;

                if (node!.Collapsed)
                {
                    TreeView.ExpandView(TreeContainer);
                }
                else
                {
                    TreeView.CollapseView(TreeContainer);
                }

                node.Collapsed = !node.Collapsed;
            };
        }

        // Tried to color 'Head' on click, couldn't get it to work.
        private void Head_Touch(object? sender, global::Android.Views.View.TouchEventArgs e)
        {
            var view = sender as global::Android.Views.View;

            if(e.Event.Action == MotionEventActions.Down)
            {
                view.SetBackgroundColor(Color.DarkRed);
            }

            if(e.Event.Action == MotionEventActions.Up)
            {
                view.SetBackgroundColor(ColorHelper.SoundFolder.ToAndroidColor());
            }
        }
    }

    /// <summary>
    /// Handles the treeview file leafs.
    /// </summary>
    private class LeafViewHolder : TreeView.LeafViewHolder
    {
        public TextView TextView { get; }

        public LeafViewHolder(View itemView) : base(itemView)
        {
            TextView = itemView.FindViewById<TextView>(Resource.Id.text_view_folder);

            // Hide unused views.
            itemView.FindViewById<ImageView>(Resource.Id.image_jingle_play).Visibility = ViewStates.Gone;
        }
    }

    public TreeViewAdapter() : base()
    {
    }

    public TreeViewAdapter(IList<ITreeViewNode> items) : base(items)
    {
    }

    /// <summary>
    /// Every row reports view type 1, and GetLayout returns the folder layout for both node types,
    /// so folders and leaves share one layout.
    /// </summary>
    public override short GetViewType(int position)
    {
        return 1;
    }

    public override int GetLayout(NodeType nodeType, int viewType)
    {
        return Resource.Layout.jingle_folder;
    }

    /// <summary>
    /// Each new folder holder's nested tree gets its own new adapter before the holder is built.
    /// </summary>
    public override TreeView.NodeViewHolder OnCreateViewHolder(ViewGroup parent, TreeView tree, View itemView, int viewType)
    {
        var adapter = new TreeViewAdapter();
        tree.SetAdapter(adapter);

        return new NodeViewHolder(tree, itemView);
    }

    public override TreeView.LeafViewHolder OnCreateViewHolder(ViewGroup parent, View itemView, int viewType)
    {
        return new LeafViewHolder(itemView);
    }

    public override void OnBindViewHolder(TreeView.NodeViewHolder viewHolder, int position)
    {
        TreeViewNode node = (TreeViewNode)this.Nodes[position];
        var folderHolder = viewHolder as NodeViewHolder;

        // Restores the expanded or collapsed state from the node, because a holder can be rebound
        // to a different position.
        folderHolder.TreeContainer.Visibility = node.Collapsed ? ViewStates.Gone : ViewStates.Visible;
        folderHolder.ItemView.SetBackgroundColor(ColorHelper.SoundFolder.ToAndroidColor());

        if (folderHolder.TextView != null)
        {
            folderHolder.TextView.Text = node.Text;
            // Folder names are drawn bold; leaf names keep the layout's style.
            folderHolder.TextView.SetTypeface(folderHolder.TextView.Typeface, global::Android.Graphics.TypefaceStyle.Bold);
        }
    }
    
    /// <summary>
    /// The root nodes of the adapter.
    /// </summary>
    public TreeViewNode[] RootNodes => Nodes.Cast<TreeViewNode>().ToArray();

    public override void OnBindViewHolder(TreeView.LeafViewHolder viewHolder, int position)
    {
        var jingle = (TreeViewNode)Nodes[position];
        var leafHolder = viewHolder as LeafViewHolder;

        // Files use the sound-file colour, while folders use the sound-folder colour set in the
        // other bind method.
        leafHolder.ItemView.SetBackgroundColor(ColorHelper.SoundFile.ToAndroidColor());

        jingle.Collapsed = false;

        if (leafHolder.TextView != null)
        {
            leafHolder.TextView.Text = jingle.Text;
        }
    }
}
