/*
 * Normalises category defNames, apparel layer labels and mod names into lowercase filter tokens,
 * and defines the prefix symbols with colored versions that mark each token kind in the bills
 * filter. MapCategory checks the mapping table first, then the blacklist, then a Combat Extended
 * ammo rewrite, and otherwise passes the name through. HelpFilterString assembles the help tooltip
 * from the colored symbols and CategoryUtils.allRecipeCategories.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Verse;
using UnityEngine;
using System.Linq;
using RimWorld;
namespace BelriRen
{
    internal static class FilterMappingHelper
    {
        // defname mapping to filter  
        public static Dictionary<string, string> mapping = new Dictionary<string, string>(){
                ["items"] = "items", //items itself isnt real category
                ["books"] = "books", //only books got category
                ["manufactured"] = "manufactured", //Manufactured(Bioferive, Beer, Cigar, textsiles, ...)
                ["drugs"] = "drugs",
                ["bodyparts"]="implants",
                ["bodypartsarchotech"]= "archotech",
                ["bodypartsbionic"]= "bionic",
                ["bodypartsnatural"]= "natural",
                ["bodypartsprosthetic"]= "prosthetic",
                ["buildings"] = "buildings",
                ["buildingsfurniture"] = "furniture",
                ["chunks"] = "chunks",//stone chunk
                ["buildingsart"] = "art",
                ["buildingsjoy"] = "recreation",
                ["apparelmisc"] = "misc",
                ["unfinished"] = "unfinished",
                ["buildingsspecial"]= "special",
                ["buildingspower"] = "power",
                ["buildingsproduction"] = "production",
                ["buildingssecurity"] = "security",
                ["buildingstemperature"] = "temperature",
                ["artifacts"] = "artifacts",
                ["foods"] = "foods", //foods duh
                ["foodmeals"] = "meals",
                ["foodraw"]= "rawfood",
                ["animalproductraw"] = "animalproducts",//milk, etc
                ["eggsunfertilized"] = "eggsunfert",
                ["eggsfertilized"] = "eggsfert",
                ["medicine"] = "medicine",
                ["plantfoodraw"] = "vegetarian",
                ["resourcesraw"] = "rawresources", //wood, steel etc
                ["plantmatter"] = "plantmatter", // Plant matter(crops, un minifiable plants)
                ["mortarshells"] = "mortarshells",
                ["textiles"] = "textiles",
                ["wools"] = "wools",
                ["leathers"] = "leathers",
                ["apparel"] = "apparel",
                ["apparelutility"] = "utility",
                ["armorheadgear"] = "headgear", //Headgear(hats and helmets)
                ["apparelarmor"] = "armor",//armor(suits) and not helmets
                ["apparelnoble"] = "nobleapparel",
                ["stonechunks"] = "stonechunks",//stone shards, LuciferiumCluster itself
                ["stoneblocks"] = "stoneblocks",//stone blocks,
                ["weapons"] = "weapons",
                ["weaponsmelee"] = "meleeweapons",
                ["weaponsranged"] = "rangedweapons",
                ["grenades"] = "grenades",
                ["plants"] = "plants", //mintifiable plants
                ["stumps"] = "stumps",
                ["animals"] = "animals",
                ["weaponsmeleebladelink"] = "personaweapons",
                ["inertrelics"] = "inertrelics",
                ["bodypartsmechtech"] = "mechtech",
                ["bodypartsghoul"] = "ghoul",
                ["meatraw"] = "meat",
                ["techprints"] = "techprints",
                ["corpses"] = "corpses",
                ["corpsesanimal"] = "animalcorpses",
                ["corpsesinsect"] = "insectcorpses",
                ["corpseshumanlike"] = "humanlikecorpses",
                ["corpsesmechanoid"] = "mechanoidcorpses",
                ["corpsesentity"] = "entitycorpses",
                ["neurotrainers"] = "neurotrainers",
                ["neurotrainerspsycast"] = "psytrainers",
                ["neurotrainersskill"] = "skilltrainers",
        };

        /// <summary>
        /// Examples: foodmeals gives meals, root gives null, and an unlisted name comes back
        /// unchanged. With Combat Extended active, ammorifle gives rifleammo. The table wins over
        /// the blacklist if a key appears in both.
        /// </summary>
        public static string MapCategory(string defname)
        {
            if (mapping.TryGetValue(defname, out var mappedCat))
                return mappedCat;

            if (BlackListCategories.Contains(defname))
                return null;

            if (ModIntegration.CombatExtendedActive && defname.StartsWith("ammo")) // CE
                return defname.Remove(0,4) + "ammo";
            

            return defname;
        }
        /// <summary>
        /// Static initializers run in text order, so each plain symbol is set before its colored
        /// version is built from it; putting a colored field first would pass null to ColorString.
        /// </summary>
        public static string CategorySymbol = "@";
        public static string CategorySymbolColored = Assets.ColorString(CategorySymbol, "ffc843");
        public static string ApparelSymbol = "%";
        public static string ApparelSymbolColored = Assets.ColorString(ApparelSymbol, "32cd32");
        public static string ModSymbol = "#";
        public static string ModSymbolColored = Assets.ColorString(ModSymbol, "6666ff");
        /// <summary>
        /// Names listed here map to null, and callers drop them.
        /// </summary>
        private static readonly List<string> BlackListCategories = new List<string> { "root" };

        /// <summary>
        /// The category list at the end stays empty until CategoryUtils.CacheAllUniqueCategories
        /// has run.
        /// </summary>
        public static TaggedString HelpFilterString() {
            return ("BillFilterTip".Translate(CategorySymbolColored) + "\n" + "ApparelLayerFilterTip".Translate(ApparelSymbolColored) + string.Format("\n{0}", "ModFilterTip".Translate(ModSymbolColored)) + "\n\n" + Translator.Translate("BillAvailableCategories") + ":\n" + CategoryUtils.allRecipeCategories.ToLineList(null));
        }
        /// <summary>
        /// Removes spaces, ASCII periods and ideographic full stops and lowercases invariantly,
        /// e.g. Middle Layer. becomes middlelayer; null or empty input is returned as is.
        /// </summary>
        public static string MapApparelLayer(string name){
            if (string.IsNullOrEmpty(name))
                return name;

            char[] charsToRemove = new char[] { ' ', '.', '。' };
            var sb = new StringBuilder(name.Length);

            foreach (char c in name)
            {
                if (Array.IndexOf(charsToRemove, c) == -1)
                {
                    sb.Append(char.ToLowerInvariant(c));
                }
            }

            return sb.ToString();
        }
        
        /// <summary>
        /// Same normalisation applied to the mod's name, with vanilla appended for official
        /// content, e.g. My Mod 2.0 becomes mymod20; a null pack gives an empty string.
        /// </summary>
        public static string MapModName(ModContentPack mc)
        {
            if (mc == null) { return ""; }
            string name = mc.Name;
            char[] charsToRemove = new char[] { ' ', '.', '。' };
            var sb = new StringBuilder(name.Length);

            foreach (char c in name)
            {
                if (Array.IndexOf(charsToRemove, c) == -1)
                {
                    sb.Append(char.ToLowerInvariant(c));
                }
            }
            if (mc.IsOfficialMod) { sb.Append("vanilla");}

            return sb.ToString();
        }
    }
}
