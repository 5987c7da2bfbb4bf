using UnityEngine;

namespace CrowdControl.Delegates.Effects.Implementations
{
    /// <summary>Mutually exclusive with jelly legs.</summary>
    // [effect] sea_legs — Messes with the player's ground-following feet the other way.
    [Effect("sea_legs", 30, "jelly_legs", "sea_legs")]
    public class SeaLegs : MovementFieldEffect
    {
        public SeaLegs(CrowdControlMod mod, NetworkClient client) : base(mod, client) { }

        protected override string FieldName => "_legTargetDeviation";
        /// <summary>
        /// 1.6 widens the deviation, the opposite of jelly legs' 0.6 on the same field.
        /// </summary>
        protected override float Factor => 1.6f;
        protected override string Message => "The player found their sea legs!";
    }
}
