/*
 * A fragment that only inflates the leaderboard_announcement layout as its view, unattached to the
 * container.
 */
using Android.OS;
using Android.Views;

namespace VirtualBuzzer.Android.Scores;

public class LeaderboardAnnouncement : BaseFragment
{
    public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
    {
        return inflater.Inflate(Resource.Layout.leaderboard_announcement, container, false);
    }
}
