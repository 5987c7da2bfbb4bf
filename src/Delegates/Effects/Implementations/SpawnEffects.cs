/*
 * Spawns networked copies of the game's spawnable prefabs in a ring around the player, and only
 * the host can do it. SpawnAround does the checks and the placement, and returns null on success
 * or a viewer-facing message on failure. Each subclass first calls Blocked and answers Retry, then
 * turns any SpawnAround message into a Failure. RoundOfDrinks drops three of one pickup, while
 * SnackDelivery drops one item picked at random from a fixed list.
 */
using System;
using ConnectorLib.JSON;
using Game.Network;
using UnityEngine;

namespace CrowdControl.Delegates.Effects.Implementations;

/// <summary>
/// Spawns networked game objects into the level around the player.
/// Host only.
/// </summary>
public abstract class SpawnEffect : Effect
{
    protected SpawnEffect(CrowdControlMod mod, NetworkClient client) : base(mod, client)
    {
    }

    public override OnlineSupport OnlineSupport => OnlineSupport.Unsupported;

    /// <summary>
    /// Drops <paramref name="count"/> copies of the named spawnable around
    /// the player. The copies sit on a ring so they don't spawn inside
    /// each other.
    /// </summary>
    protected string SpawnAround(string resourceName, int count, float radius, float height)
    {
        // Not being host, a missing prefab and a missing player position each return a message
        // before anything is spawned.
        if (!FS.IsHost)
            return "Only the host can spawn things into the world.";

        var prefab = FS.SpawnablePrefab(resourceName);
        if (prefab == null)
            return $"The game doesn't seem to have a \"{resourceName}\" any more.";

        Vector3? anchor = FS.PlayerPosition;
        if (anchor == null)
            return "The player isn't in a level right now.";

        int spawned = 0;
        // The random starting angle turns each ring by a different amount, so repeated spawns
        // don't land in the same spots.
        float start = UnityEngine.Random.value * Mathf.PI * 2f;
        for (int i = 0; i < count; i++)
        {
            // The copies are spaced evenly around the circle. With count 3 they sit at start,
            // start+120° and start+240°, and with count 1 there is only start. Radius sets the
            // distance on the XZ plane and height lifts each copy on Y.
            float angle = start + (Mathf.PI * 2f * i) / count;
            Vector3 offset = new Vector3(Mathf.Cos(angle) * radius, height, Mathf.Sin(angle) * radius);
            if (FS.SpawnNetworked(prefab, anchor.Value + offset) != null)
                spawned++;
        }

        // Success needs only one SpawnNetworked call that returns non-null, so a partial spawn
        // still counts as success.
        return spawned > 0 ? null : "The spawn failed - check the BepInEx log.";
    }

    /// <summary>
    /// A null result means the effect may go ahead, and a string is the reason to retry.
    /// </summary>
    protected static string Blocked()
    {
        if (FS.Player == null)
            return "The player isn't in a level right now.";
        if (!FS.MovementEnabled)
            return "The level is still loading.";
        return null;
    }
}

/// <summary>Three of the game's beer pickups around the player.</summary>
[EffectAttribute("round_of_drinks")]
public class RoundOfDrinks : SpawnEffect
{
    public RoundOfDrinks(CrowdControlMod mod, NetworkClient client) : base(mod, client)
    {
    }

    public override EffectResponse Start(EffectRequest request)
    {
        string blocked = Blocked();
        if (blocked != null)
            return EffectResponse.Retry(request.id, blocked);

        // Every SpawnAround message, including the non-host and no-position cases, becomes a
        // Failure here rather than a Retry.
        string failure = SpawnAround("BeerBuff", 3, 1.5f, 0.6f);
        if (failure != null)
            return EffectResponse.Failure(request.id, failure);

        Mod.ShowGameUiMessage("Drinks are on the viewers!");
        return new EffectResponse(request.id, EffectStatus.Success);
    }
}

/// <summary>A random food pickup next to the player.</summary>
[EffectAttribute("snack_delivery")]
public class SnackDelivery : SpawnEffect
{
    private static readonly string[] MENU = {
        "Chili", "Cigar", "EnergyDrink", "Mushroom",
        "Burger", "IceCream", "Marshmallow", "BeerBuff"
    };

    public SnackDelivery(CrowdControlMod mod, NetworkClient client) : base(mod, client)
    {
    }

    public override EffectResponse Start(EffectRequest request)
    {
        string blocked = Blocked();
        if (blocked != null)
            return EffectResponse.Retry(request.id, blocked);

        // The int overload of Random.Range excludes its upper bound, so any of the eight entries
        // can be picked.
        string pick = MENU[UnityEngine.Random.Range(0, MENU.Length)];
        string failure = SpawnAround(pick, 1, 1f, 0.6f);
        if (failure != null)
            return EffectResponse.Failure(request.id, failure);

        Mod.ShowGameUiMessage($"Snack delivery: {pick}!");
        return new EffectResponse(request.id, EffectStatus.Success);
    }
}
