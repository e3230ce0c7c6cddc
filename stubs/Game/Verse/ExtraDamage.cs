// Stand-in for the host game's ExtraDamage: extra damage a tool or weapon deals.
namespace Verse
{
    public partial class ExtraDamage
    {
        public DamageDef def;
        public float amount;
        public float chance = 1f;
    }
}
