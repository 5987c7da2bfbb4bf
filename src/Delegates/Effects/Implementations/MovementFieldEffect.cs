/*
 * Multiplies one named float on the player's movement component by Factor, and later divides it
 * back. The value returned by ScaleField, which is the factor actually applied, drives the undo,
 * and a return of 0 is treated as the field not being found. The before and after reads only feed
 * the log line.
 */
using ConnectorLib.JSON;
using Game.Player;

namespace CrowdControl.Delegates.Effects.Implementations;

/// <summary>
/// Scales one PlayerMovement private float for as long as the effect lasts,
/// then restores the original value.
/// </summary>
public abstract class MovementFieldEffect : PlayerEffect
{
    protected abstract string FieldName { get; }
    protected abstract float Factor { get; }
    protected abstract string Message { get; }

    protected MovementFieldEffect(CrowdControlMod mod, NetworkClient client) : base(mod, client)
    {
    }

    private string CleanupKey => GetType().Name;

    public override EffectResponse Start(EffectRequest request)
    {
        string blocked = Blocked();
        if (blocked != null)
            return EffectResponse.Retry(request.id, blocked);

        var movement = FS.Movement;
        // The value in before is used only for the log line.
        FS.TryGetField(movement, FieldName, out float before);
        float applied = FS.ScaleField(movement, FieldName, Factor);
        if (applied == 0f)
            return EffectResponse.Failure(request.id, "The game has changed and this effect can't find what it needs.");

        FS.TryGetField(movement, FieldName, out float after);
        Mod.Logger.LogInfo($"[Crowd Control] {GetType().Name}: {FieldName} {before:0.###} -> {after:0.###} (x{applied})");

        // The closure captures this movement instance and the applied factor, and the undo uses
        // 1/applied rather than 1/Factor. For example, with applied 1.5, a speed of 10 becomes 15
        // and the undo scales it by 0.667 back to 10.
        EffectCleanup.Register(CleanupKey, () => FS.ScaleField(movement, FieldName, 1f / applied));
        Mod.ShowGameUiMessage(Message);
        return Success(request);
    }

    public override EffectResponse Stop(EffectRequest request)
    {
        EffectCleanup.Complete(CleanupKey);
        return EffectResponse.Finished(request.id);
    }
}
