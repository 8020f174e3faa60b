/*
 * Shows the local player's own leaderboard entry. It sets the score and name from the protocol's
 * LeaderboardEntry. Ranks 1, 2 and 3 also get a medal badge, a background gradient and a localized
 * place label. Any other rank, or a missing entry, leaves these views as the layout defines them.
 */
using System;
using System.Text;

using Android.App;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;
using CYTEVIO.Client.Shared;

namespace VirtualBuzzer.Android.Scores;

public class LeaderboardRank : BaseFragment
{

    private TextView _rank = null!;
    private TextView _score = null!;
    private TextView _name = null!;

    private ImageView _badge = null!;

    public override void OnCreate(Bundle savedInstanceState)
    {
        base.OnCreate(savedInstanceState);  // Always your code's 1st Line.  Do not put your code above this line.
    }

    public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
    {
        return inflater.Inflate(Resource.Layout.leaderboard_rank, container, false);
    }

    /// <summary>
    /// Views are looked up through the fragment's View property, which holds the view returned by
    /// OnCreateView and passed in here.
    /// </summary>
    public override void OnViewCreated(View view, Bundle savedInstanceState)
    {
        _rank = View.FindViewById<TextView>(Resource.Id.text_view_your_rank);
        _score = View.FindViewById<TextView>(Resource.Id.text_view_your_score);
        _name = View.FindViewById<TextView>(Resource.Id.text_view_your_name);

        _badge = View.FindViewById<ImageView>(Resource.Id.image_transition_badge);

        var entry = GameActivity.Game.Protocol.LeaderboardEntry;
        // With no entry, nothing is filled in and the layout's placeholders remain.
        if(entry != null)
        {
            _score.Text = entry.Score.ToString();
            _name.Text = entry.Name;
            // Only ranks 1 to 3 have a case; any other rank leaves the rank text, badge and
            // background unchanged.
            switch(entry.Rank)
            {
                case 1:
                    _badge.SetImageResource(Resource.Drawable.gold_medal);
                    view.SetBackgroundResource(Resource.Drawable.gold_accent_gradient);
                    _rank.Text = Activity.Resources.GetString(Resource.String.first_place);
                    break;
                case 2:
                    _badge.SetImageResource(Resource.Drawable.silver_medal);
                    view.SetBackgroundResource(Resource.Drawable.light_accent_gradient);
                    _rank.Text = Activity.Resources.GetString(Resource.String.second_place);
                    break;
                case 3:
                    _badge.SetImageResource(Resource.Drawable.bronze_medal);
                    view.SetBackgroundResource(Resource.Drawable.bronze_accent_gradient);
                    _rank.Text = Activity.Resources.GetString(Resource.String.third_place);
                    break;
            }
        }

        base.OnViewCreated(view, savedInstanceState);
    }
}
