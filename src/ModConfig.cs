/*
 * Binds two hotkey settings under the config file's Hotkeys section, defaulting to F8 and F9. The
 * ConfigEntry objects are kept rather than their values, so readers of Value see what is currently
 * set in the file.
 */
using BepInEx.Configuration;
using UnityEngine;

namespace CrowdControl
{
    /// <summary>The plug-in's settings, bound in its BepInEx config file.</summary>
    public class ModConfig
    {
        public enum OverlayCorner
        {
            TopRight
        }

        public ConfigEntry<KeyCode> ReconnectHotkey { get; }
        public ConfigEntry<KeyCode> DiagnosticsHotkey { get; }

        public ModConfig(ConfigFile config)
        {
            ReconnectHotkey = config.Bind("Hotkeys", "Reconnect", KeyCode.F8,
                "Asks the client to reconnect to the Crowd Control app now. None turns it off.");
            DiagnosticsHotkey = config.Bind("Hotkeys", "Diagnostics", KeyCode.F9,
                "Cycles the overlay's modes; one of them shows the game state. None turns it off.");
        }
    }
}
