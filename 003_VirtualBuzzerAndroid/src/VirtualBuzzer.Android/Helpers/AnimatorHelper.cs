/*
 * Provides view animations for the app's screens: slides across the display width, fades, zooms,
 * flips, wiggles, shakes and repeating pulses. Most methods reject a null view with an
 * ArgumentException and set the view's starting state themselves. They then either start the
 * animation or return a ViewPropertyAnimator that Android starts on the next frame, so callers can
 * chain more settings or listeners. Slide distances come from GetDisplaySize, which reads the
 * default display of MainActivity.Current, so that activity must be set before any slide is used.
 * The pulse loop reposts itself on the main looper until its view leaves the window.
 */
using Android.Animation;
using Android.App;
using Android.Graphics;
using Android.OS;
using Android.Util;
using Android.Views;
using Android.Widget;
using AndroidX.Interpolator.View.Animation;
using System;
using System.Threading.Tasks;
using static Android.Graphics.BlurMaskFilter;
using static Android.Views.ViewGroup;

namespace VirtualBuzzer.Android.Helper
{
    public static class AnimatorHelper
    {
        /// <summary>
        /// Shared message for the ArgumentException thrown when a method gets a null view.
        /// </summary>
        private static string NullViewMsg = "View is null in animator";

        /// <summary>
        /// Slides the view in from the left edge of the screen to its laid-out position. Being
        /// async void, it returns to the caller at the delay and cannot be awaited.
        /// </summary>
        public static async void SlideIn(View view, int durationMs = 500, int delayMs = 0)
        {
            if (view is null)
            {
                throw new ArgumentException(NullViewMsg);
            }
            var displaySize = GetDisplaySize();
            // Moves in x from minus the display width to zero, e.g. on a 1080 px wide display from
            // -1080 to 0, so the view begins fully off screen.
            var animator = new global::Android.Views.Animations.TranslateAnimation(-displaySize.X, 0, 0, 0);
            // Start off screen to the left
            if (delayMs > 0)
            {
                // The view stays hidden while the delay runs, so it does not flash at its final
                // position; the AnimationStart handler shows it once movement begins.
                view.Visibility = ViewStates.Invisible;
                animator.AnimationStart += (sender, args) =>
                {
                    view.Visibility = ViewStates.Visible;
                };
            } 
            else
            {
                view.Visibility = ViewStates.Visible;
            }
            animator.Duration = durationMs;
            // Add some extra animation
            animator.Interpolator = new global::Android.Views.Animations.OvershootInterpolator(1.2F);
            if (delayMs > 0)
            {
                // The delay is awaited here rather than set as a start offset on the animation, so
                // StartAnimation only runs after it.
                await Task.Delay(delayMs);
            }

            view.StartAnimation(animator);
        }

        /// <summary>
        /// Mirror of SlideIn that enters from the right edge, starting one display width to the
        /// right of the final position.
        /// </summary>
        public static async void SlideInRtL(View view, int durationMs = 500, int delayMs = 0)
        {
            if (view is null)
            {
                throw new ArgumentException(NullViewMsg);
            }
            var displaySize = GetDisplaySize();
            var animator = new global::Android.Views.Animations.TranslateAnimation(displaySize.X, 0, 0, 0);
            // Start off screen to the right
            if (delayMs > 0)
            {
                view.Visibility = ViewStates.Invisible;
                animator.AnimationStart += (sender, args) =>
                {
                    view.Visibility = ViewStates.Visible;
                };
            }
            else
            {
                view.Visibility = ViewStates.Visible;
            }
            animator.Duration = durationMs;
            // Add some extra animation
            animator.Interpolator = new global::Android.Views.Animations.OvershootInterpolator(1.2F);
            if (delayMs > 0)
            {
                await Task.Delay(delayMs);
            }

            view.StartAnimation(animator);
        }

