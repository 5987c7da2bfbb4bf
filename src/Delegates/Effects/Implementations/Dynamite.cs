using System.Collections;
using ConnectorLib.JSON;
using FriendlySteps;
using Game.Player;
using UnityEngine;

namespace CrowdControl.Delegates.Effects.Implementations;

/// <summary>
/// Drops a pack of the game's own dynamite right on the player.
/// </summary>
/// <remarks>
/// Only the host can spawn it, because the spawn goes out to every client.
/// </remarks>
[Effect("dynamite")]
public class Dynamite : SpawnEffect
{
    public Dynamite(CrowdControlMod mod, NetworkClient client) : base(mod, client)
    {
    }

    public override EffectResponse Start(EffectRequest request)
    {
        var blocked = Blocked();
        if (blocked != null)
            return EffectResponse.Retry(request.id, blocked);
        // Checked after Blocked, so a blocked game asks for a retry rather than being reported
        // unavailable.
        if (!FS.IsHost)
            return EffectResponse.Unavailable(request.id, "Only the host's Crowd Control can spawn dynamite.");

        var prefab = FS.SpawnablePrefab("dynamite");
        if (prefab == null)
            return EffectResponse.Failure(request.id, "The game doesn't seem to have dynamite any more.");

        var position = FS.PlayerPosition;
        if (position == null)
            return EffectResponse.Retry(request.id, "The player isn't in a level right now.");

        // A little above the player, with a small random sideways offset.
        var jitter = Random.insideUnitCircle * 0.4f;
        // The jitter is at most 0.4 units, so the bomb appears 2.5 units up and no more than 0.4
        // to the side.
        var offset = new Vector3(jitter.x, 2.5f, jitter.y);
        var bomb = FS.SpawnNetworked(prefab, position.Value + offset);
        if (bomb == null)
            return EffectResponse.Failure(request.id, "The spawn failed - check the BepInEx log.");

        // With no mod instance the coroutine never starts, and this effect does not remove the
        // bomb.
        CrowdControlMod.Instance?.StartCoroutine(DetonateOnce(bomb));

        Mod.ShowGameUiMessage("Incoming!");
        return new EffectResponse(request.id, EffectStatus.Success);
    }

    private static IEnumerator DetonateOnce(GameObject bomb)
    {
        var nb = bomb != null ? bomb.GetComponent<NetworkBomb>() : null;
        var seen = 0f;
        // Ends when the bomb is gone, its cooldown passes 0.5, or four seconds of scaled frame
        // time have built up.
        while (bomb != null && seen < 4f)
        {
            // Stop waiting once the bomb's cooldown is running, or after four seconds.
            if (nb != null && FS.TryGetField<float>(nb, "_coolDown", out var cd) && cd > 0.5f)
                break;
            seen += Time.deltaTime;
            yield return null;
        }

        // Only the bomb is removed.
        yield return new WaitForSeconds(0.2f);
        FS.DestroyNetworked(bomb);
    }
}
