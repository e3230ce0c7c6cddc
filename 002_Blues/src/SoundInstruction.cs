/*
 * Data for one sound cue: sound, start tick, volume, pitch and their random ranges.
 */
using UnityEngine;
using Verse;

namespace Blues
{
	public class SoundInstruction
	{
		public SoundDef soundDef;
		public int startTick = 0;
		public bool attachToLauncher = true;
		public float volume = 1f;
		public float pitch = 1f;
		public FloatRange volumeRand = default;
		public FloatRange pitchRand = default;
	}
}
