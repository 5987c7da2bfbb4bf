/*
 * Tests the plug-in's own duties apart from single effects: what loading installs and reports, how
 * the connection reports game state, skips bad input, survives loss and reconnects, what the
 * reconnect and diagnostics hotkeys draw, and what quitting the game undoes. Tests often build an
 * App with listen false so the plug-in starts with no client to reach, then run frames through
 * EngineLoop and read the printed output, GUI.Drawn or messages from the socket. Some build two or
 * three Apps in turn inside using blocks, each disposed before the next, so every one starts with
 * the engine loop cleared and its own connection.
 */
using System.Linq;
using System.Reflection;
using System.Threading;
using Game.Network;
using HarmonyLib;
using UnityEngine;
using Xunit;

namespace CrowdControl.Tests
{
    /// <summary>The plug-in's own jobs: load, connection, hotkeys, game state and shutdown.</summary>
    public class PluginTests
    {
        /// <summary>
        /// The game input method the plug-in patches; its Harmony patch info shows whether the
        /// plug-in's prefix is installed.
        /// </summary>
        static MethodInfo PatchedInput => typeof(NInputSystem).GetMethod(nameof(NInputSystem.GetMouseButton));

        [Fact]
        public void Load_PatchesTheInputAndLoadsEveryEffect()
        {
            using var app = new App(listen: false);
            // Even with no client listening, loading must report the effect count and install
            // exactly one prefix.
            Assert.Contains("Crowd Control initialized with 31 effects.", app.Output);
            Assert.Single(Harmony.GetPatchInfo(PatchedInput).Prefixes);
        }

        [Fact]
        public void Connection_ReportsTheGameStateAtOnce()
        {
            // The start time is taken before the App is built, so the Good state must arrive
            // within one second of unscaled time counted from construction.
            var start = Time.unscaledTime;
            using var app = new App();
            app.State("Good");
            Assert.True(Time.unscaledTime - start < 1f);
        }

        [Fact]
        public void Loss_StopsRunningEffectsAndUndoesThem()
        {
            using var app = new App();
            var id = app.Send("jelly_legs");
            app.Answer(id, "Success");
            app.Quit();
            // SpinUntil waits up to 5000 ms of real time for the plug-in to notice the closed
            // socket; one frame is then run before the undo and the overlay are checked.
            Assert.True(SpinWait.SpinUntil(() => !app.Mod.ClientConnected, 5000));
            EngineLoop.Frame();

            Assert.True(FS.TryGetField(FS.Movement, "_legTargetDeviation", out float deviation));
            Assert.Equal(1f, deviation, 3);
            Assert.Contains("Crowd Control: Disconnected", app.Overlay);
            Assert.Contains("Crowd Control disconnected.", app.Overlay);

            // The client app comes back: the plug-in connects again by itself and reports the state.
            app.Listen();
            app.Accept();
            app.State("Good");
        }

        [Fact]
        public void MalformedMessage_IsSkippedAndTheNextOneAnswered()
        {
            using var app = new App();
            // A message cut off mid-object, ended by the zero byte SendRaw appends; the next
            // well-formed request must still be answered and the connection kept.
            app.SendRaw("{\"id\": ");
            Assert.Equal("Success", app.Run("trip").Status);
            Assert.True(app.Mod.ClientConnected);
        }

        [Fact]
        public void Overlay_ShowsNoSessionWithoutTheAppAndConnectedWithIt()
        {
            // This App is disposed before the next is built, so the second starts from a cleared
            // engine loop.
            using (var alone = new App(listen: false))
            {
                EngineLoop.Frame();
                Assert.StartsWith("Crowd Control: No session (client app not found)", alone.Overlay);
            }
            using var app = new App();
            app.State("Good");
            EngineLoop.Frame();
            // Just after connecting the overlay holds the status line and a connected notice;
            // after about 5.1 s of 0.1 s frames only the status line remains.
            Assert.Equal(new[] { "Crowd Control: Connected", "Crowd Control connected!" }, GUI.Drawn);
            app.Seconds(5.1f);
            Assert.Equal(new[] { "Crowd Control: Connected" }, GUI.Drawn);
        }

