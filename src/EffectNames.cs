using System.Collections.Generic;
using System.Text;

namespace CrowdControl
{
    /// <summary>
    /// Friendly display names for the pack's effect codes.
    ///
    /// A code missing from the table falls back to prettified code text, so
    /// a newly added effect still reads sensibly even before it is named here.
    /// </summary>
    public static class EffectNames
    {
        /// <summary>
        /// Lookups use the default case-sensitive comparer, so "Trip" misses the table and goes
        /// through Prettify.
        /// </summary>
        private static readonly Dictionary<string, string> NAMES = new Dictionary<string, string>
        {
            { "trip", "Trip" },
            { "shove", "Shove" },
            { "launch", "Launch" },
            { "jelly_legs", "Jelly Legs" },
            { "sea_legs", "Sea Legs" },
            { "freeze", "Freeze" },
            { "crossed_legs", "Crossed Legs" },
            { "reverse_controls", "Reverse Controls" },
            { "energy_drink", "Energy Drink" },
            { "another_round", "Another Round" },
            { "hot_chili", "Hot Chili" },
            { "gassy", "Gassy" },
            { "big_head", "Big Head" },
            { "queasy", "Queasy" },
            { "close_up", "Close Up" },
            { "birds_eye", "Bird's Eye" },
            { "fisheye", "Fisheye" },
            { "twitchy_camera", "Twitchy Camera" },
            { "inverted_camera", "Inverted Camera" },
            { "butterfingers", "Butterfingers" },
            { "round_of_drinks", "Round of Drinks" },
            { "snack_delivery", "Snack Delivery" },
            { "dynamite", "Dynamite" },
            { "flip_day_night", "Flip Day/Night" },
            { "moon_gravity", "Moon Gravity" },
            { "heavy_gravity", "Heavy Gravity" },
            { "everybody_down", "Everybody Down" },
            { "checkpoint_recall", "Checkpoint Recall" },
            { "slow_motion", "Slow Motion" },
            { "fast_forward", "Fast Forward" },
            { "wardrobe_malfunction", "Wardrobe Malfunction" },
        };

        /// <summary>Friendly name for an effect code, or a generic fallback.</summary>
        public static string Describe(string code)
        {
            // Null or empty gives a phrase that fits inside a sentence.
            if (string.IsNullOrEmpty(code)) return "an effect";
            return NAMES.TryGetValue(code, out var name) ? name : Prettify(code);
        }

        /// <summary>Best-effort title case of a snake-case code for unnamed effects.</summary>
        private static string Prettify(string code)
        {
            // Every input character yields exactly one output character, so the length is known.
            var result = new StringBuilder(code.Length);
            bool newWord = true;
            foreach (var c in code)
            {
                // Repeated separators give repeated spaces, and a leading separator gives a
                // leading space.
                if (c == '_' || c == '-')
                {
                    result.Append(' ');
                    newWord = true;
                }
                else
                {
                    // Only each word's first character changes, so "BIG_head" becomes "BIG Head".
                    // The invariant culture keeps casing independent of the player's locale.
                    result.Append(newWord ? char.ToUpperInvariant(c) : c);
                    newWord = false;
                }
            }
            return result.ToString();
        }
    }
}
