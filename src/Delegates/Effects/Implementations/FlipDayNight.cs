using System;
using System.Collections.Generic;
using System.Linq;
using BepInEx.Logging;
using ConnectorLib.JSON;
using FriendlySteps;
using Game.World;
using UnityEngine;

namespace CrowdControl.Delegates.Effects.Implementations;

/// <summary>
/// Swaps the level's lighting to whichever of its own preset <see cref="EnvironmentSettings"/>
/// differs most in brightness from the current one.
/// </summary>
/// <remarks>
/// When the effect ends, the override is cleared and the environment is recomputed for the
/// current progress.
/// </remarks>
[Effect("flip_day_night", 60)]
public class FlipDayNight : PlayerEffect
{
    /// <summary>The EffectCleanup key for this effect.</summary>
    private const string CLEANUP_KEY = "flip_day_night";

    public FlipDayNight(CrowdControlMod mod, NetworkClient client) : base(mod, client)
    {
    }

    /// <summary>How bright the environment settings render, from the average of the ambient colour.</summary>
    private static float Brightness(EnvironmentSettings s) =>
        s == null ? 0f : (s.AmbientColor.r + s.AmbientColor.g + s.AmbientColor.b) / 3f;

    public override EffectResponse Start(EffectRequest request)
    {
        var blocked = Blocked(false);
        if (blocked != null)
            return EffectResponse.Retry(request.id, blocked);

        var env = FS.Find<EnvironmentController>();
        if (env == null)
            return EffectResponse.Retry(request.id, "The level's lighting isn't up yet.");

        List<EnvironmentSettings> presets;
        try
        {
            // The level's preset settings come from its environment points.
            presets = UnityEngine.Object.FindObjectsByType<Game.Timeline.EnvironmentPoint>(
                FindObjectsInactive.Include, FindObjectsSortMode.None)
                .Select(p => p.Settings)
                .Where(s => s != null)
                .Distinct()
                .ToList();
        }
        catch (Exception e)
        {
            Mod.Logger.LogError($"[Crowd Control] Flip Day/Night could not read the level's lighting: {e}");
            return EffectResponse.Failure(request.id, "Couldn't read the level's lighting.");
        }
        // Fewer than two distinct non-null presets leaves nothing different to switch to.
        if (presets.Count < 2)
            return EffectResponse.Retry(request.id, "This spot has only one time of day.");

        // Pick the preset whose brightness is farthest from the current settings.
        FS.TryGetField<EnvironmentSettings>(env, "_currentSettings", out var current);
        // A null current counts as brightness 0, which makes the brightest preset the pick.
        var now = Brightness(current);
        // Example: current 0.5, presets 0.2 and 0.9 give distances 0.3 and 0.4, so 0.9 wins. A
        // preset matching the current brightness loses to any preset that differs.
        var target = presets.OrderByDescending(s => Mathf.Abs(Brightness(s) - now)).First();
        // Equal brightness counts as day.
        var night = Brightness(target) < now;
        Mod.Logger.LogInfo(
            $"[Crowd Control] FlipDayNight: brightness {now:0.00} -> {Brightness(target):0.00} " +
            $"across {presets.Count} presets");

        env.SetWorkshopOverride(target);

        EffectCleanup.Register(CLEANUP_KEY, () =>
        {
            // If FS.Live gives null, the cleanup does nothing.
            var ec = FS.Live(env);
            if (ec == null)
                return;
            ec.ClearWorkshopOverride();
            try
            {
                // Progress is clamped at 0 so it is never negative. If recomputing throws, the
                // default settings are restored instead.
                ec.UpdateEnvironment(Mathf.Max(0f, FS.Progress));
            }
            catch
            {
                ec.RestoreDefaultSettings();
            }
        });

        Mod.ShowGameUiMessage(night ? "Night falls." : "The sun comes up.");
        return Success(request);
    }

    public override EffectResponse Stop(EffectRequest request)
    {
        // Runs the cleanup that Start registered under the same key.
        EffectCleanup.Complete(CLEANUP_KEY);
        return EffectResponse.Finished(request.id, null);
    }
}
