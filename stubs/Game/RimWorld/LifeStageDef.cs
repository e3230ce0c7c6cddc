// Stand-in for the host game's LifeStageDef and DevelopmentalStage: a pawn's stage of life.
using Verse;

namespace RimWorld
{
    public enum DevelopmentalStage { None = 0, Newborn = 1, Baby = 2, Child = 4, Adult = 8 }

    public partial class LifeStageDef : Def
    {
        public DevelopmentalStage developmentalStage = DevelopmentalStage.Adult;
    }
}
