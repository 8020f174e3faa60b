/*
 * Holds fixed client settings: the answer count, alpha levels for enabled, disabled and waiting
 * states, the Sentry sample rate and the bonus timeout.
 */
using Microcharts;
using CYTEVIO.DataTypes;
using SkiaSharp;

namespace CYTEVIO.Client.Shared
{
	public static class Globals
	{
		public static int MaxAnswers => 6;
		public static float DisabledButtonAlpha => 0.3f;
		public static float DisabledImageAlpha => 0.3f;
		public static float EnabledButtonAlpha => 1.0f;
		public static float EnabledImageAlpha => 1.0f;
		public static float WaitingForTimerStartAlpha => 0.3f;

		public static double SentrySampleRate => 1.0;

		/// <summary>
		/// Unlike the other members, this is a writable field, so it can be changed at run time.
		/// </summary>
		public static int BonusPointsTimeoutSec = 5;
	}
}
