// Stand-in for the host game's running game (Game, GameComponent, Map, MapComponent, Current, Find, TickManager)
// and the host's plain new game: one map and two colonists.
using Verse.AI;
using System;
using System.Collections.Generic;
using System.Linq;
using RimWorld;

namespace Verse
{
    public abstract partial class GameComponent : IExposable
    {
        public virtual void GameComponentTick() { }
        public virtual void GameComponentUpdate() { }
        public virtual void GameComponentOnGUI() { }
        public virtual void ExposeData() { }
        public virtual void FinalizeInit() { }
        public virtual void StartedNewGame() { }
        public virtual void LoadedGame() { }
    }

    public abstract partial class MapComponent : IExposable
    {
        public Map map;
        protected MapComponent(Map map) { this.map = map; }
        public virtual void MapComponentTick() { }
        public virtual void MapComponentUpdate() { }
        public virtual void MapComponentOnGUI() { }
        public virtual void FinalizeInit() { }
        public virtual void ExposeData() { }
        public virtual void MapGenerated() { }
        public virtual void MapRemoved() { }
    }

    public partial class Game : IExposable
    {
        public List<GameComponent> components = new List<GameComponent>();
        private readonly List<Map> maps = new List<Map>();
        public TickManager tickManager = new TickManager();
        public FactionManager factionManager = new FactionManager();
        public RimWorld.Planet.World World = new RimWorld.Planet.World();
        public RimWorld.QuestManager questManager = new RimWorld.QuestManager();
        public LetterStack letterStack = new LetterStack();
        public RimWorld.StoryWatcher storyWatcher = new RimWorld.StoryWatcher();
        public UniqueIDsManager uniqueIDsManager = new UniqueIDsManager();
        public OutfitDatabase outfitDatabase = new OutfitDatabase();
        public PlayLog playLog = new PlayLog();
        public List<Map> Maps => maps;
        public Map CurrentMap { get; set; }
        public T GetComponent<T>() where T : GameComponent => components.OfType<T>().FirstOrDefault();
        public GameComponent GetComponent(Type t) => components.FirstOrDefault(c => t.IsInstanceOfType(c));
        public void AddMap(Map map) { maps.Add(map); CurrentMap ??= map; }
        public virtual void ExposeData() { }
    }

