// The start of the 25 host-game mods in place of the host game: loads every part in the build, starts a small game,
// runs some ticks and prints per part what the host reached. Exits non-zero when a part fails to load.
using System;
using System.Linq;
using Verse;

namespace Host
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            int ticks = args.Length > 0 ? int.Parse(args[0]) : 600;
            var reports = HostLoader.Start();
            Exception tickError = null;
            try { Find.TickManager.DoTicks(ticks); }
            catch (Exception e) { tickError = e; }
            Console.WriteLine();
            Console.WriteLine($"Host: {reports.Count} parts, game with {Find.Maps?.Count ?? 0} map(s), {Find.CurrentMap?.mapPawns.ColonistCount ?? 0} colonists, ticked to {Find.TickManager?.TicksGame ?? 0}");
            foreach (PartReport r in reports) Console.WriteLine(r);
            if (tickError != null) Console.WriteLine("Ticking failed: " + tickError);
            return reports.Any(r => r.Failed) || tickError != null || Current.Game == null ? 1 : 0;
        }
    }
}
