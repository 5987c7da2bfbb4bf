/*
 * Holds three one-shot effects that act on the level. EverybodyDown pushes every player,
 * CheckpointRecall calls the teleporter's respawn, and Queasy fills the vomit meter. Each checks
 * Blocked first. They return Retry for passing states, such as nobody to knock, a teleport already
 * under way, no teleporter yet, or vomiting already in progress. They return Failure when the game
 * lacks a needed component or field, or throws.
 */
using System;
using ConnectorLib.JSON;
using Game.Network;
using Game.Player;
using Mirror;
using UnityEngine;

namespace CrowdControl.Delegates.Effects.Implementations;

/// <summary>
/// Every connected player gets knocked in a random direction, tilted
/// upwards.
/// </summary>
[EffectAttribute("everybody_down")]
public class EverybodyDown : PlayerEffect
{
    /// <summary>
    /// STRENGTH sets the length of every knock vector.
    /// </summary>
    private const float STRENGTH = 3f;

    public EverybodyDown(CrowdControlMod mod, NetworkClient client) : base(mod, client)
    {
    }

    public override EffectAudience Audience => EffectAudience.Everyone;

    private static Vector3 RandomKnock()
    {
        // Normalizing the random point gives a unit direction on the ground plane. Adding y 0.6
        // and normalizing again tilts it about 31° upward, and the final vector has a length of
        // exactly STRENGTH.
        Vector2 flat = UnityEngine.Random.insideUnitCircle.normalized;
        return new Vector3(flat.x, 0.6f, flat.y).normalized * STRENGTH;
    }

    public override EffectResponse Start(EffectRequest request)
    {
        string blocked = Blocked();
        if (blocked != null)
            return EffectResponse.Retry(request.id, blocked);

        int knocked = 0;
        foreach (var player in FS.AllPlayers())
        {
            try
            {
                // The local player is pushed straight through FS.Physics, while every other player
                // gets a Mirror command on that player carrying its netIdentity. Each call draws
                // its own direction.
                if (player.IsLocalPlayer)
                    FS.Physics?.AddImpulse(RandomKnock());
                else
                    player.CmdAddImpulseToModel(player.netIdentity, RandomKnock());
                // The knocked count includes every player whose call didn't throw. One player that
                // fails is logged and skipped, and the rest are still pushed.
                knocked++;
            }
            catch (Exception ex)
            {
                Mod.Logger.LogWarning($"[Crowd Control] Everybody Down could not reach a player: {ex.Message}");
            }
        }

        // If there are no players, or every call threw, the result is Retry.
        if (knocked == 0)
            return EffectResponse.Retry(request.id, "Nobody's standing up to be knocked down.");

        // The message depends on the count: "Everybody down!" for more than one player and "Down
        // you go!" for exactly one.
        Mod.ShowGameUiMessage(knocked > 1 ? "Everybody down!" : "Down you go!");
        return Success(request);
    }
}

/// <summary>The checkpoint system's own respawn, from anywhere in the level.</summary>
[EffectAttribute("checkpoint_recall")]
public class CheckpointRecall : PlayerEffect
{
    public CheckpointRecall(CrowdControlMod mod, NetworkClient client) : base(mod, client)
    {
    }

    public override EffectAudience Audience => EffectAudience.Everyone;

    public override EffectResponse Start(EffectRequest request)
    {
        string blocked = Blocked();
        if (blocked != null)
            return EffectResponse.Retry(request.id, blocked);

        // Don't steer a player who's already being sent home.
        if (FS.Teleporting)
            return EffectResponse.Retry(request.id, "The player is already being sent back.");

        var teleporter = FS.Find<PlayerTeleporter>();
        if (teleporter == null)
            return EffectResponse.Retry(request.id, "There's no checkpoint system running right now.");

        try
        {
            teleporter.ResetPlayer(-1f, -1, false);
        }
        catch (Exception ex)
        {
            Mod.Logger.LogError($"[Crowd Control] Checkpoint Recall threw: {ex}");
            // The exception is logged in full, and the viewer gets a short Failure message.
            return EffectResponse.Failure(request.id, "The game refused the checkpoint reset.");
        }

        Mod.ShowGameUiMessage("Back to the checkpoint!");
        return Success(request);
    }
}

/// <summary>Fills the vomit meter to the top - which the game takes as the cue to throw up.</summary>
[EffectAttribute("queasy")]
public class Queasy : PlayerEffect
{
    public Queasy(CrowdControlMod mod, NetworkClient client) : base(mod, client)
    {
    }

    public override EffectResponse Start(EffectRequest request)
    {
        string blocked = Blocked();
        if (blocked != null)
            return EffectResponse.Retry(request.id, blocked);

        var vomiting = FS.Component<PlayerVomitController>();
        if (vomiting is null)
            return EffectResponse.Failure(request.id, "The player has no stomach to upset.");

        // This check stops the meter being refilled while the player is already being sick.
        if (vomiting.IsVomitState)
            return EffectResponse.Retry(request.id, "The player is already being sick.");

        // Fill the meter to its maximum.
        if (!FS.TryGetField(vomiting, "_maxVomit", out float max) ||
            !FS.TrySetField(vomiting, "_currentVomit", max))
            return EffectResponse.Failure(request.id, "The game has changed and this effect can't find what it needs.");

        Mod.ShowGameUiMessage("The player isn't feeling so good...");
        return Success(request);
    }
}