    public sealed partial class Map : IThingHolder, RimWorld.IIncidentTarget
    {
        public Verse.AI.ReservationManager reservationManager;
        public RoofGrid roofGrid;
        public Verse.AI.PathFinder pathFinder;
        public Verse.AI.PawnPathPool pawnPathPool;
        public MapInfo info;
        public RimWorld.DangerWatcher dangerWatcher;
        public ExitMapGrid exitMapGrid;
        public MapTemperature mapTemperature;
        public Verse.AI.PawnDestinationReservationManager pawnDestinationReservationManager;
        public RimWorld.StoryState storyState;
        public WealthWatcher wealthWatcher;
        public RimWorld.StoryState StoryState => storyState;
        public int uniqueID;
        public List<MapComponent> components = new List<MapComponent>();
        public ListerThings listerThings = new ListerThings();
        private ItemAvailability itemAvailabilityInt;
        public ItemAvailability itemAvailability => itemAvailabilityInt ??= new ItemAvailability(this);
        public IEnumerable<Pawn> PlayerPawnsForStoryteller => mapPawns.FreeColonists;
        private FleckManager flecksInt; private RimWorld.FireWatcher fireWatcherInt; private RimWorld.GameConditionManager conditionsInt;
        private SkyManager skyInt; private EdificeGrid edificeInt; private ThingGrid thingGridInt; private MoteCounter moteInt;
        public FleckManager flecks => flecksInt ??= new FleckManager(this);
        public RimWorld.FireWatcher fireWatcher => fireWatcherInt ??= new RimWorld.FireWatcher(this);
        public RimWorld.GameConditionManager gameConditionManager => conditionsInt ??= new RimWorld.GameConditionManager(this);
        public SkyManager skyManager => skyInt ??= new SkyManager(this);
        public EdificeGrid edificeGrid => edificeInt ??= new EdificeGrid(this);
        public ThingGrid thingGrid => thingGridInt ??= new ThingGrid(this);
        public MoteCounter moteCounter => moteInt ??= new MoteCounter(this);
        private ListerFilthInHomeArea listerFilthInt;
        public ListerFilthInHomeArea listerFilthInHomeArea => listerFilthInt ??= new ListerFilthInHomeArea(this);
        public ListerBuildings listerBuildings;
        public ResourceCounter resourceCounter;
        public MapPawns mapPawns;
        public Verse.AI.Group.LordManager lordManager;
        private IntVec3 size;
        public IntVec3 Size => size;
        public IThingHolder ParentHolder => null;
        public WeatherManager weatherManager;
        public Map(int id, IntVec3 size) { uniqueID = id; this.size = size; mapPawns = new MapPawns(this); reservationManager = new Verse.AI.ReservationManager(this); roofGrid = new RoofGrid(this); pathFinder = new Verse.AI.PathFinder(this); pawnPathPool = new Verse.AI.PawnPathPool(this); info = new MapInfo(this); dangerWatcher = new RimWorld.DangerWatcher(this); exitMapGrid = new ExitMapGrid(this); mapTemperature = new MapTemperature(this); pawnDestinationReservationManager = new Verse.AI.PawnDestinationReservationManager(); storyState = new RimWorld.StoryState(this); wealthWatcher = new WealthWatcher(this); listerBuildings = new ListerBuildings(this); resourceCounter = new ResourceCounter(this); lordManager = new Verse.AI.Group.LordManager(this); weatherManager = new WeatherManager(this); }
        public T GetComponent<T>() where T : MapComponent => components.OfType<T>().FirstOrDefault();
        public MapComponent GetComponent(Type t) => components.FirstOrDefault(c => t.IsInstanceOfType(c));
        public IntVec3 Center => new IntVec3(size.x / 2, 0, size.z / 2);
        /// <summary>
        /// Always true here; the game checks that the map belongs to a player home.
        /// </summary>
        public bool IsPlayerHome => true;
        public override string ToString() => "Map-" + uniqueID;
    }

    public partial class MapPawns
    {
        public List<Pawn> SpawnedPawnsInFaction(Faction faction) => AllPawns.Where(p => p.Faction == faction).ToList();
        private readonly Map map;
        public MapPawns(Map map) { this.map = map; }
        /// <summary>
        /// Reads pawns from the map's thing lister on each call, where the game keeps its own pawn
        /// lists.
        /// </summary>
        public IEnumerable<Pawn> AllPawns => map.listerThings.AllThings.OfType<Pawn>();
        public List<Pawn> AllPawnsSpawned => AllPawns.ToList();
        public List<Pawn> FreeColonists => AllPawns.Where(p => p.IsColonist).ToList();
        public List<Pawn> FreeColonistsSpawned => FreeColonists;
        public int ColonistCount => FreeColonists.Count;
    }

    public static partial class Current
    {
        public static Game Game { get; set; }
        /// <summary>
        /// Gives only Entry or Playing, never MapInitializing, by whether a game is set.
        /// </summary>
        public static ProgramState ProgramState => Game == null ? ProgramState.Entry : ProgramState.Playing;
    }

    public enum ProgramState { Entry, MapInitializing, Playing }

