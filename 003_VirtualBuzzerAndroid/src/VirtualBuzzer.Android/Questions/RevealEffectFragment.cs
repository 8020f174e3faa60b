/*
 * Shows the revealed answer to a picture question. The first picture of the protocol's current
 * question is decoded into the card image, and the revealed answer is shown beneath it. A
 * one-letter answer to a question with more than one answer or picture is turned into the text of
 * that option. Any exception is passed to TrackError, and base view creation still runs.
 */
using Android.Animation;
using Android.Graphics.Drawables;
using Android.Views.Animations;
using AndroidX.Interpolator.View.Animation;

namespace VirtualBuzzer.Android.Questions;

using global::Android.OS;
using global::Android.Views;
using global::Android.Widget;
using CYTEVIO.Client.Shared;
using System;

public class RevealEffectFragment : BaseFragment
{
    /// <summary>
    /// Assigned in OnViewCreated; Dispose uses null-conditional calls in case assignment never
    /// happened.
    /// </summary>
    private ImageView _image = null!;
    private TextView _answer = null!;

    public override void OnCreate(Bundle savedInstanceState)
    {
        base.OnCreate(savedInstanceState);  // Always your code's 1st Line.  Do not put your code above this line.
    }

    public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
    {
        return inflater.Inflate(Resource.Layout.reveal_effect, container, false);
    }

    public override void OnViewCreated(View view, Bundle savedInstanceState)
    {
        try
        {
            _image = View.FindViewById<ImageView>(Resource.Id.image_card_reveal);
            _answer = View.FindViewById<TextView>(Resource.Id.text_view_answer);
            var question = GameActivity.Game.Protocol.CurrentQuestion;

            // Only the first picture is shown; with no question or no pictures, neither the image
            // nor the answer is set.
            if (question != null && question.Pictures != null)
            {
                var draw = global::Android.Graphics.BitmapFactory.DecodeByteArray(question.Pictures[0], 0, question.Pictures[0].Length);

                _image.SetImageBitmap(draw);

                var answer = GameActivity.Game.Protocol.RevealedAnswer.Answer;
                // Example: with AnswerOrPictureCount 4 and answer "C", 'C' minus 'A' gives 2, so
                // Answers[2] is shown. With a count of 1, a one-character answer is shown as it
                // is.
                if (question.AnswerOrPictureCount > 1 && answer.Length == 1)
                {
                    // This is a multiple choice answer that needs to be converted to the actual answer.
                    answer = question.Answers[(byte)answer[0] - (byte)'A'];
                }

                _answer.Text = answer;

            }
        }
        catch (Exception ex)
        {
            // An empty Pictures array or a letter outside the range of Answers throws inside the
            // try and ends up here.
            TrackError(ex);
        }

        base.OnViewCreated(view, savedInstanceState);
    }

    protected override void Dispose(bool disposing)
    {
        if (disposing)
        {
            _image?.Dispose();
            _answer?.Dispose();
        }

        base.Dispose(disposing);
    }
}
