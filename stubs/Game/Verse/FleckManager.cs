// Stand-in for the host game's fleck system (FleckDef, FleckCreationData, FleckManager, FleckSystemBase, IFleck, FleckStatic, DrawBatch).
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Verse
{
    public partial class FleckDef : Def
    {
        public Type fleckSystemClass;
        public float fadeInTime;
        public float solidTime = 1f;
        public float fadeOutTime;
        public Vector3 scalingAnchor = new Vector3(0.5f, 0f, 0.5f);
        public Vector3 unattachedDrawOffset;
        public float rotateTowardsMoveDirectionExtraAngle;
    }

    public partial struct FleckCreationData
    {
        public FleckDef def;
        public Vector3 spawnPosition;
        public int ageTicksOverride;
        public float scale;
        public float velocitySpeed;
        public float velocityAngle;
        public float rotationRate;
        public float rotation;
        public float? airTimeLeft;
        public float? solidTimeOverride;
        public Color? instanceColor;
        public float orbitSpeed;
        public float orbitSnapStrength;
    }

    public interface IFleck
    {
        void Setup(FleckCreationData creationData);
        bool TimeInterval(float deltaTime, Map map);
        void Draw(DrawBatch batch);
        Vector3 GetPosition();
    }

    /// <summary>Counts what the flecks drew this frame.</summary>
    public partial class DrawBatch
    {
        public int drawn;
    }

    public partial struct FleckDrawPosition
    {
        public Vector3 worldPosition;
        public float height;
        public Vector3 anchorOffset;
        public Vector3 unattachedDrawOffset;
        public Vector3 attachedOffset;
        public FleckDrawPosition(Vector3 worldPos, float height, Vector3 anchorOffset, Vector3 unattachedDrawOffset, Vector3 attachedOffset)
        {
            worldPosition = worldPos; this.height = height; this.anchorOffset = anchorOffset; this.unattachedDrawOffset = unattachedDrawOffset; this.attachedOffset = attachedOffset;
        }
    }

    /// <summary>A fleck that stays where it spawned and ends after fade-in, solid and fade-out time.</summary>
    public partial struct FleckStatic : IFleck
    {
        public FleckDef def;
        public Vector3 spawnPosition;
        public FleckDrawPosition position;
        public float exactRotation;
        public float exactScale;
        public Color instanceColor;
        public float solidTime;
        public float ageSecs;
        public Vector3 AddedScale => new Vector3(exactScale, 1f, exactScale);
        public void Setup(FleckCreationData c)
        {
            def = c.def;
            spawnPosition = c.spawnPosition;
            position = new FleckDrawPosition(c.spawnPosition, 0f, Vector3.zero, def.unattachedDrawOffset, Vector3.zero);
            exactRotation = c.rotation;
            exactScale = c.scale;
            instanceColor = c.instanceColor ?? Color.white;
            solidTime = c.solidTimeOverride ?? def.solidTime;
            ageSecs = c.ageTicksOverride > 0 ? c.ageTicksOverride / 60f : 0f;
        }
        /// <summary>Ages the fleck; true when its life is over.</summary>
        public bool TimeInterval(float deltaTime, Map map)
        {
            ageSecs += deltaTime;
            return ageSecs >= def.fadeInTime + solidTime + def.fadeOutTime;
        }
        /// <summary>
        /// Draws nothing and only counts the call in batch.drawn, where RimWorld's FleckStatic
        /// draws its mesh through the batch.
        /// </summary>
        public void Draw(DrawBatch batch) { batch.drawn++; }
        public Vector3 GetPosition() => position.worldPosition;
    }

    public abstract partial class FleckSystem
    {
        public FleckManager parent;
        protected FleckSystem(FleckManager parent) { this.parent = parent; }
        public abstract void CreateFleck(FleckCreationData data);
        public abstract void Tick(float deltaTime);
        public abstract int Count { get; }
    }

    /// <summary>Holds the live flecks of one system; each tick ages them and drops those that ended.</summary>
    public partial class FleckSystemBase<TFleck> : FleckSystem where TFleck : struct, IFleck
    {
        public readonly List<TFleck> flecks = new List<TFleck>();
        public FleckSystemBase(FleckManager parent) : base(parent) { }
        public override int Count => flecks.Count;
        public override void CreateFleck(FleckCreationData data)
        {
            TFleck f = default;
            f.Setup(data);
            flecks.Add(f);
        }
        public override void Tick(float deltaTime)
        {
            for (int i = flecks.Count - 1; i >= 0; i--)
            {
                TFleck f = flecks[i];
                bool done = f.TimeInterval(deltaTime, parent.parent);
                if (done) flecks.RemoveAt(i); else flecks[i] = f;
            }
        }
    }

    /// <summary>The map's flecks: one system per fleckSystemClass, made on first use with ctor (FleckManager).</summary>
    public partial class FleckManager
    {
        public Map parent;
        public readonly Dictionary<Type, FleckSystem> systems = new Dictionary<Type, FleckSystem>();
        public FleckManager(Map parent) { this.parent = parent; }
        public void CreateFleck(FleckCreationData data)
        {
            Type t = data.def?.fleckSystemClass;
            if (t == null) return;
            if (!systems.TryGetValue(t, out FleckSystem sys)) systems[t] = sys = (FleckSystem)Activator.CreateInstance(t, this);
            sys.CreateFleck(data);
        }
        public T SystemOf<T>() where T : FleckSystem => systems.TryGetValue(typeof(T), out FleckSystem s) ? (T)s : null;
        /// <summary>One game tick of every fleck (1/60 s).</summary>
        public void FleckManagerTick() { foreach (FleckSystem s in new List<FleckSystem>(systems.Values)) s.Tick(1f / 60f); }
    }
}
