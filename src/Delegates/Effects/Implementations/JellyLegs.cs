using UnityEngine;

namespace CrowdControl.Delegates.Effects.Implementations
{
    /// <summary>
    /// Scales the player's <c>_legTargetDeviation</c> by 0.6 for the duration.
    /// Mutually exclusive with sea legs.
    /// </summary>
    // [effect] jelly_legs — Messes with the player's ground-following feet.
    [Effect("jelly_legs", 30, "jelly_legs", "sea_legs")]
    public class JellyLegs : MovementFieldEffect
    {
        public JellyLegs(CrowdControlMod mod, NetworkClient client) : base(mod, client) { }

        /// <summary>
        /// Sea legs scales this same field, so the two are declared mutually exclusive rather than
        /// stacking multiplicatively.
        /// </summary>
        protected override string FieldName => "_legTargetDeviation";
        /// <summary>
        /// Example: a deviation of 1 becomes 0.6 while active.
        /// </summary>
        protected override float Factor => 0.6f;
        protected override string Message => "The player's legs turned to jelly!";
    }
}
