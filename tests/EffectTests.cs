/*
 * Checks, effect by effect, that a code sent through App changes what the game shows or stores,
 * and that timed effects put it back when they finish or are stopped. Each test builds its own
 * App, sends codes and reads the result from the game's printed output, the overlay, private
 * fields read by reflection through FS, or engine globals such as Physics.gravity and
 * Time.timeScale. A timed effect is followed by its id: wait for Success, check the change, then
 * wait for Finished with 0.1 s frames and check the restored value.
 */
using System.Linq;
using Game.Player;
using Game.Settings.Examples;
using UnityEngine;
using Xunit;

namespace CrowdControl.Tests
{
    /// <summary>What each group of effects changes in the game, and that it is undone.</summary>
    public class EffectTests
    {
        /// <summary>
        /// Reads a private float by reflection; NaN stands for an unreadable field, so an assertion
        /// against any expected number fails instead of passing on a default 0.
        /// </summary>
        static float Field(object target, string name) => FS.TryGetField(target, name, out float v) ? v : float.NaN;

        /// <summary>
        /// Splitting on the part gives one more piece than there are matches: "a on the player b on
        /// the player" splits into "a ", " b " and "", three pieces, so the count is 2.
        /// </summary>
        static int Count(string text, string part) => text.Split(part).Length - 1;

        [Fact]
        public void Impulses_PushThePlayer()
        {
            using var app = new App();
            Assert.Equal("Success", app.Run("shove").Status);
            Assert.Equal("Success", app.Run("launch").Status);
            // Each impulse prints one line naming the player, so after both the phrase appears
            // exactly twice.
            Assert.Equal(2, Count(app.Output, "on the player"));
        }

        [Fact]
        public void MovementFields_AreScaledWhileTheyRun()
        {
            using var app = new App();
            foreach (var code in new[] { "close_up", "twitchy_camera", "inverted_camera" })
                Assert.Equal("Success", app.Run(code).Status);
            // All three effects are still running here, so these are their combined scaling of the
            // defaults that StopAll later brings back, 4 and 1.
            Assert.Equal(1.4f, Field(FS.Movement, "_cameraDistance"), 3);
            Assert.Equal(-6f, Field(FS.Movement, "_mouseSensetivityMultiplier"), 3);

            // A null message stops every running effect, and no frame is run afterwards, so the
            // restore must happen inside the call itself.
            app.Mod.Scheduler.StopAll(null);
            Assert.Equal(4f, Field(FS.Movement, "_cameraDistance"), 3);
            Assert.Equal(1f, Field(FS.Movement, "_mouseSensetivityMultiplier"), 3);
        }

        [Fact]
        public void CrossedLegsAndReverseControls_ChangeTheInputThroughThePatches()
        {
            using var app = new App();
            app.Run("crossed_legs");
            app.Run("reverse_controls");
            // Both keys are pressed and one frame run so the game reads them while both patches
            // are active: the left click should step the right leg and W should walk backwards.
            Input.Press(KeyCode.Mouse0);
            Input.Press(KeyCode.W);
            EngineLoop.Frame();
            Assert.Contains("[Game] right leg steps", app.Output);
            Assert.Contains("[Game] The player walks back", app.Output);
        }

        [Fact]
        public void GameBuff_StartsAndStopsTheGamesOwnBuff()
        {
            using var app = new App();
            // The id ties both later answers to this request: Success when the buff starts,
            // Finished when its time is up.
            var id = app.Send("energy_drink");
            app.Answer(id, "Success");
            Assert.Contains("[Game] EnergyDrinkEffect started", app.Output);
            // 0.1 s frames move game time six times faster than the 1/60 s default, so the
            // effect's duration passes within Next's ten-second real-time limit.
            app.Answer(id, "Finished", 0.1f);
            Assert.Contains("[Game] EnergyDrinkEffect stopped", app.Output);
        }

        [Fact]
        public void Fisheye_HoldsTheFieldOfViewUp()
        {
            using var app = new App();
            var id = app.Send("fisheye");
            app.Answer(id, "Success");
            Assert.Equal(115f, CameraStatsChanger.FieldOfView);
            app.Answer(id, "Finished", 0.1f);
            Assert.Equal(70f, CameraStatsChanger.FieldOfView);
        }

        [Fact]
        public void Butterfingers_DropsTheHeldItemOnce()
        {
            using var app = new App();
            Assert.Equal("Success", app.Run("butterfingers").Status);
            Assert.Contains("[Game] The player dropped Lantern", app.Output);
            // The first drop empties the hand, so a second request answers Retry with the reason
            // rather than Success.
            Assert.Equal(("Retry", "The player isn't holding anything."), app.Run("butterfingers"));
        }

