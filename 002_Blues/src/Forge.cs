/*
 * Mod entry point that loads BlastSet and adds its own embers page to ForgeHub. It then draws a
 * tabbed settings window: tab 0 is the main page, and each page registered in ForgeHub adds one
 * more tab in list order. On save, it writes the mod's settings and each page's settings,
 * refreshes humidifier visibility and reloads defs. ForgeHub.pages is the shared static state
 * linking registration, drawing and saving.
 */
using RimWorld;
using System.Collections.Generic;
using UnityEngine;
using Verse;

namespace Blues;

public class Forge : Mod
{
	/// <summary>
	/// Zero selects DrawMain; any value n above zero selects ForgeHub.pages[n - 1].
	/// </summary>
	private int activeTab = 0;

	public Forge(ModContentPack mod) : base(mod)
	{
		// Loads the BlastSet instance, whose ExposeData fills the static fields.
		GetSettings<BlastSet>();

		// Passes no settings object, because the embers options live in BlastSet and are saved by
		// base.WriteSettings.
		ForgeHub.Register(
			"blues.embers.internal",
			"BluesEmbersTab",
			DrawEmbers,
			null
		);
	}

	public override string SettingsCategory()
		=> "ForgeMain".Translate();

			/// <summary>
			/// Draws a fixed 500-pixel column; the wildfire sub-options appear only while doWild is
			/// on.
			/// </summary>
			private void DrawEmbers(Rect rect)
			{
				var list = new Verse.Listing_Standard();
				Rect inner = new Rect(
					rect.x + 20f,
					rect.y + 14f,
					500f,
					rect.height - 14f
				);

				list.Begin(inner);
				list.Gap(20f);

				list.CheckboxLabeled(
					"BluesEmbersBuildings".Translate(),
					ref BlastSet.doTame,
					"BluesEmbersTameTooltip".Translate()
				);

				list.Gap(30f);

				list.CheckboxLabeled(
					"BluesEmbersWildfire".Translate(),
					ref BlastSet.doWild
				);

				list.Gap(20f);

				if (BlastSet.doWild)
				{
					list.CheckboxLabeled("BluesEmbersVanillaWildfire".Translate(), ref BlastSet.vanillaEffects);
					list.Gap(20f);

					list.Label(
						BlastSet.disableAt == 51
							? "BluesEmbersAlways".Translate()
							: "BluesEmbersDisableAt".Translate(BlastSet.Dang),
						-1f,
						"BluesEmbersWildTooltip".Translate()
					);

					// The float slider result is truncated to an int; position 51 is the one
					// BlastSet.Dang and the label above treat as always on.
					BlastSet.disableAt = (int)list.Slider(BlastSet.disableAt, 0f, 51f);

					list.Gap(20f);

					// The snapshot detects a toggle, so selectable on the def is written only when
					// the checkbox actually changes.
					bool original = BlastSet.fireDebug; // snapshot
					list.CheckboxLabeled("BluesFireDebug".Translate(), ref BlastSet.fireDebug, "BluesFireDebugTooltip".Translate());
					if (BlastSet.fireDebug != original)
						ForgeDefs.Fire.selectable = BlastSet.fireDebug; // refresh UI
				}

				list.End();
			}

