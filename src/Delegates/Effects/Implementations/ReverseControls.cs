using ConnectorLib.JSON;

namespace CrowdControl.Delegates.Effects.Implementations
{
    /// <summary>
    /// Reversed controls: sets <see cref="InputPatches.ReverseControls"/> for the
    /// duration; Stop completes the cleanup registration, which clears the flag again.
    /// </summary>
    // [effect] reverse_controls — WASD in reverse!
    [Effect("reverse_controls", 30)]
    public class ReverseControls : PlayerEffect
    {
        private const string CLEANUP_KEY = "reverse_controls";

        public ReverseControls(CrowdControlMod mod, NetworkClient client) : base(mod, client) { }

        public override EffectResponse Start(EffectRequest request)
        {
            // requireGround: false lets this start mid-air, unlike the trip and impulse effects.
            var blockers = Blocked(requireGround: false);
            if (blockers != null) return EffectResponse.Retry(request.id, blockers);

            InputPatches.ReverseControls = true;
            // The reset is registered right after the flag is set, so cleanup under this key owns
            // clearing it.
            EffectCleanup.Register(CLEANUP_KEY, () => InputPatches.ReverseControls = false);
            Mod.ShowGameUiMessage("The player's controls got reversed!");
            return Success(request);
        }

        public override EffectResponse Stop(EffectRequest request)
        {
            // This runs the reset registered under CLEANUP_KEY, which must be the same string
            // Start used.
            EffectCleanup.Complete(CLEANUP_KEY);
            return EffectResponse.Finished(request.id);
        }
    }
}
