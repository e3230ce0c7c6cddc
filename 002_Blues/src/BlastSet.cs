/*
 * Holds the mod's settings in static fields, so any code can read them without an instance.
 * ExposeData writes them to storage and reads them back under fixed key names. The computed
 * properties turn raw slider integers into the scaled values used elsewhere.
 */
using RimWorld;
using UnityEngine;
using Verse;

namespace Blues;

/// <summary>
/// Contains all mod settings. If settings page changes are made, edit the visuals and the below section.
/// </summary>
public class BlastSet : ModSettings 
{
	/// <summary>
	/// Each field's initializer acts as its value before settings load, and the third argument of
	/// its Scribe call acts as the value when its key is missing from saved data.
	/// </summary>
	public static bool doPatch          = true;  // Must match above section
	public static bool overwrite        = true;
	public static bool doFlash          = true;
	public static bool debug            = false;
	public static int  collision        = 3;
	public static int  particles        = 10;
	public static bool flicker          = true;
	public static int  flickerContrast  = 50;
	public static bool humidifier       = true;
	public static bool doTame           = true;
	public static bool doWild           = true;
	public static int  disableAt        = 15;
	public static bool fireDebug        = false;
	public static bool vanillaEffects   = true;
	public static bool oneAtATime       = true;
	public static bool camCull          = true;
	public static int  oneAtEvery       = 5;
	public static int  maxInEvery       = 3;
	public static bool timeSkip         = false;

	/// <summary>
	/// Key strings are the stored names; renaming one drops the saved value, and that field falls
	/// back to its default on the next load.
	/// </summary>
	public override void ExposeData() 
	{
		base.ExposeData();
		Scribe_Values.Look(ref doPatch		 , "doPatch", true);
		Scribe_Values.Look(ref overwrite	 , "overwrite", true);
		Scribe_Values.Look(ref doFlash		 , "doFlash", true);
		Scribe_Values.Look(ref debug		 , "debug", false);
		Scribe_Values.Look(ref collision	 , "collision", 3);
		Scribe_Values.Look(ref particles	 , "particles" , 10);
		Scribe_Values.Look(ref flicker       , "flicker"      , true);
		Scribe_Values.Look(ref flickerContrast , "flickerContrast", 50);
		Scribe_Values.Look(ref humidifier		 , "humidifier", true);
		Scribe_Values.Look(ref doTame		 , "doTame", true);
		Scribe_Values.Look(ref doWild		 , "doWild", true);
		Scribe_Values.Look(ref disableAt         , "disableAt"         , 15);
		Scribe_Values.Look(ref fireDebug         , "fireDebug"         , false);
		Scribe_Values.Look(ref vanillaEffects	 , "vanillaEffects"    , true);
		Scribe_Values.Look(ref oneAtATime	 , "oneAtATime" , true);
		Scribe_Values.Look(ref camCull		 , "camCull"    , true);
		Scribe_Values.Look(ref oneAtEvery          , "oneAtEvery"        , 5);
		Scribe_Values.Look(ref maxInEvery          , "maxInEvery"        , 1);
		Scribe_Values.Look(ref timeSkip           , "timeSkip"          , false);
	}

	/// <summary>
	/// Slider value 10 gives 1.0; the settings slider range 1 to 25 maps to 0.1 to 2.5.
	/// </summary>
	public static float ParticleMult
		=> particles * 0.1f;

	/// <summary>
	/// Value 50 gives 1.0; the 0 to 100 slider maps to 0 to 2.
	/// </summary>
	public static float FlickerContr
		=> flickerContrast * 0.02f;

	/// <summary>
	/// The slider's top position 51 maps to 999999 rather than 510; other values are multiplied by
	/// ten, so 15 gives 150.
	/// </summary>
	public static int Dang
		=> disableAt == 51 ? 999999 : disableAt * 10;
	/// <summary>
	/// Slider value 3 gives 15.
	/// </summary>
	public static int MaxInEveryTenSecs 
		=> maxInEvery * 5; 
}
