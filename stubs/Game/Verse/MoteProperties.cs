// Stand-in for the host game's MoteProperties: how long a mote lives.
namespace Verse
{
    public partial class MoteProperties
    {
        public float solidTime = 1f;
        public float fadeInTime;
        public float fadeOutTime;
        public float Lifespan => fadeInTime + solidTime + fadeOutTime;
    }
}