        /// <summary>
        /// Animates the view's x property from leftMarginPercent of the display width to one full
        /// width further. For example, width 1080 and 0.1 move it from 108 to 1188, which is off
        /// screen. The returned animator is already started, so callers can attach listeners to
        /// learn when it ends.
        /// </summary>
        public static Animator SlideOut(View view, int durationMs = 500, int delayMs = 0, float leftMarginPercent = 0)
        {
            if (view is null)
            {
                throw new ArgumentException(NullViewMsg);
            }
            var displaySize = GetDisplaySize();
            var animator = ObjectAnimator.OfFloat(view, "x",
                displaySize.X * leftMarginPercent,
                displaySize.X * leftMarginPercent + displaySize.X);
            animator.StartDelay = delayMs;
            animator.SetDuration(durationMs);
            // AnticipateInterpolator pulls the view back slightly before it moves off.
            animator.SetInterpolator(new global::Android.Views.Animations.AnticipateInterpolator(1.2F));
            animator.Start();

            return animator;
        }

        /// <summary>
        /// Returns the display size in pixels, filled in by Display.GetSize.
        /// </summary>
        public static Point GetDisplaySize()
        {
            var display = MainActivity.Current.WindowManager.DefaultDisplay;
            var result = new Point();
            display.GetSize(result);
            return result;
        }

        /// <summary>
        /// Converts the display size from pixels to density-independent units by dividing by the
        /// density and truncating, e.g. 1080 px at density 2.625 gives 411.
        /// </summary>
        public static Point GetDisplayDipSize()
        {
            var display = MainActivity.Current.WindowManager.DefaultDisplay;
            var point = new Point();
            display.GetSize(point);  
            var displayMetrics = new DisplayMetrics();
            display.GetMetrics(displayMetrics);   
            return new Point
            (
                (int)(point.X / displayMetrics.Density),
                (int)(point.Y / displayMetrics.Density)
             );
        }

        /// <summary>
        /// Resets the view to visible, full size and opaque, then grows it to endScale while fading
        /// it to transparent. The view stays Visible at alpha 0 afterwards.
        /// </summary>
        public static ViewPropertyAnimator FadeAndZoomOut(this View view, int durationMs = 500, float endScale = 2.25F, int delayMs = 0)
        {
            if (view is null)
            {
                throw new ArgumentException(NullViewMsg);
            }
            view.Visibility = ViewStates.Visible;
            view.ScaleX = 1;
            view.ScaleY = 1;
            view.Alpha = 1;

            return view.Animate().ScaleX(endScale).ScaleY(endScale).Alpha(0).SetDuration(durationMs).SetStartDelay(delayMs);
        }

        /// <summary>
        /// Starts the view at startScale and transparent, then shrinks it to normal size while
        /// fading it in, with a slight overshoot past normal size.
        /// </summary>
        public static ViewPropertyAnimator FadeAndZoomIn(this View view, int durationMs = 425, float startScale = 5)
        {
            if (view is null)
            {
                throw new ArgumentException(NullViewMsg);
            }
            view.Visibility = ViewStates.Visible;
            view.ScaleX = startScale;
            view.ScaleY = startScale;
            view.Alpha = 0;

            return view.Animate().SetInterpolator(new global::Android.Views.Animations.OvershootInterpolator(1F)).
                                  ScaleX(1).ScaleY(1).Alpha(1).SetDuration(durationMs);
        }

        /// <summary>
        /// Like FadeAndZoomIn, but with a stronger overshoot and the pivot set to the view's
        /// center.
        /// </summary>
        public static ViewPropertyAnimator AppearWithOvershoot(View view, int durationMs = 425, float startScale = 5)
        {
            if (view is null)
            {
                throw new ArgumentException(NullViewMsg);
            }
            view.Visibility = ViewStates.Visible;
            view.ScaleX = startScale;
            view.ScaleY = startScale;
            view.Alpha = 0;
            // Width and Height are zero before layout, which puts the pivot at the top-left
            // corner.
            view.PivotX = view.Width / 2;
            view.PivotY = view.Height / 2;   

            return view.Animate().SetInterpolator(new global::Android.Views.Animations.OvershootInterpolator(2)).
                                  ScaleX(1).ScaleY(1).Alpha(1).SetDuration(durationMs);
        }

