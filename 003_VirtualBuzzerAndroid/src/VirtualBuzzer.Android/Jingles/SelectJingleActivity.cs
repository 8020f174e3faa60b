/*
 * Lets the user pick one jingle from a folder tree built from the game protocol's jingle list,
 * then sends that choice back through the protocol. OnCreate converts the protocol's jingle nodes
 * into tree nodes and hands them to the adapter. A leaf click ticks that row's checkbox, clears
 * the previous one and stores the leaf's path and text. The confirm button stays disabled until a
 * leaf with a non-empty path is chosen; it then calls SelectJingle under a progress overlay and
 * closes the screen on success. The screen also closes when the protocol raises OnClose, which is
 * subscribed in OnCreate and removed in OnDestroy.
 */
using System;
using System.Collections.Generic;
using Android.App;
using Android.Content.PM;
using Android.OS;
using Android.Widget;
using AndroidX.AppCompat.App;
using AndroidHUD;
using CYTEVIO.Client.Shared;
using CYTEVIO.Client.Shared.Helpers;
using CYTEVIO.DataTypes;
using VirtualBuzzer.Android.Extensions;
using View = Android.Views.View;

namespace VirtualBuzzer.Android.Jingles;

/// <summary>
/// UI to select a jingle from the available jingle folders.
/// </summary>
[Activity(
    ScreenOrientation = ScreenOrientation.Portrait,
    Theme = "@style/AppTheme.JingleSelection",
    Label = "@string/select_jingle_title")]
internal class SelectJingleActivity : AppCompatActivity
{
    /// <summary>
    /// Row view of the previously chosen leaf, kept so its checkbox can be cleared when another
    /// leaf is picked; this keeps the selection to one ticked row.
    /// </summary>
    private View _lastViewClicked;
    private Button _confirmButton;
    /// <summary>
    /// Path sent to SelectJingle and text shown in the success message; both stay empty until a
    /// leaf is clicked.
    /// </summary>
    private string _selected = string.Empty;
    private string _selectedText = string.Empty;
    /// <summary>
    /// True while a selection request is in flight, so repeated confirm taps are ignored.
    /// </summary>
    private bool _waiting;

    protected override void OnCreate(Bundle? savedInstanceState)
    {
        base.OnCreate(savedInstanceState);

        SetContentView(Resource.Layout.select_jingle);

        var treeView = FindViewById<Xamarin.TreeView.TreeView>(Resource.Id.jingles_tree_view);
        var jingles = GameActivity.Game.Protocol.Jingles;

        GameActivity.Game.Protocol.OnClose += Protocol_OnClose;
        
        var adapter = new TreeViewAdapter();
        treeView.SetAdapter(adapter);
        TreeViewNode[] nodes = GetNodes(jingles.Nodes);
        adapter.AddNodes(nodes);

        // Only leaf clicks change the selection; folder taps are handled by the folder view
        // holder's expand and collapse.
        adapter.Click += (sender, e) =>
        {
            if (e.NodeType == Xamarin.TreeView.TreeView.Adapter.NodeType.Leaf)
            {
                TreeViewNode jingle = (TreeViewNode)e.Node;

                if (_lastViewClicked != null)
                {
                    // The earlier row view may already be disposed when another leaf is clicked;
                    // that exception is swallowed and its checkbox is left as it was.
                    try
                    {
                        var checkbox = _lastViewClicked.FindViewById<CheckBox>(Resource.Id.check_box_folder_selected);
                        if (checkbox != null)
                        {
                            checkbox.Checked = false;
                        }
                    }
                    catch(ObjectDisposedException)
                    {
                        /** ignore */
                    }
                }

                _lastViewClicked = e.View;

                var folderSelected = _lastViewClicked.FindViewById<CheckBox>(Resource.Id.check_box_folder_selected);
                if (folderSelected != null)
                {
                    folderSelected.Checked = true;
                }

                _selected = jingle.Path;
                _selectedText = jingle.Text;

                // A leaf with a null or empty path disables confirm again, so the button is only
                // enabled while a usable path is stored.
                _confirmButton.Enabled = !string.IsNullOrEmpty(_selected);
            }
        };

        _confirmButton = FindViewById<Button>(Resource.Id.button_next);
        _confirmButton.Click += ConfirmButton_Click;

        _confirmButton.Enabled = false;
    }

    protected override void OnDestroy()
    {
        GameActivity.Game.Protocol.OnClose -= Protocol_OnClose;

        base.OnDestroy();
    }

    private void Protocol_OnClose()
    {
        Finish();
    }

    /// <summary>
    /// Converts protocol nodes depth first, and every node starts collapsed. Children are attached
    /// before the parent is added, so the returned array holds only the top level. For example, one
    /// folder holding two files yields a single node with two children. A null or empty Children
    /// array adds the node without children.
    /// </summary>
    private TreeViewNode[] GetNodes(JingleNode[] nodes)
    {
        var result = new List<TreeViewNode>();

        foreach (var node in nodes)
        {
            var jingleNode = new TreeViewNode()
            {
                Collapsed = true,
                Path = node.Path,
                Text = node.Name
            };

            if (node.Children is { Length: > 0 })
            {
                foreach (var child in GetNodes(node.Children))
                {
                    jingleNode.AddChild(child);
                }
            }

            result.Add(jingleNode);
        }

        return result.ToArray();
    }

    /// <summary>
    /// The handler is async void, so every exception is caught here. The finally block clears the
    /// waiting flag whether the call succeeds, fails or throws.
    /// </summary>
    private async void ConfirmButton_Click(object? sender, EventArgs e)
    {
        //Waiting for previous
        if (_waiting)
            return;

        _waiting = true;

        try
        {
            AndHUD.Shared.Show(this, Resources.GetString(Resource.String.select_jingle_selecting), -1, MaskType.Clear);

            var result = await GameActivity.Game.Protocol.SelectJingle(_selected);

            AndHUD.Shared.Dismiss();

            // On failure an error shows for three seconds and the screen stays open so another
            // jingle can be tried.
            if (!result)
            {
                AndHUD.Shared.ShowError(this,
                    Resources.GetString(Resource.String.select_jingle_failed),
                    MaskType.Black, TimeSpan.FromSeconds(3));
                
                return;
            }

            // The stored display text is placed into the localized success string before the toast
            // is shown and the activity finishes.
            string msg = string.Format(Resources.GetString(Resource.String.select_jìngle_selected_successfully), _selectedText);
            Toast.MakeText(ApplicationContext, msg, ToastLength.Long)?.Show();
            Finish();
        }
        catch (Exception ex)
        {
            ReportException(ex);
        }
        finally
        {
            _waiting = false;
        }
    }

    /// <summary>
    /// Sends the exception to Sentry only when ExceptionHelper.Capture returns true, but always
    /// shows its message to the user for 2.5 seconds.
    /// </summary>
    protected void ReportException(Exception exc)
    {
        if (ExceptionHelper.Capture(exc))
        {
            Sentry.SentrySdk.CaptureException(exc);
        }

        AndHUD.Shared.ShowError(this, Utils.GetExceptionMessage(exc),
            MaskType.Black, TimeSpan.FromMilliseconds(2500));
    }
}
