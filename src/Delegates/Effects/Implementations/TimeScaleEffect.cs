/*
 * Sets Unity's global Time.timeScale to Scale for the effect's duration and registers
 * EffectCleanup.RestoreTimeScale under the subclass's type name. Stop completes that same key.
 */
using ConnectorLib.JSON;
using Game.Network;
using Game.Player;
using UnityEngine;

namespace CrowdControl.Delegates.Effects.Implementations;

/// <summary>
/// Slows (or speeds up) the whole game through Time.timeScale, then
/// restores it when the effect ends. Solo only.
/// </summary>
public abstract class TimeScaleEffect : PlayerEffect, ISoloOnlyEffect
{
    protected abstract float Scale { get; }
    protected abstract string Message { get; }

    protected TimeScaleEffect(CrowdControlMod mod, NetworkClient client) : base(mod, client)
    {
    }

    private string CleanupKey => GetType().Name;

    public override EffectResponse Start(EffectRequest request)
    {
        string blocked = Blocked();
        if (blocked != null)
            return EffectResponse.Retry(request.id, blocked);

        // This changes the scale for the whole game. Time.deltaTime is scaled by it, so a Scale of
        // 0.5 halves the delta time for every system that reads it.
        Time.timeScale = Scale;
        EffectCleanup.Register(CleanupKey, EffectCleanup.RestoreTimeScale);
        Mod.ShowGameUiMessage(Message);
        return Success(request);
    }

    public override EffectResponse Stop(EffectRequest request)
    {
        EffectCleanup.Complete(CleanupKey);
        return EffectResponse.Finished(request.id);
    }
}
