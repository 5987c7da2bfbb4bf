/*
 * Shoves the player with a fixed-strength impulse in a random horizontal direction, tilted
 * slightly upward, which the base impulse effect applies.
 */
using UnityEngine;

namespace CrowdControl.Delegates.Effects.Implementations
{
    // [effect] shove — Someone shoves the player in a random direction!
    [Effect("shove")]
    public class Shove : ImpulseEffect
    {
        private const float STRENGTH = 5f;

        public Shove(CrowdControlMod mod, NetworkClient client) : base(mod, client) { }

        protected override Vector3 Impulse
        {
            get
            {
                Vector2 planar = Random.insideUnitCircle.normalized;
                // Normalizing after adding the 0.4 lift keeps the length at STRENGTH: planar (1,0)
                // gives (1,0.4,0), about (0.93,0.37,0), times 5 ≈ (4.64,1.86,0).
                return new Vector3(planar.x, 0.4f, planar.y).normalized * STRENGTH;
            }
        }

        protected override string Message => "Someone shoved the player!";
    }
}
