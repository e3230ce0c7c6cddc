// Stand-in for the hygiene mod's plumbed fixtures (toilet, basin, bath), their pipe and blockage comps, and its drawing helpers.
using System.Collections.Generic;
using UnityEngine;
using Verse;

namespace DubsBadHygiene
{
    /// <summary>The fixture's connection to the pipe network.</summary>
    public class CompPipe : ThingComp { }

    /// <summary>A fixture's blockage: a blocked fixture shows no missing-pipe overlay.</summary>
    public class CompBlockage : ThingComp
    {
        public bool blocked;
    }

    /// <summary>A plumbed fixture: its pipe and blockage comps, and whether its pipe is broken.</summary>
    public class Building_AssignableFixture : Building
    {
        public CompPipe pipe;
        public CompBlockage blockageComp;
        public bool brokenPipe;
        public bool DrawBrokenPipe = true;

        public override void SpawnSetup(Map map, bool respawningAfterLoad)
        {
            base.SpawnSetup(map, respawningAfterLoad);
            pipe = GetComp<CompPipe>();
            blockageComp = GetComp<CompBlockage>();
        }
    }

    public class Building_toilet : Building_AssignableFixture { }

    public class Building_basin : Building_AssignableFixture { }

    /// <summary>A bath: how full it is, the height of its water layer, and who bathes in it.</summary>
    public class Building_bath : Building_AssignableFixture
    {
        public float waterLevel;
        public float WaterOffset = 0.05f;
        public Pawn occupant;
        public Quaternion QuatFromRot(Rot4 rot) => rot.AsQuat;
    }

    public static class GraphicsCache
    {
        public static readonly Material MissingPipes = MaterialPool.MatFrom(ContentFinder<Texture2D>.Get("DBH/UI/MissingPipes"), ShaderDatabase.Transparent, Color.white);
    }

    public static class DubUtils
    {
        /// <summary>Pawns drawn by RenderPawnWithY, with where.</summary>
        public static readonly List<(Pawn pawn, Vector3 loc)> RenderedPawns = new List<(Pawn, Vector3)>();

        public static void RenderPulsingOverlay(Thing thing, Material mat, Vector3 drawPos, Mesh mesh, Quaternion rot) =>
            Graphics.DrawMesh(mesh, drawPos, rot, mat, 0);

        public static void RenderPawnWithY(Pawn pawn, Vector3 loc, float y)
        {
            loc.y += y;
            RenderedPawns.Add((pawn, loc));
        }
    }
}
