using UnityEngine;

namespace CrowdControl.Delegates.Effects.Implementations
{
    /// <summary>
    /// Launches the player mostly straight up.
    /// </summary>
    // [effect] launch — Whoops! Up up and away!
    [Effect("launch")]
    public class Launch : ImpulseEffect
    {
        private const float STRENGTH = 14f;

        public Launch(CrowdControlMod mod, NetworkClient client) : base(mod, client) { }

        // Mostly straight up, with a whisper of horizontal so it isn't identical on every roll.
        protected override Vector3 Impulse
        {
            get
            {
                // The horizontal part has length at most 0.15, so the tilt from vertical stays
                // under about 8.5°.
                Vector2 planar = Random.insideUnitCircle * 0.15f;
                // The magnitude is always 14, 2.8 times a shove's 5.
                return new Vector3(planar.x, 1f, planar.y).normalized * STRENGTH;
            }
        }

        protected override string Message => "Someone launched the player!";
    }
}
