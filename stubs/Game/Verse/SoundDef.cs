// Stand-in for the host game's sounds (SoundDef, SoundStarter): a played sound is recorded by its def.
using System.Collections.Generic;

namespace Verse
{
    public partial class SoundDef : Def
    {
        /// <summary>Every sound played, in order.</summary>
        public static readonly List<SoundDef> Played = new List<SoundDef>();
    }
}

namespace Verse.Sound
{
    public static partial class SoundStarter
    {
        /// <summary>
        /// This stub makes no sound: a non-null def is only added to Played, while the game plays
        /// it.
        /// </summary>
        public static void PlayOneShotOnCamera(this SoundDef soundDef, Map onlyThisMap = null) { if (soundDef != null) SoundDef.Played.Add(soundDef); }
        public static void PlayOneShot(this SoundDef soundDef, SoundInfo info) { if (soundDef != null) SoundDef.Played.Add(soundDef); }
    }

    public partial struct SoundInfo
    {
        public static implicit operator SoundInfo(Thing t) => new SoundInfo();
        public static implicit operator SoundInfo(TargetInfo t) => new SoundInfo();
        public TargetInfo Target;
        public float volumeFactor;
        public float pitchFactor;
        public static SoundInfo InMap(TargetInfo source) => new SoundInfo { Target = source, volumeFactor = 1f, pitchFactor = 1f };
    }
}
