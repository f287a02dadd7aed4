using UnityEngine;

namespace Norrerel.Client.Fx
{
	/// <summary>
	/// Floating name tags: 40px text on a 64px canvas over a dark halo, scaled so the canvas
	/// spans the requested world height.
	/// </summary>
	public static class Labels
	{
		private const float CanvasHeight = 64f;
		private const float FontSize = 40f;

		public static TextSprite Create(string text, string colourHex, float worldHeight, Transform parent = null)
		{
			var label = new TextSprite("Label " + text, parent, false, 10);
			Set(label, text, colourHex, worldHeight);
			return label;
		}

		public static void Set(TextSprite label, string text, string colourHex, float worldHeight)
		{
			// World units per canvas pixel. A worldHeight of 9 gives 9 / 64 ≈ 0.14, so the font is
			// about 5.6 units and the two halos 0.35 and 0.70.
			float pixelsPerUnit = worldHeight / CanvasHeight;
			label.Set(
				text,
				FontSize * pixelsPerUnit,
				FxColor.Linear(colourHex),
				new TextHalo(2.5f * pixelsPerUnit, new Color(0, 0, 0, 0.85f)),
				new TextHalo(5f * pixelsPerUnit, new Color(0, 0, 0, 0.28f), 12));
		}
	}
}
