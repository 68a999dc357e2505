/*
 * Runs the plugin end to end from the host side and prints the results. It loads the plugin with a
 * config folder and starts the world. It then places a totem at the origin beside the local player
 * and spawns five creatures. Next it opens the totem's window with the use key and presses the
 * first row's "-" button three times. Last, it prints the window's texts and each creature's
 * stored scale, tame state and local scale.
 */
using System;
using System.IO;
using System.Linq;
using BepInEx;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace ShrinkTotem.Example
{
    // The host's part: the loader loads the plugin, the game's world wakes, and the player builds a
    // totem, opens its window on E and shrinks the first row's creatures three steps.
    internal static class Program
    {
        private static void Main()
        {
            string config = Path.Combine(AppContext.BaseDirectory, "config");
            // The loader adds each plugin to an inactive object and gives it a config file at
            // config/<GUID>.cfg and a log source. Only then does it activate the object, so Awake
            // sees both.
            Loader.Load(config, typeof(Plugin).Assembly);
            GameWorld.Start();
            Console.WriteLine("config file: " + Path.Combine(config, Plugin.Guid + ".cfg"));

            Player player = Player.m_localPlayer;
            player.transform.position = new Vector3(0f, 0f, -3f);
            // PlacePiece records the player's id as the creator when the prefab has a Piece.
            GameObject totem = player.PlacePiece(ZNetScene.instance.GetPrefab(Totem.PrefabName), Vector3.zero, Quaternion.identity);
            // The fourth creature lies 50 units from the totem, and the fifth is left untamed.
            var creatures = new[]
            {
                Spawn("Boar", new Vector3(5f, 0f, 0f), true),
                Spawn("Boar", new Vector3(0f, 0f, 6f), true),
                Spawn("Wolf", new Vector3(-4f, 0f, 3f), true),
                Spawn("Boar", new Vector3(50f, 0f, 0f), true),
                Spawn("Wolf", new Vector3(3f, 0f, -3f), false)
            };
            Frames.Next();

            // E on the totem opens its window.
            player.m_hovering = totem;
            // The button counts as down only in the next frame, so Player.Update sees it after
            // Frames.Next and calls Interact on the hovered object.
            ZInput.Press("Use");
            Frames.Next();
            Transform panel = GameObject.Find("ShrinkTotem window").transform.Find("panel");
            Transform firstRow = panel.Find("rows").GetChild(0);
            // First throws if no button in the row has the caption "-".
            Button minus = firstRow.GetComponentsInChildren<Button>().First(b => b.GetComponentInChildren<TMP_Text>().text == "-");
            for (int i = 0; i < 3; i++)
            {
                minus.onClick.Invoke();
                Frames.Next();
            }
            Frames.Run(2f);

            TMP_Text[] texts = panel.GetComponentsInChildren<TMP_Text>();
            Console.WriteLine("title: " + texts[0].text);
            Console.WriteLine("status: " + texts[1].text);
            foreach (Transform row in Enumerable.Range(0, panel.Find("rows").childCount).Select(panel.Find("rows").GetChild))
            {
                Console.WriteLine("row: " + string.Join(" | ", row.GetComponentsInChildren<TMP_Text>().Select(t => t.text)));
            }
            foreach (Character creature in creatures)
            {
                // A creature with no stored value reads as 1.
                float stored = creature.GetComponent<ZNetView>().GetZDO().GetFloat(Shrunk.KScale, 1f);
                Console.WriteLine($"{Localization.instance.Localize(creature.m_name)} at {creature.transform.position}: tamed {creature.IsTamed()}, stored ×{stored:0.##}, localScale {creature.transform.localScale}");
            }
        }

        private static Character Spawn(string kind, Vector3 at, bool tamed)
        {
            var creature = UnityEngine.Object.Instantiate(ZNetScene.instance.GetPrefab(kind), at, Quaternion.identity).GetComponent<Character>();
            if (tamed)
            {
                // Tame sets the tamed flag on the creature's data, which IsTamed reads back.
                creature.GetComponent<Tameable>().Tame();
            }
            return creature;
        }
    }
}