        [Fact]
        public void ReconnectHotkey_RepliesByTheConnectionOnceACooldown()
        {
            using (var alone = new App(listen: false))
            {
                Thread.Sleep(300);
                // With nothing listening the reconnect request returns false, and two F8 presses
                // in a row must draw the not-found notice only once, as the cooldown in the test
                // name implies.
                Assert.False(alone.Mod.Client.RequestReconnect());
                Press(KeyCode.F8);
                Press(KeyCode.F8);
                Assert.Single(GUI.Drawn, "Crowd Control client not found - is the app running?");
            }
            using (var waiting = new App(listen: false))
            {
                Thread.Sleep(300);
                // The listener opens before F8 here, so the hotkey starts a reconnect that Accept
                // then completes.
                waiting.Listen();
                Press(KeyCode.F8);
                Assert.Contains("Reconnecting to Crowd Control...", GUI.Drawn);
                waiting.Accept();
                waiting.State("Good");
            }
            using var app = new App();
            Press(KeyCode.F8);
            Assert.Contains("Crowd Control is already connected.", GUI.Drawn);
        }

        [Fact]
        public void Hotkeys_SetToNoneDoNothing()
        {
            using var app = new App(listen: false);
            // With both hotkeys set to None, pressing their usual keys must leave a single line on
            // the overlay.
            app.Mod.Settings.ReconnectHotkey.Value = KeyCode.None;
            app.Mod.Settings.DiagnosticsHotkey.Value = KeyCode.None;
            Press(KeyCode.F8);
            Press(KeyCode.F9);
            Assert.Single(GUI.Drawn);
        }

        /// <summary>
        /// Each press is followed by one frame so the key is handled before the caller's
        /// assertions.
        /// </summary>
        static void Press(KeyCode key)
        {
            Input.Press(key);
            EngineLoop.Frame();
        }

        [Fact]
        public void DiagnosticsHotkey_CyclesTheOverlayToTheGameStateAndBack()
        {
            using var app = new App();
            Game.Level.TogglePause();
            Press(KeyCode.F9);
            // While paused with one host player, F9 shows this diagnostics line and a second F9
            // removes it.
            Assert.Contains("Diagnostics: host 1p up 0% [Pause]", GUI.Drawn);
            Press(KeyCode.F9);
            Assert.DoesNotContain(GUI.Drawn, line => line.StartsWith("Diagnostics"));
        }

        [Fact]
        public void GameState_IsSentOnChangeOnFocusAndEveryFiveSeconds()
        {
            using var app = new App();
            app.State("Good");
            Game.Level.TogglePause();
            app.State("Paused");

            // Next drops earlier messages, so this takes the next periodic Paused report and the
            // one after must come 4.5 to 5.5 s of unscaled time later.
            app.State("Paused", 0.1f);
            var before = Time.unscaledTime;
            app.State("Paused", 0.1f);
            Assert.InRange(Time.unscaledTime - before, 4.5f, 5.5f);

            // The focus callback reports at once, without waiting for a frame.
            EngineLoop.SetFocus(false);
            // A frame length of 0 runs no frames, so this state must come straight from the focus
            // callback.
            app.State("NoGameFocus", 0);
        }

        [Fact]
        public void Quit_StopsEffectsResetsWhatTheyLeftAndUnpatches()
        {
            using var app = new App();
            var id = app.Send("crossed_legs");
            app.Answer(id, "Success");
            Assert.True(InputPatches.SwapLegs);

            EngineLoop.Quit();
            // No frame is run after Quit, yet the Finished answer must already be waiting, with
            // the leg swap undone, the input prefix removed and the connection dropped.
            var finished = app.Answer(id, "Finished", 0);
            Assert.Equal("The game is shutting down.", (string)finished["message"]);
            Assert.False(InputPatches.SwapLegs);
            Assert.Null(Harmony.GetPatchInfo(PatchedInput)?.Prefixes.FirstOrDefault());
            Assert.False(app.Mod.Client.Connected);
        }
    }
}