        /// <summary>
        /// Sets alpha to 0 before making the view visible, so it cannot appear at full opacity
        /// before the fade starts.
        /// </summary>
        public static ViewPropertyAnimator FadeIn(this View view, int durationMs = 200)
        {
            if (view is null)
            {
                throw new ArgumentException(NullViewMsg);
            }
            view.Alpha = 0;
            view.Visibility = ViewStates.Visible;
            return view.Animate().Alpha(1).SetDuration(durationMs);
        }

        /// <summary>
        /// Only changes alpha; visibility is left as it is, unlike in FadeOutAndHide.
        /// </summary>
        public static ViewPropertyAnimator FadeOut(View view, int durationMs = 200)
        {
            if (view is null)
            {
                throw new ArgumentException(NullViewMsg);
            }
            return view.Animate().Alpha(0).SetDuration(durationMs);
        }

        /// <summary>
        /// When the fade ends, the end action sets endViewState, which is Invisible unless the
        /// caller passes another state. Alpha stays 0, so FadeIn or a similar method is needed to
        /// show the view again.
        /// </summary>
        public static void FadeOutAndHide(View view, int durationMs = 200, ViewStates endViewState = ViewStates.Invisible)
        {
            if (view is null)
            {
                throw new ArgumentException(NullViewMsg);
            }
            view.Animate().Alpha(0).SetDuration(durationMs).WithEndAction(new Java.Lang.Runnable(() =>
            {
                view.Visibility = endViewState;
            }));
        }

        /// <summary>
        /// Fades the view out, runs action while it is transparent so its content can be swapped,
        /// then fades it back in. The whole effect takes twice durationMs, 400 ms by default.
        /// </summary>
        public static void FadeOutChangeAndFadeIn(View view, Action action, int durationMs = 200)  
        {
            if (view is null)
            {
                throw new ArgumentException(NullViewMsg);
            }
            view.Animate().Alpha(0).SetDuration(durationMs).WithEndAction(new Java.Lang.Runnable(() =>
            {
                action.Invoke();
                view.Animate().Alpha(1).SetDuration(durationMs);
            }));
        }

        /// <summary>
        /// Turns the view edge-on at 90 degrees, runs action to change its content, jumps to -90
        /// and turns back to 0. The new content therefore appears to come from the other side, like
        /// a card being flipped.
        /// </summary>
        public static void FlipAndChange(View view, Action action, int durationMs = 200)
        {
            if (view is null)
            {
                throw new ArgumentException(NullViewMsg);
            }
            view.Animate().RotationY(90).SetDuration(durationMs).WithEndAction(new Java.Lang.Runnable(() =>
            {
                action.Invoke();
                view.RotationY = -90;
                view.Animate().RotationY(0).SetDuration(durationMs);
            }));
        }

        /// <summary>
        /// Animates alpha to any given value without touching visibility.
        /// </summary>
        public static ViewPropertyAnimator FadeTo(View view, float alpha, int durationMs = 200)
        {
            if (view is null)
            {
                throw new ArgumentException(NullViewMsg);
            }
            return view.Animate().Alpha(alpha).SetDuration(durationMs);
        }

        /// <summary>
        /// Starts an endless view animation that fades between full and 0.2 alpha and scales
        /// between 1 and 1.1 around the center, reversing each cycle. It runs until the view's
        /// animation is cleared or replaced.
        /// </summary>
        public static void FadeInAndOut(View view, int durationMs = 200)
        {
            if (view is null)
            {
                throw new ArgumentException(NullViewMsg);
            }
            var fadeInOut = new global::Android.Views.Animations.AlphaAnimation(1.0F, 0.2F);
            fadeInOut.RepeatMode = global::Android.Views.Animations.RepeatMode.Reverse;
            fadeInOut.RepeatCount = -1; // Repeats until the end of time.
            fadeInOut.Duration = durationMs;
            fadeInOut.Interpolator = new global::Android.Views.Animations.LinearInterpolator();

            var scale = new global::Android.Views.Animations.ScaleAnimation(1.0F,
                1.1F,
                1.0F,
                1.1F,
                global::Android.Views.Animations.Dimension.RelativeToSelf,
                0.5F,
                global::Android.Views.Animations.Dimension.RelativeToSelf,
                0.5F);

            scale.RepeatMode = global::Android.Views.Animations.RepeatMode.Reverse;
            scale.RepeatCount = -1; // Repeats until the end of time.
            scale.Duration = durationMs;
            scale.Interpolator = new global::Android.Views.Animations.LinearInterpolator();

            var animations = new global::Android.Views.Animations.AnimationSet(true);
            animations.AddAnimation(fadeInOut);
            animations.AddAnimation(scale);

            view.StartAnimation(animations);
        }

