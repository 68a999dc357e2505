using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BepInEx;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// The plugin starts once a process and Harmony's patches are global: one world, one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ShrinkTotem.Tests
{
    // The world the tests play in: the loader loads the plugin, then the game's world wakes. Each
    // test clears up what it built.
    public abstract class InWorld : IDisposable
    {
        internal static readonly string ConfigFolder = Path.Combine(Path.GetTempPath(), "shrinktotem-tests-" + Environment.ProcessId);
        internal static readonly string ConfigPath = Path.Combine(ConfigFolder, Plugin.Guid + ".cfg");
        private static readonly StringWriter log = new StringWriter();
        private readonly List<GameObject> built = new List<GameObject>();

        static InWorld()
        {
            Directory.CreateDirectory(ConfigFolder);
            // A value edited in the file before the start.
            File.WriteAllText(ConfigPath, "[ShrinkTotem]\nMax = 2\n");
            Console.SetOut(log);
            Loader.Load(ConfigFolder, typeof(Plugin).Assembly);
            GameWorld.Start("English");
        }

        internal static string Log => log.ToString();
        internal static Player Me => Player.m_localPlayer;
        internal static string Message => MessageHud.instance.m_lastMessage;
        internal static Transform Panel => GameObject.Find("ShrinkTotem window")?.transform.Find("panel");

        internal GameObject Place(string prefab, Vector3 at, float turn = 0f)
        {
            GameObject go = Me.PlacePiece(ZNetScene.instance.GetPrefab(prefab), at, Quaternion.Euler(0f, turn, 0f));
            built.Add(go);
            return go;
        }

        // A totem built by the local player, or by another player with that id.
        internal Totem Build(Vector3 at, float turn = 0f, long builder = 0L)
        {
            GameObject go = Place(Totem.PrefabName, at, turn);
            if (builder != 0L)
            {
                go.GetComponent<Piece>().SetCreator(builder);
            }
            return go.GetComponent<Totem>();
        }

        internal Character Spawn(string kind, Vector3 at, bool tamed = true, float size = 1f)
        {
            GameObject go = UnityEngine.Object.Instantiate(ZNetScene.instance.GetPrefab(kind), at, Quaternion.identity);
            built.Add(go);
            var creature = go.GetComponent<Character>();
            creature.SetTamed(tamed);
            if (size != 1f)
            {
                go.GetComponent<ZNetView>().GetZDO().Set(Shrunk.KScale, size);
            }
            return creature;
        }

        // E on what the player looks at.
        internal static void Press(Component target)
        {
            Me.m_hovering = target.gameObject;
            ZInput.Press("Use");
            Frames.Next();
        }

        internal static string Hover(Component target)
        {
            Me.m_hovering = target.gameObject;
            Frames.Next();
            return Hud.instance.m_hoverText;
        }

        internal static float Stored(Character creature) => creature.GetComponent<ZNetView>().GetZDO().GetFloat(Shrunk.KScale, 1f);

        internal static string[] Texts(Transform scope) => scope.GetComponentsInChildren<TMP_Text>().Select(t => t.text).ToArray();

        // Each row of the window: its texts, joined.
        internal static string[] Rows()
        {
            Transform rows = Panel.Find("rows");
            return Enumerable.Range(0, rows.childCount).Select(i => string.Join(" | ", Texts(rows.GetChild(i)))).ToArray();
        }

        // A click on the nth shown button with that caption, then a frame.
        internal static void Click(string caption, int nth = 0)
        {
            Panel.GetComponentsInChildren<Button>().Where(b => Texts(b.transform).Contains(caption)).ElementAt(nth).onClick.Invoke();
            Frames.Next();
        }

        public void Dispose()
        {
            TotemWindow.Close();
            Mark.Clear();
            Me.m_hovering = null;
            Me.transform.position = new Vector3(0f, 0f, -3f);
            built.ForEach(UnityEngine.Object.DestroyImmediate);
            Module.Enabled.Value = true;
            Module.AnyoneCanChange.Value = false;
            Module.PathBySize.Value = true;
            Module.ByKind.Value = false;
            Module.Radius.Value = 32;
            Module.MaxZone.Value = 64;
            Module.Ingredients.Value = "Stone:10,Wood:5,Resin:5,GreydwarfEye:3";
            Module.MarkIngredients.Value = "Wood:2";
            Module.Station.Value = "piece_workbench";
            Frames.Next();
        }
    }
}
