// Stand-in for the host game's shooting verb (Verb_Shoot): launches the verb's projectile.
namespace Verse
{
    public partial class Verb_Shoot : Verb_LaunchProjectile
    {
        protected override bool TryCastShot() => base.TryCastShot();
    }
}
