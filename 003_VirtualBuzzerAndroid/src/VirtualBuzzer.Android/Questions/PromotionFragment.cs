/*
 * Shows the protocol's promotion image. The image background and its parent are tinted with the
 * picture's dark vibrant colour before the image slides in.
 */
using Android.OS;
using Android.Views;
using Android.Widget;
using AndroidX.Fragment.App;
using Microcharts;
using System;
using VirtualBuzzer.Android;
using VirtualBuzzer.Android.Helper;
using AndroidX.Palette.Graphics;
using Android.Graphics;
using Microcharts.Droid;
using CYTEVIO.DataTypes;
using VirtualBuzzer.Android.Questions;

namespace VirtualBuzzer.Android.Questions
{
	class PromotionFragment : BaseFragment
	{
		private ImageView _promotionImage;

		public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
		{
			return inflater.Inflate(Resource.Layout.fragment_promotion, container, false);
		}

		public override void OnViewCreated(View view, Bundle savedInstanceState)
		{
			_promotionImage = view.FindViewById<ImageView>(Resource.Id.promotionImage);

			Update(GameActivity.Game.Protocol.Promotion);
			
			base.OnViewCreated(view, savedInstanceState);
		}

		/// <summary>
		/// Does nothing when there is no image data or when the image view has not been found yet;
		/// OnViewCreated calls this once the view exists.
		/// </summary>
		public void Update(Promotion promotion)
		{
			if (promotion.ImageData != null && _promotionImage != null)
			{
				var bitmap = BitmapFactory.DecodeByteArray(promotion.ImageData, 0, promotion.ImageData.Length);

				_promotionImage.SetImageBitmap(bitmap);
				
				try
				{
					// Falls back to white when the palette has no dark vibrant swatch. If palette
					// generation fails, the error is tracked but the image still slides in.
					using (var palette = Palette.From(bitmap).Generate())
					{
						var darkVibrant = new global::Android.Graphics.Color(palette.GetDarkVibrantColor(Color.White.ToArgb()));

						var parentView = _promotionImage.Parent as View;

						parentView?.SetBackgroundColor(darkVibrant);
						_promotionImage.SetBackgroundColor(darkVibrant);
					}
				}
				catch (Exception e)
				{
					TrackError(e);
				}

				AnimatorHelper.SlideIn(_promotionImage, 500, 0);
			}
		}
	}
}