        [Fact]
        public void Spawns_PutTheGamesItemsAroundThePlayerAndTheDynamiteGoesAgain()
        {
            using var app = new App();
            Assert.Equal("Success", app.Run("round_of_drinks").Status);
            // Three BeerBuff clones from the first code plus one item from snack_delivery bring
            // the running count of spawn lines to four.
            Assert.Equal(3, Count(app.Output, "[Mirror] Spawned BeerBuff(Clone)"));
            Assert.Equal("Success", app.Run("snack_delivery").Status);
            Assert.Equal(4, Count(app.Output, "[Mirror] Spawned"));

            Assert.Equal("Success", app.Run("dynamite").Status);
            // About thirty frames of 0.1 s give the spawned dynamite enough game time to explode
            // and be destroyed over the network.
            app.Seconds(3f);
            Assert.Contains("[Game] Dynamite(Clone) explodes", app.Output);
            Assert.Contains("[Mirror] Destroyed Dynamite(Clone)", app.Output);
        }

        [Fact]
        public void FlipDayNight_TurnsDayToNightForItsTime()
        {
            using var app = new App();
            // The controller is fetched up front so its private current settings can be read
            // before and after the effect.
            var env = FS.Find<Game.World.EnvironmentController>();
            var id = app.Send("flip_day_night");
            app.Answer(id, "Success");
            Assert.Contains("Night falls.", app.Overlay);
            Assert.True(FS.TryGetField(env, "_currentSettings", out Game.World.EnvironmentSettings now));
            Assert.Equal("Night", now.name);

            app.Answer(id, "Finished", 0.1f);
            FS.TryGetField(env, "_currentSettings", out now);
            Assert.Equal("Day", now.name);
        }

        [Fact]
        public void Gravity_IsScaledAndPutBack()
        {
            using var app = new App();
            var id = app.Send("moon_gravity");
            app.Answer(id, "Success");
            // Gravity is expected at 0.15 of its normal value, -9.81 × 0.15 = -1.4715, compared to
            // three decimals.
            Assert.Equal(-9.81f * 0.15f, Physics.gravity.y, 3);
            app.Answer(id, "Finished", 0.1f);
            Assert.Equal(-9.81f, Physics.gravity.y, 3);
        }

        [Fact]
        public void EveryoneEffects_ReachEveryPlayerAndTheStomach()
        {
            // Three players let the test see the everyone effects reach players 2 and 3, not only
            // the local one.
            using var app = new App(players: 3);
            Assert.Equal("Success", app.Run("everybody_down").Status);
            Assert.Contains("on player 2", app.Output);
            Assert.Contains("on player 3", app.Output);

            Assert.Equal("Success", app.Run("checkpoint_recall").Status);
            Assert.True(FS.Teleporting);

            // About eleven 0.1 s frames pass after the recall before queasy is sent.
            app.Seconds(1.1f);
            Assert.Equal("Success", app.Run("queasy").Status);
            // One frame is run so the vomit controller can enter its state before it is checked;
            // while sick, another queasy is refused.
            EngineLoop.Frame();
            Assert.True(FS.Component<PlayerVomitController>().IsVomitState);
            Assert.Equal(("Retry", "The player is already being sick."), app.Run("queasy"));
        }

        [Fact]
        public void TimeScale_IsRestoredOnlyOnceThePauseMenuCloses()
        {
            using var app = new App();
            Assert.Equal("Success", app.Run("slow_motion").Status);
            Assert.Equal(0.5f, Time.timeScale);

            // The pause menu opens before everything is stopped, so the time scale must stay at
            // 0.5 through a frame and return to 1 only on the first frame after the menu closes.
            Game.Level.TogglePause();
            app.Mod.Scheduler.StopAll(null);
            EngineLoop.Frame();
            Assert.Equal(0.5f, Time.timeScale);
            Game.Level.TogglePause();
            EngineLoop.Frame();
            Assert.Equal(1f, Time.timeScale);
        }

        [Fact]
        public void WardrobeMalfunction_ChangesTheOutfitAndPutsItBack()
        {
            using var app = new App();
            var skin = FS.LocalNetworkPlayer.GetComponent<PlayerNetworkSkin>();
            var color = FS.LocalNetworkPlayer.GetComponent<PlayerNetworkColor>();
            // The worn elements are copied to a list first so the restored outfit can be compared
            // element by element after Finished.
            var worn = skin.GetCurrentSkinElements().ToList();

            var id = app.Send("wardrobe_malfunction");
            app.Answer(id, "Success");
            Assert.NotEqual(0, color.Color);

            app.Answer(id, "Finished", 0.1f);
            Assert.Equal(worn, skin.GetCurrentSkinElements().ToList());
            Assert.Equal(0, color.Color);
        }

        [Fact]
        public void Freeze_HoldsItsLockerSoThePlayerCannotMove()
        {
            using var app = new App();
            var id = app.Send("freeze");
            app.Answer(id, "Success");
            // While the effect runs its locker is held, and a W press over one frame must print no
            // walking line.
            Assert.True(FS.HasLocker(FS.LOCK_FREEZE));
            Input.Press(KeyCode.W);
            EngineLoop.Frame();
            Assert.DoesNotContain("walks", app.Output);

            app.Answer(id, "Finished", 0.1f);
            Assert.False(FS.HasLocker(FS.LOCK_FREEZE));
        }
    }
}
