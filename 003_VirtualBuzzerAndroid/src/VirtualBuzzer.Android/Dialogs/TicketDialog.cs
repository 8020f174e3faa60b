/*
 * Shows a dialog that asks for a ticket, a group, or both, and reports the user's choice through
 * OnConnect. Create stores the flags and values in the fragment's Arguments bundle, and
 * OnCreateView reads them back, hides the unused sections and wires the input events. Each input
 * event calls UpdateUI, which enables the connect button only once every shown input is filled.
 * OnResume sizes and centres the window each time the dialog resumes.
 */
using System;
using Android.Animation;
using Android.OS;
using Android.Views;
using Android.Views.Animations;
using Android.Views.InputMethods;
using Android.Widget;
using VirtualBuzzer.Android.Extensions;
using VirtualBuzzer.Dialogs;
using CYTEVIO.Client.Shared.Helpers;
using AndroidX.AppCompat.Widget;
using AndroidX.Fragment.App;
using System.Linq;
using IOPath = System.IO.Path;
using Path = Android.Graphics.Path;
using Android.Content;
using AndroidX.RecyclerView.Widget;
using Android.Graphics;
using Android.Graphics.Drawables;

namespace VirtualBuzzer.Android.Dialogs
{
    class TicketDialog : DialogFragmentBase
    {
        #region Public Events

        /// <summary>
        /// Raised on connect with the trimmed edit text and _selectedGroup. The group is null if no
        /// row was clicked, and the ticket is whatever the edit text holds even when its section is
        /// hidden.
        /// </summary>
        public event OnConnectHandler OnConnect;

        public delegate void OnConnectHandler(string ticket, string group);

        #endregion

        #region Private Properties

        EditText _ticketEditText;
        Button _connectButton;
        ListView _groupListView;

        /// <summary>
        /// Set only by a list row click. UpdateUI treats null or empty as no selection.
        /// </summary>
        string _selectedGroup;
        /// <summary>
        /// Kept so the next click can clear the previous row's tint before tinting the new row.
        /// </summary>
        View _prevSelectedView;

        /// <summary>
        /// These two flags say which sections are shown and so which inputs UpdateUI requires.
        /// </summary>
        bool _showGroups;
        bool _showTicket;

        #endregion

        #region Public Properties

        #endregion

        #region Public Static Methods

        /// <summary>
        /// Values travel in Arguments rather than fields so OnCreateView can read them. The groups
        /// key is left out when groups is null, which OnCreateView treats as having no group list.
        /// </summary>
        public static TicketDialog Create(bool getTicket, string ticket, string[] groups)
        {
            Bundle args = new Bundle();
            args.PutBoolean("getticket", getTicket);
            args.PutString("ticket", ticket);
            if(groups != null)
                args.PutStringArray("groups", groups);

            return new TicketDialog { Arguments = args };
        }

        #endregion

        #region Overrides

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            View view = inflater.Inflate(Resource.Layout.dialog_ticket, container, false);
            _ticketEditText = view.FindViewById<EditText>(Resource.Id.ticketEditText);
            _connectButton = view.FindViewById<Button>(Resource.Id.connectButton);
            _groupListView = view.FindViewById<ListView>(Resource.Id.groupListView);
            _groupListView.ChoiceMode = ChoiceMode.Single;

            _showTicket = Arguments.GetBoolean("getticket");
            if (_showTicket)
            {
                string ticket = Arguments.GetString("ticket");
                if(!string.IsNullOrEmpty(ticket))
                    _ticketEditText.Text = ticket.Trim();
                // These handlers are attached only when the ticket section is shown.
                _ticketEditText.TextChanged += _ticketEditText_TextChanged;
                _ticketEditText.EditorAction += _ticketEditText_EditorAction;
            }
            else
            {
                view.FindViewById<View>(Resource.Id.ticketContainer).Visibility = ViewStates.Gone;
                view.FindViewById<View>(Resource.Id.buttonDivider).Visibility    = ViewStates.Gone;
            }

