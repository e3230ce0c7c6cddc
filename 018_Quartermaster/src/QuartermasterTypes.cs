using System;
using RimWorld;
using UnityEngine;
using Verse;
using Verse.Sound;


namespace Quartermaster
{
	public enum RangedFilter { Any, NonThrown, Thrown }
	
	// View that the list shows: gear or materials.
    public enum ExclusionView { Gear, Materials }



    /// <summary>
    /// Ways the gear list can be grouped.
    /// </summary>
    public enum ExclusionGrouping { Mod, Type, ClassTag, Bench }

    /// <summary>
    /// Ways a heavy weapon can be detected.
    /// </summary>
    public enum ExclusionDetector { HeavyWeaponExt, KeywordScan }
}
