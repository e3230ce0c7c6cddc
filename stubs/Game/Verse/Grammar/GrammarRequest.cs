// Stand-in for the host game's text grammar (GrammarRequest).
namespace Verse.Grammar
{
    public partial struct GrammarRequest { }
}
