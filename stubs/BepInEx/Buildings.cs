// Stand-in for the building types of 013's game: BuildingBase (state changes, per-frame PostUpdate), EBuildingState, FishFarmingPool.
using System.Diagnostics;
using System.Runtime.CompilerServices;
using UnityEngine;

public enum EBuildingState { Idle, Working, Disabled }

/// <summary>A building: each frame its Update runs PostUpdate; SwitchState changes its state.</summary>
public class BuildingBase : MonoBehaviour
{
    public EBuildingState State;
    /// <summary>How long the stand-in's PostUpdate takes, so a run shows differing times.</summary>
    public double workMs;

    private void Update() => PostUpdate();

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void SwitchState(EBuildingState nextState) { State = nextState; }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void PostUpdate() => BusyWait.For(workMs);
}

/// <summary>A fish farming pool, updated by Unity each frame.</summary>
public class FishFarmingPool : MonoBehaviour
{
    public double workMs;

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void Update() => BusyWait.For(workMs);
}

internal static class BusyWait
{
    public static void For(double ms)
    {
        if (ms <= 0) return;
        Stopwatch w = Stopwatch.StartNew();
        while (w.Elapsed.TotalMilliseconds < ms) { }
    }
}
