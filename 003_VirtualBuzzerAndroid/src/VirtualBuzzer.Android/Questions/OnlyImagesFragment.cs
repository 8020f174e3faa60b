/*
 * Multiple-choice layouts whose answers are only pictures. AddAnswerViews registers up to six
 * image canvases, each with its keypad key and indicator views, in the base class's shared
 * collections. ApplyQuestionToLoadedFragment then decodes the question's picture bytes into those
 * canvases by position, and AnimateIn slides them in according to their count. Subclasses supply
 * only the layout, and any canvas missing from it is skipped.
 */
using Android.Graphics;
using Android.OS;
using Android.Views;
using Android.Widget;
using VirtualBuzzer.Android.Extensions;
using VirtualBuzzer.Android.Helper;
using VirtualBuzzer.Android.Questions;
using CYTEVIO.Client.Shared.Helpers;
using static CYTEVIO.Client.Shared.KeypadProtocol;
using CYTEVIO.DataTypes;
using Logger = VirtualBuzzer.Android.Helper.Logger;
using AndroidX.Fragment.App;

namespace VirtualBuzzer.Android.Questions
{
	public abstract class OnlyImagesFragment : MultipleChoiceBaseFragment
	{
		/// <summary>
		/// Canvas letters do not match key letters: A→KeyA, F→KeyB, E→KeyC, B→KeyD, C→KeyE, D→KeyF.
		/// This call order also fixes the index order of _answerViews, which picture loading and
		/// AnimateIn depend on.
		/// </summary>
		protected override void AddAnswerViews()
		{
			AddImageButton(Resource.Id.optImageCanvasA, KeypadKey.KeyA, Resource.Id.optImageCanvasACorrectIndicator, Resource.Id.orderIndicatorA, Resource.Id.correctOrderIndicatorA);
			AddImageButton(Resource.Id.optImageCanvasF, KeypadKey.KeyB, Resource.Id.optImageCanvasFCorrectIndicator, Resource.Id.orderIndicatorF, Resource.Id.correctOrderIndicatorF);
			AddImageButton(Resource.Id.optImageCanvasE, KeypadKey.KeyC, Resource.Id.optImageCanvasECorrectIndicator, Resource.Id.orderIndicatorE, Resource.Id.correctOrderIndicatorE);
			AddImageButton(Resource.Id.optImageCanvasB, KeypadKey.KeyD, Resource.Id.optImageCanvasBCorrectIndicator, Resource.Id.orderIndicatorB, Resource.Id.correctOrderIndicatorB);
			AddImageButton(Resource.Id.optImageCanvasC, KeypadKey.KeyE, Resource.Id.optImageCanvasCCorrectIndicator, Resource.Id.orderIndicatorC, Resource.Id.correctOrderIndicatorC);
			AddImageButton(Resource.Id.optImageCanvasD, KeypadKey.KeyF, Resource.Id.optImageCanvasDCorrectIndicator, Resource.Id.orderIndicatorD, Resource.Id.correctOrderIndicatorD);
		}

		protected override int GetCheckmarkResource()
		{
			return Resource.Drawable.ic_right6;
		}
		protected override int GetRightImageResource()
		{
			return Resource.Drawable.ic_image_right;
		}

		protected override int GetWrongImageResource()
		{
			return Resource.Drawable.ic_quit3;
		}

		protected override Color GetOrderIndicatorTextColor()
		{
			return ColorHelper.PictureOrderIndicator.ToAndroidColor();
		}

		protected override int GetDefaultOrderIndicatorBackgroundId()
		{
			return Resource.Drawable.bg_pic_circle2;
		}
		
		/// <summary>
		/// Returns early when the canvas is absent, so smaller layouts register fewer answers; the
		/// indicator views are looked up only after the canvas is found.
		/// </summary>
		void AddImageButton(int imageId, KeypadKey keyCode, int correctIndicatorId, int orderIndicatorId, int correctOrderIndicatorId)
		{
			var imgButton = View.FindViewById<ImageView>(imageId);

			if (imgButton == null)
			{
				return;
			}

			imgButton.Focusable = false;

			var correctIndicator = View.FindViewById<ImageView>(correctIndicatorId);
			// All indicators start fully transparent and empty until the base class reveals them.
			correctIndicator.Alpha = 0f;

			TextView orderIndicatorView = View.FindViewById<TextView>(orderIndicatorId);
			orderIndicatorView.Alpha = 0f;
			orderIndicatorView.Text = string.Empty;

			// A click passes the canvas and its key to the base class's shared answer handling.
			imgButton.Click += (sender, eventArgs) =>
			{
				MultipleChoiceAnswerClick(sender as View, keyCode);
			};

			TextView correctOrderIndicatorView = View.FindViewById<TextView>(correctOrderIndicatorId);
			correctOrderIndicatorView.Alpha = 0;
			correctOrderIndicatorView.Text = string.Empty;

			// Registers the canvas in each lookup the base class uses: list order, key to view,
			// view to right/wrong indicator, view to order text, and view to correct-order text.
			_answerViews.Add(imgButton);
			_answerButtonDict.Add(keyCode, imgButton);
			_answerStateImage.Add(imgButton, correctIndicator);
			_answerOrder.Add(imgButton, orderIndicatorView);
			_answerCorrectOrder[imgButton] = correctOrderIndicatorView;
		}

		public override void ApplyQuestionToLoadedFragment()
		{
			base.ApplyQuestionToLoadedFragment();

			// Picture i goes to the i-th registered canvas, and null entries leave that canvas
			// unchanged. With all six canvases present, Pictures[1] lands on canvas F, which
			// answers with KeyB.
			if (Question.Pictures != null)
			{
				for (var i = 0; i < Question.Pictures.Length; i++)
				{
					if (Question.Pictures[i] != null)
					{
						((ImageView)_answerViews[i]).SetImageBitmap(BitmapFactory.DecodeByteArray(Question.Pictures[i], 0, Question.Pictures[i].Length));
					}
				}
			}
		}

		/// <summary>
		/// Four or six views slide in as rows of two, the even index from one side and the odd
		/// index from the other. The first row starts at delayMs+100 and each later row 100 ms
		/// after it. Any other count staggers the views one at a time: three views start at
		/// delayMs, delayMs+100 and delayMs+200.
		/// </summary>
		public override void AnimateIn(int delayMs)
		{
			if (_answerViews.Count == 4)
			{
				AnimatorHelper.SlideIn(_answerViews[0], 300, delayMs + 100);
				AnimatorHelper.SlideInRtL(_answerViews[1], 300, delayMs + 100);
				AnimatorHelper.SlideIn(_answerViews[2], 300, delayMs + 200);
				AnimatorHelper.SlideInRtL(_answerViews[3], 300, delayMs + 200);

				return;
			}

			if (_answerViews.Count == 6)
			{
				AnimatorHelper.SlideIn(_answerViews[0], 300, delayMs + 100);
				AnimatorHelper.SlideInRtL(_answerViews[1], 300, delayMs + 100);
				AnimatorHelper.SlideIn(_answerViews[2], 300, delayMs + 200);
				AnimatorHelper.SlideInRtL(_answerViews[3], 300, delayMs + 200);
				AnimatorHelper.SlideIn(_answerViews[4], 300, delayMs + 300);
				AnimatorHelper.SlideInRtL(_answerViews[5], 300, delayMs + 300);
				
				return;
			}

			for (int i = 0; i < _answerViews.Count; i++)
			{
				AnimatorHelper.SlideIn(_answerViews[i], 300, delayMs + 100 * i);
			}
		}
	}
}