    public static partial class Find
    {
        public static Game Game => Current.Game;
        public static TickManager TickManager => Current.Game?.tickManager;
        public static RimWorld.Planet.World World => Current.Game?.World;
        public static RimWorld.QuestManager QuestManager => Current.Game?.questManager;
        public static LetterStack LetterStack => Current.Game?.letterStack;
        public static RimWorld.StoryWatcher StoryWatcher => Current.Game?.storyWatcher;
        public static UniqueIDsManager UniqueIDsManager => Current.Game?.uniqueIDsManager;
        public static RimWorld.Planet.WorldObjectsHolder WorldObjects => Current.Game?.World.worldObjects;
        public static RimWorld.Planet.WorldPawns WorldPawns => Current.Game?.World.worldPawns;
        public static RimWorld.Selector Selector { get; } = new RimWorld.Selector();
        public static Map CurrentMap => Current.Game?.CurrentMap;
        public static List<Map> Maps => Current.Game?.Maps;
        public static FactionManager FactionManager => Current.Game?.factionManager;
        public static PlayLog PlayLog => Current.Game?.playLog;
        public static WindowStack WindowStack { get; } = new WindowStack();
        public static CameraDriver CameraDriver { get; } = new CameraDriver();
        public static UnityEngine.Camera Camera { get; } = new UnityEngine.GameObject("Camera").AddComponent<UnityEngine.Camera>();
        public static RimWorld.Targeter Targeter { get; } = new RimWorld.Targeter();
        public static RimWorld.Planet.WorldTargeter WorldTargeter { get; } = new RimWorld.Planet.WorldTargeter();
        public static DesignatorManager DesignatorManager { get; } = new DesignatorManager();
    }

    public partial class TickManager
    {
        private int ticksGameInt;
        public int TicksGame => ticksGameInt;
        /// <summary>
        /// Equals TicksGame here; the game adds the absolute start tick.
        /// </summary>
        public int TicksAbs => ticksGameInt;
        /// <summary>
        /// A plain field here, not tied to CurTimeSpeed as in the game, and DoSingleTick never
        /// reads it.
        /// </summary>
        public bool Paused;
        public TimeSpeed CurTimeSpeed = TimeSpeed.Normal;

        /// <summary>One game tick: game components, map components, then every spawned thing (its comps, a pawn's job, hediffs and needs).</summary>
        public void DoSingleTick()
        {
            ticksGameInt++;
            Game game = Current.Game;
            foreach (GameComponent c in game.components.ToList()) c.GameComponentTick();
            foreach (Map map in game.Maps.ToList())
            {
                foreach (MapComponent c in map.components.ToList()) c.MapComponentTick();
                map.lordManager.LordManagerTick();
                map.gameConditionManager.GameConditionManagerTick();
                map.flecks.FleckManagerTick();
                foreach (Thing t in map.listerThings.AllThings.ToList()) if (t.Spawned && !t.Destroyed) t.DoTick();
            }
        }

        public void DoTicks(int n) { for (int i = 0; i < n; i++) DoSingleTick(); }
    }

    public enum TimeSpeed { Paused, Normal, Fast, Superfast, Ultrafast }

    /// <summary>The host's plain new game: every GameComponent, one map with every MapComponent, two colonists.</summary>
    public static partial class GameMaker
    {
        /// <summary>
        /// Skips world and map generation: an empty 50 by 50 map and two colonists named in code
        /// stand in for the game's new-game setup.
        /// </summary>
        public static Game NewGame()
        {
            Game game = new Game();
            Current.Game = game;
            game.factionManager.Add(new Faction { def = FactionDefOf.PlayerColony, Name = "Colony" });
            foreach (Type t in typeof(GameComponent).AllSubclassesNonAbstract())
            {
                GameComponent c = (GameComponent)Activator.CreateInstance(t, game);
                game.components.Add(c);
                HostLoader.NoteComponent(c);
            }
            Map map = new Map(0, new IntVec3(50, 1, 50));
            game.AddMap(map);
            foreach (Type t in typeof(MapComponent).AllSubclassesNonAbstract())
            {
                MapComponent c = (MapComponent)Activator.CreateInstance(t, map);
                map.components.Add(c);
                HostLoader.NoteComponent(c);
            }
            foreach (string name in new[] { "Alice", "Bob" })
                GenSpawn.Spawn(PawnMaker.Colonist(name), map.Center + new IntVec3(name.Length, 0, 0), map);
            foreach (GameComponent c in game.components) c.StartedNewGame();
            foreach (GameComponent c in game.components) c.FinalizeInit();
            foreach (MapComponent c in map.components) c.FinalizeInit();
            return game;
        }
    }
}
