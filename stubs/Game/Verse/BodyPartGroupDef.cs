// Stand-in for the host game's body part groups (BodyPartGroupDef).
namespace Verse
{
    public partial class BodyPartGroupDef : Def { }
}
