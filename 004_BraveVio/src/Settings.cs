/*
 * Holds the three mood-offset limits and the colonist filter that the mood-break patch reads. It
 * draws them as sliders and a checkbox and saves them under fixed keys in ExposeData.
 */
using HarmonyLib;
using RimWorld;
using UnityEngine;
using Verse;

namespace BraveVio;

public class Settings : ModSettings
{
    public int LastVersion;

    public int MinorLimit = -10;

    public int MajorLimit = -15;

    public int ExtremeLimit = -20;

    public bool ColonistsOnly = false;

    private Listing_Standard listing;

    public void DoWindowContents(Rect canvas)
    {
        // outRect only sets the column width: a 900-wide canvas gives an 820-wide outRect, so each
        // column is (820 - 40) / 2 = 390.
        var outRect = canvas.ContractedBy(40f);

        listing = new Listing_Standard();
        listing.ColumnWidth = (outRect.width - 40f) / 2f;
        listing.Begin(canvas.ContractedBy(60f));

        listing.LabelDouble("Minor break thought", MinorLimit.ToString());
        // The slider returns a float from -100 to 0, and the int cast truncates toward zero, so
        // -10.7 becomes -10.
        MinorLimit = (int)listing.Slider(MinorLimit, -100, 0);

        listing.LabelDouble("Major break thought", MajorLimit.ToString());
        MajorLimit = (int)listing.Slider(MajorLimit, -100, 0);

        listing.LabelDouble("Extreme break thought", ExtremeLimit.ToString());
        ExtremeLimit = (int)listing.Slider(ExtremeLimit, -100, 0);

        listing.CheckboxLabeled("Colonists only", ref ColonistsOnly);

        listing.End();
    }

    public void ResetSettings()
    {
    }

    public override void ExposeData()
    {
        base.ExposeData();
        Scribe_Values.Look(ref MinorLimit, "MinorLimit");
        Scribe_Values.Look(ref MajorLimit, "MajorLimit");
        Scribe_Values.Look(ref ExtremeLimit, "ExtremeLimit");
        Scribe_Values.Look(ref ColonistsOnly, "ColonistsOnly");
        Scribe_Values.Look(ref LastVersion, "LastVersion");
    }
}
