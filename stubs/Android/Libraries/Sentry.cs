// Stand-in for Sentry.Xamarin's SentryXamarin: initialisation handed on to the real Sentry SDK.
using System;

namespace Sentry
{
	public static class SentryXamarin
	{
		public static void Init(Action<SentryOptions> configureOptions) => SentrySdk.Init(configureOptions);
	}
}
