/*
 * Produces the theme to use once custom colors are applied. When the theme's colorizer has no
 * custom colors, the original instance is returned. Otherwise a deep clone is colorized, leaving
 * the source theme unchanged.
 */
using IxbeDor.Insight.Common;
using IxbeDor.Insight.Common.TypeUtils;
using System;

namespace IxbeDor.Insight.DataDefs.StylesAndThemes
{
	internal class ThemePreprocessor
	{
		public ThemePreprocessor(DashboardTheme theme)
		{
			if (theme == null)
				throw new ArgumentNullException(nameof(theme));

			_theme = theme;
			_colorizer = theme.GetColorizer();
		}

		public DashboardTheme Process()
		{
			if (!_colorizer.CanColorize)
				return _theme;

			var newTheme = _theme.DeepClone();
			ApplyColorizer(newTheme);

			return newTheme;
		}

		private void ApplyColorizer(DashboardTheme theme)
		{
			if (theme == null)
				throw new ArgumentNullException(nameof(theme));

			// Every style must cast to ICustomColorize, and only those asking for it are
			// colorized.
			foreach (ICustomColorize style in theme.Styles)
			{
				if (style.NeedColorize())
				{
					style.Colorize(_colorizer);
				}
			}
		}

		private readonly DashboardTheme _theme;
		private readonly IColorizer _colorizer;
	}
}
