/*
 * Runs one of the game's own PlayerEffectBase assets as a timed effect. Start looks up the asset
 * and the level's systems and calls StartExecute, and it stores them only if that call succeeds.
 * Tick then passes the stored pair to UpdateEffect each tick with the frame's delta time, and
 * StopBuff calls StopExecute once. Start and Stop are linked by a cleanup entry keyed by the
 * concrete type name. The m_running flag makes StopBuff do nothing after its first run.
 */
using System;
using ConnectorLib.JSON;
using Game.Player;
using UnityEngine;

namespace CrowdControl.Delegates.Effects.Implementations;

/// <summary>
/// A timed boost the game ships as a PlayerEffectBase asset. It is started
/// when the effect starts, updated every tick, and stopped when the effect
/// ends.
/// </summary>
public abstract class GameBuffEffect<T> : PlayerEffect where T : PlayerEffectBase
{
    /// <summary>
    /// These three fields are set together, and only after StartExecute returns without throwing,
    /// so Tick and StopBuff see either all of them or none.
    /// </summary>
    private T m_asset;
    private SystemHandler m_systems;
    private bool m_running;

    protected abstract string Message { get; }

    protected GameBuffEffect(CrowdControlMod mod, NetworkClient client) : base(mod, client)
    {
    }

    /// <summary>
    /// The key is the runtime subclass name, so two different buffs get separate cleanup entries,
    /// but two requests for the same buff share one.
    /// </summary>
    private string CleanupKey => GetType().Name;

    public override EffectResponse Start(EffectRequest request)
    {
        string blocked = Blocked();
        if (blocked != null)
            return EffectResponse.Retry(request.id, blocked);

        var asset = FS.GameEffect<T>();
        // A missing asset returns Failure because retrying would not help, while systems that
        // aren't up yet return Retry.
        if (asset == null)
            return EffectResponse.Failure(request.id, $"The game's {typeof(T).Name} asset wasn't found.");

        var systems = FS.Systems;
        if (systems == null)
            return EffectResponse.Retry(request.id, "The level's systems aren't up yet.");

        try
        {
            asset.StartExecute(systems);
        }
        catch (Exception ex)
        {
            // Nothing has been stored yet, so after this failure Tick and StopBuff both do
            // nothing.
            Mod.Logger.LogError($"[Crowd Control] {typeof(T).Name}.StartExecute threw: {ex}");
            return EffectResponse.Failure(request.id, "The game refused the buff.");
        }

        m_asset = asset;
        m_systems = systems;
        m_running = true;

        EffectCleanup.Register(CleanupKey, StopBuff);
        Mod.ShowGameUiMessage(Message);
        return Success(request);
    }

    public override EffectResponse Tick(EffectRequest request)
    {
        if (m_running && m_asset != null && m_systems != null)
        {
            try
            {
                m_asset.UpdateEffect(m_systems, Time.deltaTime);
            }
            catch (Exception ex)
            {
                Mod.Logger.LogWarning($"[Crowd Control] {typeof(T).Name}.UpdateEffect threw: {ex.Message}");
            }
        }
        // Returning null sends no status from the tick, so the effect keeps running until its
        // duration ends.
        return null; // the duration decides when this ends
    }

    public override EffectResponse Stop(EffectRequest request)
    {
        EffectCleanup.Complete(CleanupKey);
        return EffectResponse.Finished(request.id);
    }

    private void StopBuff()
    {
        if (!m_running)
            return;
        // The flag is cleared before the call, so even a throwing StopExecute leaves the buff
        // marked stopped and it won't be stopped again.
        m_running = false;
        try
        {
            // The systems that are live now take priority, and the ones captured in Start are used
            // only when FS.Systems is null.
            m_asset?.StopExecute(FS.Systems ?? m_systems);
        }
        catch (Exception ex)
        {
            // The session may already be gone between levels - fine.
            Mod.Logger.LogInfo($"[Crowd Control] {typeof(T).Name}.StopExecute threw (session gone?): {ex.Message}");
        }
    }
}