        /// <summary>
        /// Presses the view down to scale and then back to 1, each half taking durationMs, so a
        /// press lasts 240 ms by default.
        /// </summary>
        public static void ButtonPress(View buttonOrImage, int durationMs = 120, float scale = 0.95F)
        {
            if (buttonOrImage is null)
            {
                throw new ArgumentException(NullViewMsg);
            }
            buttonOrImage.Animate()
                .ScaleX(scale)
                .ScaleY(scale)
                .SetDuration(durationMs)
                .WithEndAction(new Java.Lang.Runnable(() =>
                 {
                     buttonOrImage.Animate()
                         .ScaleX(1.0F)
                         .ScaleY(1.0F)
                         .SetDuration(durationMs)
                         .Start();
                 }))
                .Start();
        }

        /// <summary>
        /// Shrinks the view to nothing and then hides it. Scale stays 0, so any method that shows
        /// it again must reset ScaleX and ScaleY, as FadeAndZoomIn and AppearWithOvershoot do.
        /// </summary>
        public static void ShrinkAndHide(View buttonOrImage, int durationMs=175)
        {
            if (buttonOrImage is null)
            {
                throw new ArgumentException(NullViewMsg);
            }
            buttonOrImage.Animate()
                .ScaleX(0)
                .ScaleY(0)
                .SetDuration(durationMs)
                .WithEndAction(new Java.Lang.Runnable(() =>
                {
                    buttonOrImage.Visibility = ViewStates.Invisible;
                }))
                .Start();
        }

        /// <summary>
        /// Grows the view from 1 to scale over 220 ms, then shrinks it back to 1 through one
        /// reversed repeat, 440 ms in all.
        /// </summary>
        public static void Pulse(this View view, float scale)
        {
            // Resets scale first, so a pulse started during another one begins from normal size.
            view.ScaleX = view.ScaleY = 1;

            var oa = ObjectAnimator.OfPropertyValuesHolder(view,
                PropertyValuesHolder.OfFloat("scaleX", scale),
                PropertyValuesHolder.OfFloat("scaleY", scale));
            oa.SetDuration(220);
            oa.SetInterpolator(new FastOutSlowInInterpolator());
            oa.RepeatCount = 1;
            oa.RepeatMode = ValueAnimatorRepeatMode.Reverse;
            oa.Start();
        }

        /// <summary>
        /// Rotates the view from 0 to toAngle around its center. This is a view animation, so the
        /// Rotation property is unchanged and FillAfter only keeps the drawn result at the final
        /// angle.
        /// </summary>
        public static void Rotate(View view, float toAngle, long duration = 250L)
        {
            var rotateAnimation = new global::Android.Views.Animations.RotateAnimation(0,
                toAngle,
                global::Android.Views.Animations.Dimension.RelativeToSelf,
                0.5F,
                global::Android.Views.Animations.Dimension.RelativeToSelf,
                0.5F);
            rotateAnimation.Interpolator = new global::Android.Views.Animations.LinearInterpolator();
            rotateAnimation.Duration = duration;
            rotateAnimation.FillAfter = true;
            view.StartAnimation(rotateAnimation);
        }

