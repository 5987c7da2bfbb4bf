using ConnectorLib.JSON;
using Game.Player;

namespace CrowdControl.Delegates.Effects.Implementations
{
    /// <summary>
    /// Zooms the player camera in close on its target (_cameraDistance times 0.35). Mutually
    /// exclusive with the opposite zoom.
    /// </summary>
    // [effect] close_up — Way up close and personal with the player.
    [Effect("close_up", 30, "close_up", "birds_eye")]
    public class CloseUp : MovementFieldEffect
    {
        public CloseUp(CrowdControlMod mod, NetworkClient client) : base(mod, client) { }

        /// <summary>
        /// Birds-eye scales this same field, which is why the two are declared mutually exclusive.
        /// </summary>
        protected override string FieldName => "_cameraDistance";
        /// <summary>
        /// Example: a camera distance of 4 becomes 1.4 while active.
        /// </summary>
        protected override float Factor => 0.35f;
        protected override string Message => "The camera got up close and personal.";
    }

    /// <summary>
    /// Pulls the camera way back to bird's-eye view (_cameraDistance times 2.5).
    /// </summary>
    // [effect] birds_eye — The camera takes off way up, for a birds-eye view.
    [Effect("birds_eye", 30, "close_up", "birds_eye")]
    public class BirdsEye : MovementFieldEffect
    {
        public BirdsEye(CrowdControlMod mod, NetworkClient client) : base(mod, client) { }

        protected override string FieldName => "_cameraDistance";
        /// <summary>
        /// Example: a camera distance of 4 becomes 10 while active.
        /// </summary>
        protected override float Factor => 2.5f;
        protected override string Message => "The camera pulled way back.";
    }

    /// <summary>
    /// Fisheye lens: a 45° FOV boost for the duration, held under a lease key and released
    /// through the cleanup registry.
    /// </summary>
    // [effect] fisheye — Holding the player's FOV up high.
    [Effect("fisheye", 30)]
    public class Fisheye : PlayerEffect
    {
        /// <summary>
        /// One string names both the FOV lease and the cleanup entry, tying Start, Stop and removal
        /// together.
        /// </summary>
        private const string LEASE_KEY = "CrowdControl.Fisheye";
        private const float EXTRA_FOV = 45f;

        public Fisheye(CrowdControlMod mod, NetworkClient client) : base(mod, client) { }

        public override EffectResponse Start(EffectRequest request)
        {
            var blockers = Blocked();
            if (blockers != null) return EffectResponse.Retry(request.id, blockers);

            // This adds the 45° boost under this key, e.g. a 70° FOV shows as 115°.
            Game.Settings.Examples.CameraStatsChanger.AddAdditional(LEASE_KEY, EXTRA_FOV);
            // Removal goes by the lease key, so this registration is what lets Stop release the
            // boost.
            EffectCleanup.Register(LEASE_KEY, () => Game.Settings.Examples.CameraStatsChanger.RemoveAdditional(LEASE_KEY));
            Mod.ShowGameUiMessage("Fisheye lens!");
            return Success(request);
        }

        public override EffectResponse Stop(EffectRequest request)
        {
            // Completing the key runs RemoveAdditional for the same lease key.
            EffectCleanup.Complete(LEASE_KEY);
            return EffectResponse.Finished(request.id);
        }
    }
}
