/*
 * Shows a question as a single banner image. The layout is inflated, and once the view exists the
 * image view is looked up and any open soft keyboard is closed. When a question is applied, the
 * first attached picture is decoded from bytes into the banner, or the banner is hidden if there
 * are no pictures. Animating in slides the banner in only while it is visible. Ending a question
 * and revealing the answer change nothing.
 */
using System;
using Android.Animation;
using Android.OS;
using Android.Views;
using Android.Widget;
using Android.Graphics;
using CYTEVIO.DataTypes;
using VirtualBuzzer.Android.Helper;

namespace VirtualBuzzer.Android.Questions
{
    public class BannerFragment : QuestionFragment
    {
        /// <summary>
        /// Assigned in OnViewCreated; the question and animation methods depend on that having run
        /// first.
        /// </summary>
        private ImageView? _bannerImage;

        public override View? OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            return inflater.Inflate(Resource.Layout.fragment_banner, container, false);
        }

        public override void OnViewCreated(View view, Bundle savedInstanceState)
        {
            // The lookup goes through the fragment's View, which is set from OnCreateView's return
            // value by this point.
            _bannerImage = View.FindViewById<ImageView>(Resource.Id.Img_Banner);
            DismissKeyboard();
            base.OnViewCreated(view, savedInstanceState);
        }

        private void DismissKeyboard()
        {
            // Keyboard hiding needs the window token of whichever view currently holds focus; with
            // no focused view there is nothing to hide.
            var view = Activity?.CurrentFocus;
            if (view != null)
            {
                (Activity.GetSystemService(global::Android.Content.Context.InputMethodService) as global::Android.Views.InputMethods.InputMethodManager)
                    ?.HideSoftInputFromWindow(view.WindowToken, 0);
            }
        }

        public override void ApplyQuestionToLoadedFragment()
        {
            // Hiding the banner also makes AnimateIn skip it.
            if (!Question.HasPictures)
            {
                _bannerImage!.Visibility = ViewStates.Gone;
                return;
            }

            _bannerImage!.Visibility = ViewStates.Visible;

            // Only the first picture is shown, e.g. a question with three pictures displays
            // Pictures[0] alone.
            var picture = Question.Pictures[0];
            var bitmap = BitmapFactory.DecodeByteArray(picture, 0, picture.Length);
            _bannerImage.SetImageBitmap(bitmap);

            try
            {
                if (GameActivity.Game.Protocol.Branding != null)
                {
                    var bg = GameActivity.Game.Protocol.Branding.BackgroundImage;
                }
            }
            catch (Exception ex)
            {
                TrackError(ex);
            }
        }

        public override void AnimateIn(int delayMs)
        {
            if (_bannerImage != null && _bannerImage.Visibility != ViewStates.Gone)
            {
                AnimatorHelper.SlideIn(_bannerImage, 500, delayMs);
            }
        }

        public override void EndQuestion()
        {
        }

        public override void RevealAnswerToLoadedFragment(CorrectAnswer answer)
        {
        }
    }

}
