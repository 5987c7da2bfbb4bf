namespace CrowdControl.Delegates.Effects.Implementations
{
    /// <summary>
    /// Twitchy camera: scales the look-input multiplier by six for the duration.
    /// </summary>
    // [effect] twitchy_camera — A touch too twitchy, won't you agree?
    [Effect("twitchy_camera", 30)]
    public class TwitchyCamera : MovementFieldEffect
    {
        public TwitchyCamera(CrowdControlMod mod, NetworkClient client) : base(mod, client) { }

        /// <summary>
        /// Inverted camera scales this same field, and a multiplier of 1 becomes 6 while active.
        /// </summary>
        protected override string FieldName => "_mouseSensetivityMultiplier";
        protected override float Factor => 6f;
        protected override string Message => "The camera got twitchy!";
    }

    /// <summary>
    /// Inverted camera: negates the look-input multiplier for the duration.
    /// </summary>
    // [effect] inverted_camera — Left and right, up and down! Reversed!
    [Effect("inverted_camera", 30)]
    public class InvertedCamera : MovementFieldEffect
    {
        public InvertedCamera(CrowdControlMod mod, NetworkClient client) : base(mod, client) { }

        protected override string FieldName => "_mouseSensetivityMultiplier";
        /// <summary>
        /// -1 keeps the magnitude and flips the sign, inverting both look axes, e.g. 1.5 becomes
        /// -1.5.
        /// </summary>
        protected override float Factor => -1f;
        protected override string Message => "The camera got inverted!";
    }
}
