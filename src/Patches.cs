/*
 * Harmony patches connect the mod to the game: scene and item-database startup, creature creation,
 * language setup, mouse capture, player input and the menu. The scene, database, creature and
 * language patches return at once unless Module has initialized. The scene patch registers the
 * totem and marks as prefabs. Both database patches put them into the hammer. Each non-player
 * creature with a network view gets one Shrunk component. The window patches ignore Initialized
 * and act only on TotemWindow's state: they free the cursor, refuse player input and let Escape
 * close the window.
 */
using System.Reflection;
using HarmonyLib;
using UnityEngine;

namespace ShrinkTotem
{
    // The totem and the marks are registered with the scene.
    [HarmonyPatch(typeof(ZNetScene), "Awake")]
    internal static class ShrinkTotemScene
    {
        private static void Postfix(ZNetScene __instance)
        {
            if (Module.Initialized)
            {
                Totem.Register(__instance);
            }
        }
    }

    // The totem and the marks are put into the hammer.
    [HarmonyPatch(typeof(ObjectDB), "Awake")]
    internal static class ShrinkTotemDB
    {
        private static void Postfix(ObjectDB __instance)
        {
            if (Module.Initialized)
            {
                Totem.AddToHammer(__instance);
            }
        }
    }

    /// <summary>
    /// Runs after the database is copied, so the hammer entries are put in again; AddToHammer only
    /// appends pieces the hammer's list does not already hold.
    /// </summary>
    [HarmonyPatch(typeof(ObjectDB), "CopyOtherDB")]
    internal static class ShrinkTotemDBCopy
    {
        private static void Postfix(ObjectDB __instance)
        {
            if (Module.Initialized)
            {
                Totem.AddToHammer(__instance);
            }
        }
    }

    // Every creature but the player gets the Shrunk component.
    [HarmonyPatch(typeof(Character), "Awake")]
    internal static class ShrinkTotemCreature
    {
        private static void Postfix(Character __instance)
        {
            // Players, objects without a network view and characters already carrying Shrunk are
            // skipped, so a repeated Awake never adds a second component.
            if (!Module.Initialized || __instance is Player || __instance.GetComponent<ZNetView>() == null ||
                __instance.GetComponent<Shrunk>() != null)
            {
                return;
            }
            __instance.gameObject.AddComponent<Shrunk>();
        }
    }

    [HarmonyPatch(typeof(Localization), "SetupLanguage")]
    internal static class ShrinkTotemWords
    {
        private static void Postfix(Localization __instance, string language)
        {
            if (!Module.Initialized)
            {
                return;
            }
            // Describe runs first, so the settings texts and the localization words switch to the
            // same language in one go.
            Module.Describe(language);
            // Only the exact language name "Russian" gives the Russian words; every other language
            // gets the English ones.
            Totem.Words(__instance, language == "Russian");
        }
    }

    // While the totem window is open the cursor is free and the game takes no input.
    [HarmonyPatch(typeof(GameCamera), "UpdateMouseCapture")]
    internal static class ShrinkTotemCursor
    {
        private static void Postfix()
        {
            if (!TotemWindow.Open)
            {
                return;
            }
            // A postfix runs after the game's own capture logic, so this unlock wins over any lock
            // the game applied in the same frame.
            ZCursor.LockState = CursorLockMode.None;
            ZCursor.Show();
        }
    }

    [HarmonyPatch(typeof(PlayerController), "TakeInput")]
    internal static class ShrinkTotemControllerInput
    {
        /// <summary>
        /// Blocks stays true on the frame the window closed, so the key press that closed it is not
        /// also handed to the player.
        /// </summary>
        private static void Postfix(ref bool __result)
        {
            if (TotemWindow.Blocks)
            {
                __result = false;
            }
        }
    }

    [HarmonyPatch(typeof(Player), "TakeInput")]
    internal static class ShrinkTotemPlayerInput
    {
        private static void Postfix(ref bool __result)
        {
            if (TotemWindow.Blocks)
            {
                __result = false;
            }
        }
    }

    // ESC closes the totem window instead of opening the menu.
    [HarmonyPatch(typeof(Menu), "Update")]
    internal static class ShrinkTotemEscape
    {
        private static bool Prefix()
        {
            if (!TotemWindow.Open)
            {
                return true;
            }
            // Returning false skips Menu.Update for this frame only, so the same Escape press does
            // not also open the game menu.
            if (ZInput.GetKeyDown(KeyCode.Escape, false))
            {
                TotemWindow.Close();
                return false;
            }
            return true;
        }
    }
}
