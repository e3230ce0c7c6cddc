// Stand-in for the host game's gizmo grid (GizmoGridDrawer): groups the gizmos, draws the first of each group, passes a click on to its group.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

namespace Verse
{
    public static partial class GizmoGridDrawer
    {
        private static readonly List<Gizmo> firstGizmos = new List<Gizmo>();
        private static readonly List<List<Gizmo>> gizmoGroups = new List<List<Gizmo>>();

        /// <summary>A gizmo joins the first group whose first gizmo GroupsWith it; one button a group in a row from startX. A click goes to the
        /// group's first gizmo, then to the others of the group that take group clicks.</summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void DrawGizmoGrid(IEnumerable<Gizmo> gizmos, float startX, out Gizmo mouseoverGizmo, Func<Gizmo, bool> customActivatorFunc = null, Func<Gizmo, bool> highlightFunc = null, Func<Gizmo, bool> lowlightFunc = null, bool multipleSelected = false)
        {
            gizmoGroups.Clear();
            foreach (Gizmo g in gizmos)
            {
                List<Gizmo> group = gizmoGroups.Find(grp => grp[0].GroupsWith(g));
                if (group != null) group.Add(g);
                else gizmoGroups.Add(new List<Gizmo> { g });
            }
            mouseoverGizmo = null;
            firstGizmos.Clear();
            foreach (List<Gizmo> group in gizmoGroups) firstGizmos.Add(group[0]);
            for (int i = 0; i < firstGizmos.Count; i++)
            {
                Gizmo first = firstGizmos[i];
                Vector2 topLeft = new Vector2(startX + i * 80f, Screen.height - 110f);
                if (Mouse.IsOver(new Rect(topLeft.x, topLeft.y, 75f, 75f))) mouseoverGizmo = first;
                Event ev = Event.current;
                if (!first.GizmoOnGUI(topLeft, 75f)) continue;
                first.ProcessInput(ev);
                foreach (Gizmo other in gizmoGroups[i])
                    if (other != first && other is Command c && c.alsoClickIfOtherInGroupClicked) other.ProcessInput(ev);
            }
        }
    }
}