	/// <summary>
	/// Lays out the main tab as rows on one outer listing, with nested listings inside each row's
	/// rect.
	/// </summary>
	private void DrawMain(Rect rect)
	{
		var list = new Verse.Listing_Standard();
		Rect inner = new Rect(
			rect.x + 20f,
			rect.y + 14f,
			rect.width - 100f,
			rect.height - 14f
		);

		list.Begin(inner);
		list.Gap(20f);

		// --- Row 1: three equal columns ---
		Rect row1 = list.GetRect(24f);
		float colW = row1.width / 3f;

		Rect col1 = new Rect(row1.x, row1.y, colW, row1.height);
		Rect col2 = new Rect(row1.x + colW, row1.y, colW, row1.height);
		Rect col3 = new Rect(row1.x + colW * 2 + 30, row1.y, colW, row1.height);

		Widgets.CheckboxLabeled(col1, "BluesPatchExplosions".Translate() + "  ", ref BlastSet.doPatch);

		// The dependent options are hidden while patching is off, but their stored values are
		// kept.
		if (BlastSet.doPatch)
		{
			Widgets.CheckboxLabeled(col2, "BluesHideVanilla".Translate() + "  ", ref BlastSet.overwrite);
			Widgets.CheckboxLabeled(col3, "BluesDoFlash".Translate() + "  ", ref BlastSet.doFlash);
			TooltipHandler.TipRegion(col3, "BluesDoFlashTooltip".Translate());
		}

		Color separatorColor = new Color(0.3f, 0.3f, 0.3f);
		list.Gap(30f);
		// The color is set grey only for the line and then reset to white so later widgets are not
		// tinted.
		GUI.color = separatorColor;
		Rect sep1 = list.GetRect(1f);
		Widgets.DrawLineHorizontal(sep1.x, sep1.y, sep1.width);
		GUI.color = Color.white;
		list.Gap(30f);

		// --- Row 2+3: two-part columns with independent lists ---
		Rect row2 = list.GetRect(65f); // two-part area starts here

		// Col1 width and spacing
		float blockWidth2 = (row2.width - 20f - 20f) / 3f;
		// The three blocks split the row width minus two 20-pixel gaps.
		float spacing2 = 20f;

		Rect blockOneColOne = new Rect(row2.x, row2.y, blockWidth2, row2.height);
		Rect blockOneColTwo = new Rect(row2.x + blockWidth2 + spacing2, row2.y, blockWidth2, row2.height);
		Rect blockOneColThree = new Rect(row2.x + blockWidth2 * 2 + spacing2 * 2, row2.y, blockWidth2, row2.height);

		// col1 listing
		var list1 = new Verse.Listing_Standard();
		list1.Begin(blockOneColOne);
		Rect cameraBounds = list1.GetRect(24f);
		Widgets.CheckboxLabeled(cameraBounds, "BluesCamCull".Translate(), ref BlastSet.camCull);
		TooltipHandler.TipRegion(cameraBounds, "BluesCamCullTooltip".Translate());
		list1.Gap(12f);
		Rect timeSkipBounds = list1.GetRect(24f);
		Widgets.CheckboxLabeled(timeSkipBounds, "BluesTimeSkip".Translate(), ref BlastSet.timeSkip);
		TooltipHandler.TipRegion(timeSkipBounds, "BluesTimeSkipTooltip".Translate());
		list1.End();

		// col2 listing
		var list2 = new Verse.Listing_Standard();
		list2.Begin(blockOneColTwo);
		list2.Label("BluesOneAtEvery".Translate(BlastSet.oneAtEvery), -1f, "BluesOneAtEveryTooltip".Translate());
		Rect simAtOnce = list2.GetRect(22f);
		// The value is truncated to an int within 1 to 30.
		BlastSet.oneAtEvery = (int)Widgets.HorizontalSlider(simAtOnce, BlastSet.oneAtEvery, 1f, 30f);
		list2.End();

		// col3 listing
		var list3 = new Verse.Listing_Standard();
		list3.Begin(blockOneColThree);
		// The label shows the derived value, five times the raw 1 to 20 slider, so it reads 5 to
		// 100.
		list3.Label("BluesMaxSimult".Translate(BlastSet.MaxInEveryTenSecs), -1f, "BluesMaxSimultTooltip".Translate());
		Rect maxSimult = list3.GetRect(22f);
		BlastSet.maxInEvery = (int)Widgets.HorizontalSlider(maxSimult, BlastSet.maxInEvery, 1f, 20f);
		list3.End();

		// Separator
		list.Gap(10f);
		GUI.color = separatorColor;
		Rect sep2 = list.GetRect(1f);
		Widgets.DrawLineHorizontal(sep2.x, sep2.y, sep2.width);
		GUI.color = Color.white;
		list.Gap(30f);

		// --- Row 3 ---
		Rect row3 = list.GetRect(65f);

		Rect left = row3.LeftPart(0.48f);
		Rect right = row3.RightPart(0.48f);

		var leftList = new Verse.Listing_Standard();
		leftList.Begin(left);
		leftList.Label(
			"BluesCollision".Translate(
				BlastSet.collision,
				CollisionLevel(BlastSet.collision).Translate()
			)
		,-1f, "BluesCollisionTooltip".Translate());
		Rect collisionMult = leftList.GetRect(22f);
		// The range 0 to 4 covers every case in CollisionLevel.
		BlastSet.collision = (int)Widgets.HorizontalSlider(collisionMult, BlastSet.collision, 0, 4);
		TooltipHandler.TipRegion(collisionMult, "BluesCollisionTooltip".Translate());
		leftList.End();

		var rightList = new Verse.Listing_Standard();
		rightList.Begin(right);
		// The label shows ten times the stored 1 to 25 value.
		rightList.Label("BluesParticles".Translate(BlastSet.particles * 10));
		Rect particleMult = rightList.GetRect(22f);
		BlastSet.particles = (int)Widgets.HorizontalSlider(particleMult, BlastSet.particles, 1, 25);
		rightList.End();
		

		// Separator
		list.Gap(10f);
		GUI.color = separatorColor;
		Rect sep3 = list.GetRect(1f);
		Widgets.DrawLineHorizontal(sep3.x, sep3.y, sep3.width);
		GUI.color = Color.white;
		list.Gap(30f);
		

		// --- Row 4 ---
		Rect row4 = list.GetRect(65f);

		Rect left1 = row4.LeftPart(0.48f);
		Rect right2 = row4.RightPart(0.48f);

		var leftList1 = new Verse.Listing_Standard();
		leftList1.Begin(left1);
		leftList1.Gap(12f);
		Widgets.CheckboxLabeled(leftList1.GetRect(24f), "BluesDoFlicker".Translate(), ref BlastSet.flicker);
		// The tooltip covers the whole left half of the row, not just the checkbox rect.
		TooltipHandler.TipRegion(left1, "BluesDoFlickerTooltip".Translate());
		leftList1.End();

		if (BlastSet.flicker)
		{
			var rightList2 = new Verse.Listing_Standard();
			rightList2.Begin(right2);
			rightList2.Label("BluesFlickerIntensity".Translate(BlastSet.flickerContrast.ToString()));
			Rect lightShifterMult = rightList2.GetRect(22f);
			BlastSet.flickerContrast = (int)Widgets.HorizontalSlider(lightShifterMult, BlastSet.flickerContrast, 0, 100);
			rightList2.End();
		}

		// Separator
		list.Gap(10f);
		GUI.color = separatorColor;
		Rect sep5 = list.GetRect(1f);
		Widgets.DrawLineHorizontal(sep5.x, sep5.y, sep5.width);
		GUI.color = Color.white;
		list.Gap(30f);
		
		// Humidifier checkbox
		Rect humidifierRect = list.GetRect(24f);
		Rect leftRect = humidifierRect.LeftPart(0.48f);
		Rect rightRect = humidifierRect.RightPart(0.48f);

		Widgets.CheckboxLabeled(leftRect, "BluesHumidifier".Translate(), ref BlastSet.humidifier);
		TooltipHandler.TipRegion(leftRect, "BluesHumidifierTooltip".Translate());

		if (BlastSet.humidifier)
		{
			Widgets.CheckboxLabeled(rightRect, "QuaraRoDebug".Translate(), ref BlastSet.debug);
		}

		list.End();
	}

