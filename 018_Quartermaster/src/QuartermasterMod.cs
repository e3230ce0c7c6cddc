using Verse;
using UnityEngine;
using System.Collections.Generic;

namespace Quartermaster
{
    public class QuartermasterSettings : ModSettings
    {
        public bool hasWindowRect;
        public float winX, winY, winW, winH;

        public bool windowLocked;

        /// <summary>
        /// Packs a nullable Rect into a flag plus four floats so the plain value fields below can
        /// store it. Setting null clears only the flag: the old numbers stay but are ignored.
        /// </summary>
        public Rect? WindowRect
        {
            get => hasWindowRect ? (Rect?)new Rect(winX, winY, winW, winH) : null;
            set
            {
                hasWindowRect = value != null;
                if (value != null)
                {
                    var r = value.Value;
                    winX = r.x; winY = r.y; winW = r.width; winH = r.height;
                }
            }
        }

        public List<string> excludedDefNames = new List<string>();   // persisted list
        public List<string> excludedMaterialDefNames = new List<string>();   // persisted list

        public List<string> enforcedDefNames = new List<string>();   // persisted list

        /// <summary>
        /// Reads or writes each field under its key. A list that comes back null, for example when
        /// its key is absent from the file, is replaced by an empty list so callers need no null
        /// checks.
        /// </summary>
        public override void ExposeData()
        {
            base.ExposeData();
            Scribe_Values.Look(ref hasWindowRect, "hasWindowRect");
            Scribe_Values.Look(ref winX, "winX");
            Scribe_Values.Look(ref winY, "winY");
            Scribe_Values.Look(ref winW, "winW");
            Scribe_Values.Look(ref winH, "winH");
            Scribe_Values.Look(ref windowLocked, "windowLocked");
            Scribe_Collections.Look(ref excludedDefNames, "excludedDefNames", LookMode.Value);
            if (excludedDefNames == null) excludedDefNames = new List<string>();
			Scribe_Collections.Look(ref excludedMaterialDefNames, "excludedMaterialDefNames", LookMode.Value);
            if (excludedMaterialDefNames == null) excludedMaterialDefNames = new List<string>();
            Scribe_Collections.Look(ref enforcedDefNames, "enforcedDefNames", LookMode.Value);
            if (enforcedDefNames == null) enforcedDefNames = new List<string>();
        }

    }

    public class QuartermasterMod : Mod
    {
        public static QuartermasterMod Instance;
        public static QuartermasterSettings Settings;

        /// <summary>
        /// Settings are loaded here, so the static Settings is null until the game has constructed
        /// this mod.
        /// </summary>
        public QuartermasterMod(ModContentPack content) : base(content)
        {
            Instance = this;
            Settings = GetSettings<QuartermasterSettings>();
        }

        /// <summary>
        /// Writes all settings to disk; does nothing if no instance exists yet.
        /// </summary>
        public static void Save() => Instance?.WriteSettings();
    }
}
