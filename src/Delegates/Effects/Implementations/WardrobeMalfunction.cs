/*
 * Swaps the local player's hat, hair and top for random unlocked pieces and changes the player's
 * colour, with a restore registered for Stop. The current outfit and colour are recorded before
 * anything changes. Start counts how many slot and colour changes the game accepted and fails if
 * there were none. The restore closure holds the saved outfit and looks up the skin and colour
 * components again through FS.Live, skipping any that come back null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ConnectorLib.JSON;
using Game.Player;
using UnityEngine;

namespace CrowdControl.Delegates.Effects.Implementations;

[EffectAttribute("wardrobe_malfunction", 60f)]
public class WardrobeMalfunction : PlayerEffect
{
    public WardrobeMalfunction(CrowdControlMod mod, NetworkClient client) : base(mod, client)
    {
    }

    public override EffectResponse Start(EffectRequest request)
    {
        string blocked = Blocked();
        if (blocked != null)
            return EffectResponse.Retry(request.id, blocked);

        var player = FS.LocalNetworkPlayer;
        var systems = FS.Find<PlayerSkinSystem>();
        if (player == null || systems == null || systems.SkinElements == null)
            return EffectResponse.Retry(request.id, "The player's wardrobe isn't open yet.");
        if (!player.TryGetComponent<PlayerNetworkSkin>(out var skin) ||
            !player.TryGetComponent<PlayerNetworkColor>(out var color))
            return EffectResponse.Failure(request.id, "The player has no outfit to ruin.");

        // Remember the outfit first, so Stop() can put it back.
        List<KeyValuePair<int, Vector2Int>> worn;
        int wornColor;
        try
        {
            // ToList takes a copy of the current elements before any are changed. Each pair maps a
            // slot index to an element in x and a colour option in y, which matches how the
            // restore replays them.
            worn = skin.GetCurrentSkinElements().ToList();
            wornColor = color.Color;
        }
        catch (Exception ex)
        {
            Mod.Logger.LogError($"[Crowd Control] Could not read the player's outfit: {ex}");
            return EffectResponse.Failure(request.id, "Couldn't read the player's outfit.");
        }

        int changed = 0;
        foreach (SkinElementType slot in SLOTS)
        {
            if (!systems.SkinElements.Elements.TryGetValue(slot, out var options) || options == null)
                continue;

            // Only pick gear the player has unlocked.
            var unlocked = new List<int>();
            // The unlocked list holds indexes into options, and chosen is one of these indexes.
            for (int i = 0; i < options.Count; i++)
                if (options[i] != null && options[i].IsUnlocked)
                    unlocked.Add(i);

            int chosen;
            // The hat slot goes to -1 when nothing is unlocked or on a 25% roll. Other slots with
            // nothing unlocked are skipped and left as they are.
            if (slot == SkinElementType.Hat && (unlocked.Count == 0 || UnityEngine.Random.value < 0.25f))
                chosen = -1; // go hatless now and then
            else if (unlocked.Count == 0)
                continue;
            else
                chosen = unlocked[UnityEngine.Random.Range(0, unlocked.Count)];

            int element = 0;
            // The colour option is drawn only when the piece has more than one. It stays 0 for
            // single-option pieces and for the -1 hat.
            if (chosen >= 0 && options[chosen].ColorOptionCount > 1)
                element = UnityEngine.Random.Range(0, options[chosen].ColorOptionCount);

            if (skin.TryApplySkin((int)slot, chosen, element))
                changed++;
        }

        int colors = color.GetAvailableColorCount();
        if (colors > 1)
        {
            // The int Range returns 0 to colors-2, and shifting picks at or above wornColor skips
            // the worn colour. For example, with 4 colours and wornColor 2, the picks 0, 1 and 2
            // become 0, 1 and 3.
            int pick = UnityEngine.Random.Range(0, colors - 1);
            if (pick >= wornColor) pick++; // never land on the same colour
            if (color.TryApplyCheatColor(pick, out _))
                changed++;
        }

        // This return comes before Register, so a failed start leaves no restore entry.
        if (changed == 0)
            return EffectResponse.Failure(request.id, "The player has nothing else to wear.");

        EffectCleanup.Register(CLEANUP_KEY, () =>
        {
            // The components are looked up again at restore time, since the ones captured in Start
            // may no longer be usable by then.
            var liveSkin = FS.Live(skin);
            var liveColor = FS.Live(color);
            if (liveSkin != null)
                foreach (var piece in worn)
                    liveSkin.TryApplySkin(piece.Key, piece.Value.x, piece.Value.y);
            liveColor?.TryApplyCheatColor(wornColor, out _);
        });
        Mod.ShowGameUiMessage("Wardrobe malfunction!");
        return Success(request);
    }

    public override EffectResponse Stop(EffectRequest request)
    {
        // Put the outfit back.
        EffectCleanup.Complete(CLEANUP_KEY);
        return EffectResponse.Finished(request.id);
    }

    /// <summary>
    /// This is a fixed key shared by Start and Stop, unlike the type-name keys in the base-style
    /// effects.
    /// </summary>
    private const string CLEANUP_KEY = "wardrobe_malfunction";
    private static readonly SkinElementType[] SLOTS = {
        SkinElementType.Hat, SkinElementType.Hair, SkinElementType.Top
    };
}