            string[] groups = Arguments.GetStringArray("groups");
            if (groups != null)
            {
                _showGroups          = true;
                // This adapter gives each row its own view type, so a tinted row view is not
                // reused for another position.
                NonRecyclingAdapter adapter = new NonRecyclingAdapter(Context, global::Android.Resource.Layout.SimpleListItem1, groups);
                _groupListView.Adapter = adapter;
                _groupListView.ItemClick += (s, e) =>
                {
                    _groupListView.SetItemChecked(e.Position, true);
                    _selectedGroup = groups[e.Position];
                    _prevSelectedView?.SetBackgroundColor(Color.Transparent);
                    _prevSelectedView = e.View;
                    Color col = ColorHelper.PrimaryColor.ToAndroidColor();
                    // Alpha 64 of 255 gives the primary colour at about a quarter opacity as the
                    // selection tint.
                    e.View.SetBackgroundColor(new Color(col.R, col.G, col.B, (byte)64));
                    UpdateUI();
                };
            }
            else
            {
                _groupListView.Visibility = ViewStates.Gone;
                view.FindViewById<View>(Resource.Id.groupListScrollView).Visibility = ViewStates.Gone;
                view.FindViewById<View>(Resource.Id.groupListDivider).Visibility    = ViewStates.Gone;
            }

            _connectButton.Click += _connectButton_Click;
            // Sets the initial button state, which is disabled until the required input exists.
            UpdateUI();

            return view;
        }

        void _ticketEditText_EditorAction(object sender, TextView.EditorActionEventArgs e)
        {
            // Done submits directly only when there is no group list, since a group still has to
            // be picked otherwise. Any other case just hides the keyboard.
            if (e.ActionId == global::Android.Views.InputMethods.ImeAction.Done && !_showGroups)
                _connectButton.PerformClick();
            else
            {
                InputMethodManager inputManager = (InputMethodManager)Context.GetSystemService(Context.InputMethodService);
                inputManager.HideSoftInputFromWindow(_ticketEditText.WindowToken, HideSoftInputFlags.None);
            }
        }

        public override void OnResume()
        {
            base.OnResume();
            Window window = Dialog.Window;
            int width  = 0;
            Point size = new Point();
            window.WindowManager.DefaultDisplay.GetSize(size);
            // Uses 90% of the display width, capped at 1024 px. For example, 1440 gives 1296 and
            // then 1024, while 720 gives 648.
            width  = (int)(size.X * 0.9);

            // -2 is WRAP_CONTENT, so the height follows the content.
            window.SetLayout(Math.Min(1024, width), -2);
            window.SetGravity(GravityFlags.Center);
            window.SetBackgroundDrawable(new ColorDrawable(Color.Transparent));
        }
        #endregion

        #region Private Methods

        void UpdateUI()
        {
            bool enabled = false;
            bool groupsSelected = !string.IsNullOrEmpty(_selectedGroup);
            bool ticketNotEmpty = !string.IsNullOrEmpty(_ticketEditText.Text.ToString().Trim());

            // For example, with both sections shown and a group picked, a ticket of "  " trims to
            // empty and keeps the button disabled. If neither section is shown, enabled stays
            // false.
            if (_showGroups && _showTicket)
                enabled = groupsSelected && ticketNotEmpty;
            else if (_showGroups)
                enabled = groupsSelected;
            else if (_showTicket)
                enabled = ticketNotEmpty;

            _connectButton.Enabled = enabled;
        }

        void _ticketEditText_TextChanged(object sender, global::Android.Text.TextChangedEventArgs e)
        {
            UpdateUI();
        }

        void _connectButton_Click(object sender, EventArgs e)
        {
            OnConnect?.Invoke(_ticketEditText.Text.Trim(), _selectedGroup);
        }

        #endregion
    }

    class NonRecyclingAdapter : ArrayAdapter<string>
    {
        public NonRecyclingAdapter(Context context, int resource, string[] objects) : base(context, resource, objects) { }

        /// <summary>
        /// This gives one view type per item. Max keeps the count at 1 or more when the list is
        /// empty.
        /// </summary>
        public override int ViewTypeCount => Math.Max(1, this.Count);

        public override int GetItemViewType(int position)
        {
            return position; // each view type is unique for at least all visible views
        }
    }
}
