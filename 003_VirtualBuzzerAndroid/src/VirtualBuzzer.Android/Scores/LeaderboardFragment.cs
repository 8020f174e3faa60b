/*
 * Shows the leaderboard. The names and scores of up to three top entries go on podium boards, and
 * the local player's rank and score are shown below them. The rank and score backgrounds are
 * tinted with the branding theme colour, and the label colours change only when branding is
 * enabled. Every board is hidden during setup, and ShowBoards then reveals them one at a time, one
 * second apart, but only for places that have an entry. Exceptions in either method go to
 * TrackError.
 */
using Android.OS;
using Android.Views;
using Android.Widget;
using AndroidX.Core.Graphics;
using CYTEVIO.Client.Shared;
using CYTEVIO.DataTypes;
using Application = Android.App.Application;
using VirtualBuzzer.Android.Extensions;

namespace VirtualBuzzer.Android.Scores;

using global::Android.Content;
using System;
using System.Threading.Tasks;

class LeaderboardFragment : BaseFragment
{
    /// <summary>
    /// The three arrays are matched by index, from first to third place, so top entry i fills name
    /// i and score i and is revealed on board i.
    /// </summary>
    private TextView[] _playerNameViews = null!;
    private TextView[] _playerScoreViews = null!;
    private View[] _topThreeBoards = null!;

    private TextView _yourRankView = null!;
    private TextView _yourScoreView = null!;

    public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
    {
        return inflater.Inflate(Resource.Layout.leaderboard, container, false);
    }

    public override void OnViewCreated(View view, Bundle savedInstanceState)
    {
        try
        {
            if(GameActivity.Game.Protocol == null)
            {
                // This activity cannot display if Game.Protocol is null, close it.
                TrackError(new Exception($"Game.Protocol is null in OnViewCreated, closing activity."));
                Activity.Finish();
            }

            _playerNameViews = new TextView[]
            {
                view.FindViewById<TextView>(Resource.Id.text_view_player_name1),
                view.FindViewById<TextView>(Resource.Id.text_view_player_name2),
                view.FindViewById<TextView>(Resource.Id.text_view_player_name3)
            };

            _playerScoreViews = new TextView[]
            {
                view.FindViewById<TextView>(Resource.Id.text_view_player_score1),
                view.FindViewById<TextView>(Resource.Id.text_view_player_score2),
                view.FindViewById<TextView>(Resource.Id.text_view_player_score3)
            };

            _topThreeBoards = new View[]
            {
                view.FindViewById<View>(Resource.Id.place_one_board),
                view.FindViewById<View>(Resource.Id.place_two_board),
                view.FindViewById<View>(Resource.Id.place_three_board)
            };
            
            Leaderboard? leaderboard = GameActivity.Game.Protocol!.Leaderboard;
            if(leaderboard != null)
            {
                int i = 0;

                // Entries are written in order, with i as the place index. With fewer than three
                // entries, the remaining views keep their layout text.
                foreach (LeaderboardEntry e in leaderboard.TopEntries)
                {
                    _playerNameViews[i].Text = e.Name;
                    _playerScoreViews[i].Text = e.Score.ToString();
                    i++;
                }
            }

            _yourRankView = view.FindViewById<TextView>(Resource.Id.text_view_your_rank);
            _yourScoreView = view.FindViewById<TextView>(Resource.Id.text_view_your_score);

            // When there is no leaderboard, both texts are set to null, which leaves them empty.
            _yourRankView.Text = leaderboard is null ? null : leaderboard.YourEntry.Rank.ToString();
            _yourScoreView.Text = leaderboard is null ? null : leaderboard.YourEntry.Score.ToString();

            LinearLayout containerYourRank = view.FindViewById<LinearLayout>(Resource.Id.linerLayout_your_rank);
            LinearLayout containerYourScore = view.FindViewById<LinearLayout>(Resource.Id.linearLayout_your_score);

            DeviceBranding branding = GameActivity.Game.Protocol.Branding;

            // SrcAtop paints the theme colour only where the background drawable is opaque, so the
            // shape stays and only its colour changes. This tint is applied whether or not
            // branding is enabled.
            _yourScoreView.Background.SetColorFilter(BlendModeColorFilterCompat.CreateBlendModeColorFilterCompat(branding.ThemeBackgroundColor.ToAndroidColor(), AndroidX.Core.Graphics.BlendModeCompat.SrcAtop));
            _yourRankView.Background.SetColorFilter(BlendModeColorFilterCompat.CreateBlendModeColorFilterCompat(branding.ThemeBackgroundColor.ToAndroidColor(), AndroidX.Core.Graphics.BlendModeCompat.SrcAtop));

            TextView leaderboardRankLabel = View.FindViewById<TextView>(Resource.Id.textview_leaderboard_rank);
            // The label colours are changed only for enabled branding; otherwise the layout's
            // colours remain.
            if (branding.Enabled)
            {
                leaderboardRankLabel.SetTextColor(branding.ScoreboardLabelTextColor.ToAndroidColor());
            }

            TextView leaderboardScoreLabel = View.FindViewById<TextView>(Resource.Id.textView_score_title);
            if (branding.Enabled)
            {
                leaderboardScoreLabel.SetTextColor(branding.ScoreboardLabelTextColor.ToAndroidColor());
            }
            
            // Leaderboard is animated so always hide the shown boards.
            foreach(View v in _topThreeBoards) {
                v.Visibility = ViewStates.Invisible;
            }

            // ShowBoards is async void and is not awaited, so this method returns while the
            // reveals are still running. A null leaderboard makes ShowBoards throw inside its own
            // try block, where TrackError catches it.
            ShowBoards(leaderboard!);
        }
        catch (Exception ex)
        {
            TrackError(ex);
        }

        base.OnViewCreated(view, savedInstanceState);
    }

    /// <summary>
    /// Each reveal waits one second before it starts, so boards appear at about 1, 2 and 3 seconds.
    /// For example, with two entries the first and second boards appear and the third stays
    /// invisible. All reveals use the same FadeAndZoomIn arguments.
    /// </summary>
    private async void ShowBoards(Leaderboard board)
    {
        try
        {
            // Delay's prevent quick flipping.
            if (board.TopEntries.Length > 0) {
                await Task.Delay(1000);
                Helper.AnimatorHelper.FadeAndZoomIn(_topThreeBoards[0], 425, 5f);
            }

            if (board.TopEntries.Length > 1) {
                await Task.Delay(1000);
                Helper.AnimatorHelper.FadeAndZoomIn(_topThreeBoards[1], 425, 5f);
            }

            if (board.TopEntries.Length > 2) {
                await Task.Delay(1000);
                Helper.AnimatorHelper.FadeAndZoomIn(_topThreeBoards[2], 425, 5f);
            }
        }
        catch(Exception ex)
        {
            this.TrackError(ex);
        }
    }
}
