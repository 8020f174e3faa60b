/*
 * Shows the player's rank, score and number of teams. Values arrive through UpdateScore, are kept
 * in fields that are also written to the saved bundle, and are drawn by
 * ApplyQuestionToLoadedFragment once the view is ready. If they arrive earlier, OnViewCreated
 * draws the stored values. Branding colours from the protocol tint the value backgrounds, and also
 * the labels when branding is enabled. Each draw hides the three blocks and fades them back in one
 * after another.
 */
using System;
using Android.OS;
using Android.Views;
using AndroidX.Core.Graphics;
using CYTEVIO.Client.Shared.Helpers;
using CYTEVIO.DataTypes;
using VirtualBuzzer.Android.Extensions;
using VirtualBuzzer.Android.Helper;

namespace VirtualBuzzer.Android.Questions
{
	public class ScoreFragment : BaseFragment
	{
		/// <summary>
		/// Set at the end of view setup; UpdateScore draws only once it is true.
		/// </summary>
		protected bool FragmentReady;
		private global::Android.Widget.LinearLayout _rankBackgroundView;
		private global::Android.Widget.LinearLayout _scoreBackgroundView;
		private int _rank;
		private int _score;
		private int _teams;
		private int _questions;
		private global::Android.Widget.TextView _rankView;
		private global::Android.Widget.TextView _scoreView;
		private global::Android.Widget.TextView _teamsView;

		public override View OnCreateView(LayoutInflater inflater, ViewGroup container,
			Bundle savedInstanceState)
		{
			return inflater.Inflate(Resource.Layout.layout_score, container, false);
		}

		public override void OnViewCreated(View view, Bundle savedInstanceState)
		{
			try
			{
				if (savedInstanceState != null)
				{
					_savedInstance = savedInstanceState;
				}

				_rankView = View.FindViewById<global::Android.Widget.TextView>(Resource.Id.rank_value);
				_scoreView = View.FindViewById<global::Android.Widget.TextView>(Resource.Id.score_value);
				_teamsView = View.FindViewById<global::Android.Widget.TextView>(Resource.Id.teams_label);

				if (_savedInstance != null)
				{
					// Stored values come back only when the bundle holds the marker key that
					// OnSaveInstanceState writes.
					if (_savedInstance.ContainsKey(GetType().Name))
					{
						_rank = _savedInstance.GetInt("rank");
						_score = _savedInstance.GetInt("score");
						_teams = _savedInstance.GetInt("totalPlayers");
						_questions = _savedInstance.GetInt("questionRemaining");
					}
				}

				_rankBackgroundView = View.FindViewById<global::Android.Widget.LinearLayout>(Resource.Id.rank_background);
				_scoreBackgroundView = View.FindViewById<global::Android.Widget.LinearLayout>(Resource.Id.score_background);

				DeviceBranding branding = GameActivity.Game.Protocol.Branding;

				// SrcAtop paints the theme colour over the background drawable's opaque pixels, so
				// the drawable keeps its shape.
				_scoreView.Background.SetColorFilter(BlendModeColorFilterCompat.CreateBlendModeColorFilterCompat(
					branding.ThemeBackgroundColor.ToAndroidColor(), BlendModeCompat.SrcAtop));
				_rankView.Background.SetColorFilter(BlendModeColorFilterCompat.CreateBlendModeColorFilterCompat(
					branding.ThemeBackgroundColor.ToAndroidColor(), BlendModeCompat.SrcAtop));

				var rankLabel = View.FindViewById<global::Android.Widget.TextView>(Resource.Id.rank_label);

				// Label colours change only with branding enabled, while the value backgrounds are
				// tinted either way.
				if (branding.Enabled)
				{
					rankLabel.SetTextColor(branding.ScoreboardLabelTextColor.ToAndroidColor());
				}

				var scoreLabel = View.FindViewById<global::Android.Widget.TextView>(Resource.Id.score_label);

				if (branding.Enabled)
				{
					scoreLabel.SetTextColor(branding.ScoreboardLabelTextColor.ToAndroidColor());
				}

				FragmentReady = true;

				// Draws whatever is stored, which is all zeros when nothing was restored or
				// received yet.
				ApplyQuestionToLoadedFragment(_rank, _score, _teams, _questions);

				base.OnViewCreated(view, savedInstanceState);
			}
			catch (Exception e)
			{
				// A failure before FragmentReady is set leaves it false, so later UpdateScore
				// calls only store values.
				TrackError(e);
			}
		}

		public void ApplyQuestionToLoadedFragment(int rank, int score, int totalPlayers, int questionsRemaining)
		{
			// Hiding all three blocks first lets every draw replay the fade sequence.
			_rankBackgroundView.Visibility = ViewStates.Invisible;
			_scoreBackgroundView.Visibility = ViewStates.Invisible;
			_teamsView.Visibility = ViewStates.Invisible;

			// English inserts Ordinal.ToString(rank) into the suffix format. Other languages use
			// their own strings for ranks 1 to 3 and a numbered format for the rest; rank 4, for
			// example, fills scoreboard_positionnumber with 4.
			if (System.Globalization.CultureInfo.CurrentUICulture.TwoLetterISOLanguageName.ToLower() == "en")
			{
				_rankView.Text =
					string.Format(Activity.Resources.GetString(Resource.String.scoreboard_positionsuffix),
						Ordinal.ToString(rank));
			}
			else
			{
				if (rank == 1)
				{
					_rankView.Text = Activity.Resources.GetString(Resource.String.scoreboard_positiononeth);
				}
				else if (rank == 2)
				{
					_rankView.Text = Activity.Resources.GetString(Resource.String.scoreboard_positiontwoeth);
				}
				else if (rank == 3)
				{
					_rankView.Text = Activity.Resources.GetString(Resource.String.scoreboard_positiontheeth);
				}
				else
				{
					_rankView.Text =
						string.Format(Activity.Resources.GetString(Resource.String.scoreboard_positionnumber),
							rank);
				}
			}

			_scoreView.Text = score.ToString();
			_teamsView.Text =
				string.Format(Activity.Resources.GetString(Resource.String.scoreboard_teamsplaying),
					totalPlayers);

			// The score fades in over 500 ms, then the rank, then the team count, each starting
			// when the previous one ends, about 1.5 s in total.
			AnimatorHelper.FadeIn(_scoreBackgroundView, 500).WithEndAction(new Java.Lang.Runnable(() =>
			{
				AnimatorHelper.FadeIn(_rankBackgroundView, 500).WithEndAction(new Java.Lang.Runnable(() =>
				{
					AnimatorHelper.FadeIn(_teamsView, 500);
				}));
			}));
		}

		/// <summary>
		/// Can be called before the view exists: the values are stored and drawn later by
		/// OnViewCreated.
		/// </summary>
		public void UpdateScore(int rank, int score, int totalPlayers, int questionsRemaining)
		{
			_rank = rank;
			_score = score;
			_teams = totalPlayers;
			_questions = questionsRemaining;

			if (FragmentReady)
			{
				ApplyQuestionToLoadedFragment(_rank, _score, _teams, _questions);
			}
		}

		public override void OnSaveInstanceState(Bundle outState)
		{
			// The marker key tells OnViewCreated that the four values below were saved.
			outState.PutBoolean(GetType().Name, true);
			outState.PutInt("rank", _rank);
			outState.PutInt("score", _score);
			outState.PutInt("totalPlayers", _teams);
			outState.PutInt("questionRemaining", _questions);

			base.OnSaveInstanceState(outState);
		}
	}
}