        /// <summary>
        /// Swings the view between -angle and angle in four passes of 100 ms each, because
        /// RepeatCount 3 adds three reversed passes to the first.
        /// </summary>
        public static void Wiggle(this View view, float angle = 8F)
        {
            var interpolator = new global::Android.Views.Animations.LinearInterpolator();
            var rotateAnimation = new global::Android.Views.Animations.RotateAnimation(-angle,
                angle,
                global::Android.Views.Animations.Dimension.RelativeToSelf,
                0.5F,
                global::Android.Views.Animations.Dimension.RelativeToSelf,
                0.5F);
            rotateAnimation.Interpolator = interpolator;
            rotateAnimation.Duration = 100;
            rotateAnimation.FillAfter = true;
            // The passes go -angle to angle, back, forward, back, so the swing ends at -angle,
            // which is where the rotate-back animation starts.
            rotateAnimation.RepeatCount = 3;
            rotateAnimation.RepeatMode = global::Android.Views.Animations.RepeatMode.Reverse;

            // Once the swing ends, a 100 ms animation turns the view from -angle back to 0 and
            // replaces the filled-after swing.
            rotateAnimation.AnimationEnd += (sender, eventArgs) =>
            {
                var rotateBackAnimation = new global::Android.Views.Animations.RotateAnimation(-angle,
                    0,
                    global::Android.Views.Animations.Dimension.RelativeToSelf,
                    0.5F,
                    global::Android.Views.Animations.Dimension.RelativeToSelf,
                    0.5F);
                rotateBackAnimation.Interpolator = interpolator;
                rotateBackAnimation.Duration = 100;
                view.StartAnimation(rotateBackAnimation);
            };

            view.StartAnimation(rotateAnimation);
        }

        /// <summary>
        /// Moves the view sideways through shrinking offsets of 25, 15 and 6 pixels each way over
        /// 500 ms, ending at translation 0.
        /// </summary>
        public static void Shake(View view)
        {
            var translation = ObjectAnimator.OfFloat(view,
                "translationX",
                0,
                25,
                -25,
                25,
                -25,
                15,
                -15,
                6,
                -6,
                0);
            translation.SetDuration(500).Start();
        }

        /// <summary>
        /// Starts two offset pulse loops; if either image is null, neither starts.
        /// </summary>
        public static void StartPulsing(ImageView image1, ImageView image2)
        {
            if (image1 is null || image2 is null)
            {
                return;
            }
            AnimatePulseLoop(image1, 0);
            // The 2000 ms offset is half of the 4000 ms cycle, so the two images pulse
            // alternately.
            AnimatePulseLoop(image2, 2000);
        }

        /// <summary>
        /// Posts a local function to the main looper that plays one pulse and reposts itself every
        /// 4000 ms. Each run first checks that the view is still attached, so the loop ends when
        /// the view leaves the window. It also never starts if the view is not attached when the
        /// first run fires.
        /// </summary>
        private static void AnimatePulseLoop(ImageView imageView, int initialDelayMs)
        {
            var handler = new Handler(Looper.MainLooper);

            void PulseAndRepeat()
            {
                if (!imageView.IsAttachedToWindow)
                {
                    return;
                }
                AnimatePulse(imageView);
                handler.PostDelayed(PulseAndRepeat, 4000L);
            }

            handler.PostDelayed(PulseAndRepeat, initialDelayMs);
        }

        /// <summary>
        /// One 4000 ms pulse: the image doubles in size while its alpha rises from 0 to 1 and falls
        /// back to 0. It is invisible at both ends, so the next pulse starts without a visible
        /// jump.
        /// </summary>
        private static void AnimatePulse(ImageView imageView)
        {
            imageView.ScaleX = 1f;
            imageView.ScaleY = 1f;
            imageView.Alpha = 0f;

            var scaleX = ObjectAnimator.OfFloat(imageView, "scaleX", 1f, 2f);
            var scaleY = ObjectAnimator.OfFloat(imageView, "scaleY", 1f, 2f);
            var alpha = ObjectAnimator.OfFloat(imageView, "alpha", 0f, 1f, 0f);

            // Matches the repost interval in AnimatePulseLoop, so each pulse ends as the next one
            // begins.
            var duration = 4000L;
            scaleX.SetDuration(duration);
            scaleY.SetDuration(duration);
            alpha.SetDuration(duration);

            var interpolator = new global::Android.Views.Animations.AccelerateDecelerateInterpolator();
            scaleX.SetInterpolator(interpolator);
            scaleY.SetInterpolator(interpolator);
            alpha.SetInterpolator(interpolator);

            AnimatorSet animSet = new();
            animSet.PlayTogether(scaleX, scaleY, alpha);
            animSet.Start();
        }
    }
}
