/*
 * Provides three RGBA button palettes, each six entries long, the same as Globals.MaxAnswers.
 */
using CYTEVIO.DataTypes;
using UniColor = CYTEVIO.DataTypes.UniColor;


namespace CYTEVIO.Client.Shared
{
	public static class ColorScheme
	{
		public static UniColor[] ButtonSchemeDesktop
		{
			get
			{
				// Each getter builds a new array on every access, so a caller can change it
				// without affecting others. ButtonSchemeDark holds lower channel values than
				// ButtonScheme at every position.
				return new UniColor[]
				{new UniColor(0, 173, 238, 255), new UniColor(244, 121, 34, 255), new UniColor(125, 194, 66, 255), new UniColor(244, 236, 20, 255), new UniColor(130, 71, 130, 255), new UniColor(232, 35, 47, 255)};
			}
		}

		public static UniColor[] ButtonScheme
		{
			get
			{
				return new UniColor[]
					{new UniColor(34, 172, 253, 255), new UniColor(249, 146, 20, 255), new UniColor(112, 217, 28, 255), new UniColor(255, 204, 0, 255), new UniColor(112, 28, 177, 255), new UniColor(244, 43, 43, 255)};
			}
		}

		public static UniColor[] ButtonSchemeDark
		{
			get
			{
				return new UniColor[]
				{new UniColor(28, 138, 202, 255), new UniColor(199, 117, 20, 255), new UniColor(90, 174, 20, 255), new UniColor(204, 165, 17, 255), new UniColor(90, 20, 142, 255), new UniColor(195, 34, 34, 255)};
			}
		}
	}
}
