/*
 * Pairs a TraitDef with a degree and gives the pair value equality, so it can be used in hash sets
 * and saved through the Scribe system.
 */
using System;
using RimWorld;
using Verse;

namespace solleTec
{
    public class TraitDefAndDegree : IExposable
    {
        public TraitDef traitDef;

        public int degree;

        public TraitDefAndDegree(TraitDef def, int num = 0)
        {
            traitDef = def;
            degree = num;
        }

        /// <summary>
        /// Marked as an error so code cannot call it directly. Deep loading still creates instances
        /// through reflection and then fills them in ExposeData.
        /// </summary>
        [Obsolete("This constructor is Reflection only used!!", true)]
        public TraitDefAndDegree()
        {
           
        }

        public void ExposeData()
        {
            Scribe_Defs.Look(ref traitDef, "traitDef");
            Scribe_Values.Look(ref degree, "degree");
        }

        /// <summary>
        /// Two pairs are equal when they share the same def instance and the same degree.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (!(obj is TraitDefAndDegree traitDefAndDegree))
            {
                return false;
            }
            return traitDef == traitDefAndDegree.traitDef && degree == traitDefAndDegree.degree;
        }
        
        /// <summary>
        /// Throws if traitDef is null, so a pair with a null def cannot be added to a hash set.
        /// </summary>
        public override int GetHashCode()
        {
            return traitDef.GetHashCode() ^ degree.GetHashCode();
        }
    }
}
