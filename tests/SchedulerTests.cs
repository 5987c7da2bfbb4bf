/*
 * Tests how the scheduler answers a request: an instant effect answers Success, a timed effect
 * answers Success and later Finished and is then undone, and a request is turned away with Retry,
 * Unavailable or Failure and a reason depending on the game state, the player count, the host role
 * or an effect already running. The jelly_legs deviation field, read by reflection, is the visible
 * sign of a timed effect. The last two tests call EffectCleanup and EffectNames directly, without
 * an App.
 */
using UnityEngine;
using Xunit;

namespace CrowdControl.Tests
{
    /// <summary>How a request is answered, and how a timed effect runs, stops and is refused.</summary>
    public class SchedulerTests
    {
        /// <summary>
        /// NaN when the field can't be read, so no assertion passes by accident.
        /// </summary>
        static float Deviation => FS.TryGetField(FS.Movement, "_legTargetDeviation", out float v) ? v : float.NaN;

        [Fact]
        public void InstantEffect_ChangesTheGameAndAnswersSuccess()
        {
            using var app = new App();
            Assert.Equal("Success", app.Run("trip").Status);
            Assert.True(FS.InRagdoll);
            Assert.Contains("Whoops.", app.Overlay);
            // Once the player is on the floor, a second trip is refused with Retry and the reason.
            Assert.Equal(("Retry", "The player is already on the floor."), app.Run("trip"));
        }

        [Fact]
        public void TimedEffect_RunsItsDurationThenIsUndoneAndFinished()
        {
            using var app = new App();
            var id = app.Send("jelly_legs");
            app.Answer(id, "Success");
            Assert.Equal(0.6f, Deviation, 3);

            var start = Time.unscaledTime;
            app.Answer(id, "Finished", 0.1f);
            // With 0.1 s frames, Finished must come 29.5 to 30.5 s of unscaled time after Success,
            // pinning the duration near thirty seconds.
            Assert.InRange(Time.unscaledTime - start, 29.5f, 30.5f);
            Assert.Equal(1f, Deviation, 3);
        }

        [Fact]
        public void TimedEffect_TimeStandsStillWhileTheGameIsNotReady()
        {
            using var app = new App();
            var id = app.Send("jelly_legs");
            app.Answer(id, "Success");
            Game.Level.TogglePause();
            // Forty seconds of frames pass while paused and the effect is still applied, so paused
            // time isn't counted; after unpausing, Finished still arrives.
            app.Seconds(40f);
            Assert.Equal(0.6f, Deviation, 3);

            Game.Level.TogglePause();
            app.Answer(id, "Finished", 0.1f);
        }

        [Fact]
        public void UnknownCode_IsAnsweredUnavailable()
        {
            using var app = new App();
            Assert.Equal(("Unavailable", "There is no effect \"tripp\" in this game."), app.Run("tripp"));
        }

        [Fact]
        public void NotReady_IsRetriedWithTheReason()
        {
            using var app = new App();
            Game.Level.TogglePause();
            Assert.Equal(("Retry", "The player has the pause menu open."), app.Run("trip"));

            Game.Level.TogglePause();
            EngineLoop.SetFocus(false);
            Assert.Equal(("Retry", "The game window is not focused."), app.Run("trip"));
            // Neither refused trip may have reached the game.
            Assert.False(FS.InRagdoll);
        }

        [Fact]
        public void Multiplayer_RefusesSoloOnlyEffectsButRunsTeamEffectsWhilePaused()
        {
            using var app = new App(players: 2);
            // With two players slow_motion answers Unavailable and leaves the time scale alone,
            // while everybody_down succeeds even with the menu open.
            Assert.Equal("Unavailable", app.Run("slow_motion").Status);
            Assert.Equal(1f, Time.timeScale);

            Game.Level.TogglePause();
            Assert.Equal("Success", app.Run("everybody_down").Status);
        }

        [Fact]
        public void Guest_CannotSpawn()
        {
            using var app = new App(players: 2, host: false);
            // A guest gets Failure for one spawn and Unavailable for the other, and nothing may be
            // spawned.
            Assert.Equal(("Failure", "Only the host can spawn things into the world."), app.Run("round_of_drinks"));
            Assert.Equal("Unavailable", app.Run("dynamite").Status);
            Assert.DoesNotContain("[Mirror] Spawned", app.Output);
        }

        [Fact]
        public void RunningEffect_BlocksItsOwnCodeAndItsTags()
        {
            using var app = new App();
            Assert.Equal("Success", app.Run("jelly_legs").Status);
            // A different code is refused while jelly_legs runs, naming the running effect, and
            // the deviation keeps jelly_legs' 0.6.
            Assert.Equal(("Retry", "Jelly Legs is already running."), app.Run("sea_legs"));
            Assert.Equal("Retry", app.Run("jelly_legs").Status);
            Assert.Equal(0.6f, Deviation, 3);
        }

        [Fact]
        public void StopAll_StopsAndFinishesEveryRunningEffect()
        {
            using var app = new App();
            var legs = app.Send("jelly_legs");
            app.Answer(legs, "Success");
            var crossed = app.Send("crossed_legs");
            app.Answer(crossed, "Success");

            app.Mod.Scheduler.StopAll("Stopped by the test.");
            // StopAll answers every running request Finished with its message at once, so both
            // answers are read with no frames run.
            Assert.Equal("Stopped by the test.", (string)app.Answer(legs, "Finished", 0)["message"]);
            app.Answer(crossed, "Finished", 0);
            Assert.Equal(1f, Deviation, 3);
            Assert.False(InputPatches.SwapLegs);
        }

        [Fact]
        public void Cleanup_RunsEachUndoOnceAndAllOfThemDespiteAFailure()
        {
            var runs = 0;
            EffectCleanup.Register("a", () => runs++);
            EffectCleanup.Complete("a");
            EffectCleanup.Complete("a");
            // Complete runs the registered undo once; completing the same key again does nothing.
            Assert.Equal(1, runs);

            EffectCleanup.Register("b", () => throw new System.InvalidOperationException());
            EffectCleanup.Register("c", () => runs++);
            EffectCleanup.ResetAll();
            EffectCleanup.ResetAll();
            // ResetAll carries on past the throwing undo and runs c, and a second ResetAll finds
            // nothing left, so runs ends at 2, a once and c once.
            Assert.Equal(2, runs);
        }

        [Fact]
        public void EffectNames_FallBackToTheCodeInTitleCase()
        {
            // The expected names show an apostrophe kept in "Bird's Eye", a hyphen splitting words
            // as an underscore does, and null giving "an effect".
            Assert.Equal("Bird's Eye", EffectNames.Describe("birds_eye"));
            Assert.Equal("Rubber Duck Storm", EffectNames.Describe("rubber_duck-storm"));
            Assert.Equal("an effect", EffectNames.Describe(null));
        }
    }
}
