/*
 * Colour and scale settings; Resolve falls back to a single white colour when none are given.
 */
using System.Collections.Generic;
using UnityEngine;
using Verse;

namespace Blues
{
	public class VisualProperties
	{
		public List<Color> colors;
		public FloatRange scale = new FloatRange(1f);

		public void Resolve()
		{
			if (colors.NullOrEmpty())
			{
				colors = new List<Color> { Color.white };
			}
			BlastUtils.RangeClamp(ref scale);
		}
	}
}
