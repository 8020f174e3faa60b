using Xamarin.TreeView;

namespace VirtualBuzzer.Android.Jingles;

/// <summary>
/// Class defines a node within the TreeView, used for selecting jingle directory or file path to jingle.
/// </summary>
public class TreeViewNode : TreeViewNodeAbstract
{
    /// <summary>
    /// Starts false from both constructors. Folders built by SelectJingleActivity.GetNodes set it
    /// to true explicitly.
    /// </summary>
    public bool Collapsed { get; set; }
    /// <summary>
    /// Value sent to the protocol on confirm. A leaf with a null or empty Path cannot be confirmed.
    /// </summary>
    public string Path { get; set; }
    public string Text { get; set; }
    
    public TreeViewNode()
    {
    }
    
    public bool Selected { get; set; }
    
    public TreeViewNode(bool collapsed, string text)
    {
        this.Collapsed = collapsed;
        this.Text = text;
    }
}

/// <summary>
/// Leaf node within TreeView used for file path selection.
/// </summary>
public class TreeViewLeaf : TreeViewLeafAbstract
{
    public TreeViewLeaf() : base()
    {
    }
}
