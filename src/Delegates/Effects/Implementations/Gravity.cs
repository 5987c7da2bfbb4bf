/*
 * Scales Unity's global physics gravity by a factor each subclass supplies, for the length of a
 * timed effect. Start checks whether the effect is blocked, multiplies gravity, logs the change
 * and registers a cleanup under the concrete type's name. Stop completes that cleanup, which
 * divides the factor back out.
 */
using BepInEx.Logging;
using ConnectorLib.JSON;
using FriendlySteps;
using Game.Player;
using UnityEngine;

namespace CrowdControl.Delegates.Effects.Implementations;

/// <summary>
/// Multiplies <see cref="Physics.gravity"/> by a factor, and divides it back out when the
/// effect ends.
/// </summary>
public abstract class GravityEffect : PlayerEffect
{
    /// <summary>Multiplier applied to <see cref="Physics.gravity"/>.</summary>
    protected abstract float Factor { get; }

    /// <summary>Shown to the player when the effect starts.</summary>
    protected abstract string Message { get; }

    protected GravityEffect(CrowdControlMod mod, NetworkClient client) : base(mod, client)
    {
    }

    /// <summary>The EffectCleanup key - one per delegate type.</summary>
    private string CleanupKey => GetType().Name;

    public override EffectResponse Start(EffectRequest request)
    {
        var blocked = Blocked(false);
        if (blocked != null)
            return EffectResponse.Retry(request.id, blocked);

        // Read once so the cleanup divides by exactly the value multiplied in: with 0.15, a y of
        // -9.8 becomes -1.47, and dividing returns -9.8.
        var factor = Factor;
        var previous = Physics.gravity;
        Physics.gravity *= factor;
        Mod.Logger.LogInfo($"[Crowd Control] {GetType().Name}: gravity.y {previous.y:0.0} -> {Physics.gravity.y:0.0} (x{factor})");

        // Dividing instead of restoring the saved vector leaves other gravity changes made while
        // active in place.
        EffectCleanup.Register(CleanupKey, () => Physics.gravity /= factor);

        Mod.ShowGameUiMessage(Message);

        return Success(request);
    }

    public override EffectResponse Stop(EffectRequest request)
    {
        EffectCleanup.Complete(CleanupKey);
        return EffectResponse.Finished(request.id, null);
    }
}

[Effect("moon_gravity", 30, "moon_gravity", "heavy_gravity")]
public class MoonGravity : GravityEffect
{
    public MoonGravity(CrowdControlMod mod, NetworkClient client) : base(mod, client)
    {
    }

    protected override float Factor => 0.15f;
    protected override string Message => "One small step...";
}

[Effect("heavy_gravity", 30, "moon_gravity", "heavy_gravity")]
public class HeavyGravity : GravityEffect
{
    public HeavyGravity(CrowdControlMod mod, NetworkClient client) : base(mod, client)
    {
    }

    protected override float Factor => 2;
    protected override string Message => "Everything got heavier.";
}
