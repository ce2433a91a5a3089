/*
 * Resolves color strings against a table of custom colors. Ordinary colors pass through unchanged.
 * A custom named color is looked up by its custom name and falls back to a placeholder color,
 * DeepPink unless another is given, when the name is missing.
 */
using IxbeDor.Insight.Common;
using IxbeDor.Insight.Common.TypeUtils;
using System;
using System.Collections.Generic;
using System.Windows.Media;
using ColorConverter = IxbeDor.Insight.Common.TypeUtils.ColorConverter;

namespace IxbeDor.Insight.DataDefs.StylesAndThemes
{
	internal sealed class Colorizer : IColorizer
	{
		public Colorizer(Dictionary<string, string> customColors, Color? badCustomColor = null)
		{
			if (customColors == null)
				throw new ArgumentNullException(nameof(customColors));

			_customColors = customColors;
			_badCustomColor = ColorConverter.GetHtmlColor(badCustomColor ?? Colors.DeepPink);
		}

		/// <summary>
		/// An empty table means nothing can be replaced.
		/// </summary>
		public bool CanColorize => _customColors.Count > 0;

		public string GetColor(string color)
		{
			return !ColorConverter.IsCustomNamedColor(color)
				? color
				: _customColors.GetValueOrDefault(ColorConverter.GetCustomColorName(color), _badCustomColor);
		}

		private readonly string _badCustomColor;
		private readonly Dictionary<string, string> _customColors;
	}
}