	/// <summary>
	/// The view is moved 32 pixels down, leaving room above it for the tab strip.
	/// </summary>
	public override void DoSettingsWindowContents(Rect rect)
	{
		List<ForgeHub.SubPage> pages = ForgeHub.pages;

		// Equal to pages.Count is still valid, since that index maps to the last registered page.
		if (this.activeTab > pages.Count)
			this.activeTab = 0;

		Rect view = new Rect(
			rect.x,
			rect.y + 32f,
			rect.width,
			rect.height - 32f
		);

		if (pages.Count > 0)
		{
			List<TabRecord> tabs = new(pages.Count + 1)
			{
				new TabRecord("ForgeTab".Translate(), () => this.activeTab = 0, this.activeTab == 0)
			};

			for (int i = 0; i < pages.Count; i++)
			{
				// Copying i gives each lambda its own value; a for-loop variable is shared by
				// every iteration, so capturing i directly would point all tabs past the end.
				int idx = i + 1;
				tabs.Add(new TabRecord(pages[i].labelKey.Translate(), () => this.activeTab = idx, this.activeTab == idx));
			}

			TabDrawer.DrawTabs(view, tabs, 200f);
		}
		else
			this.activeTab = 0;

		if (this.activeTab == 0)
			this.DrawMain(view);
		else
			pages[this.activeTab - 1].draw(view);
	}

	/// <summary>
	/// Any value outside 0 to 3, including negatives, maps to the last key.
	/// </summary>
	public static string CollisionLevel(int i)
	{
		return i switch
		{
			0 => "BlueCol_0",
			1 => "BlueCol_1",
			2 => "BlueCol_2",
			3 => "BlueCol_3",
			_ => "BlueCol_4"
		};
	}

	public override void WriteSettings()
	{
		base.WriteSettings();

		// Only pages registered with a settings object are written; null entries are skipped.
		foreach (var page in ForgeHub.pages)
			page.settings?.Write();
		
		// Fire ForgeInit.UpdateHumidifierVisibility() every time settings are closed
		ForgeInit.UpdateHumidifierVisibility();
		// Runs after every settings write, which follows the humidifier visibility refresh.
		DefReloader.ReloadBlastDefs();
	}
}

/// <summary>
/// Allows other mods to register settings pages into Lighting Forge.
/// </summary>
public static class ForgeHub
{
	/// <summary>
	/// Registration order sets tab order; a page's tab index is its list index plus one.
	/// </summary>
	public static readonly List<SubPage> pages = new();

	public class SubPage
	{
		public string id;
		public string labelKey;
		public System.Action<Rect> draw;
		public ModSettings settings;
	}

	public static void Register(string id, string labelKey, System.Action<Rect> draw, ModSettings settings = null)
	{
		// Re-registering an id removes the old entry and appends the new one, so that page moves
		// to the last tab.
		pages.RemoveAll(p => p.id == id);
		pages.Add(new SubPage { id = id, labelKey = labelKey, draw = draw, settings = settings });
	}
}
