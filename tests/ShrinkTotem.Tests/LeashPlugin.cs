using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.Loader;
using BepInEx;
using UnityEngine;

namespace ShrinkTotem.Tests
{
    // Another plugin that the totem's plugin names as a soft dependency: it loads first and starts
    // the totem's module with its own switch.
    [BepInPlugin("welvotra.leash", "Leash", "1.0.0")]
    public sealed class LeashPlugin : BaseUnityPlugin
    {
        private static bool allows = true;

        private void Awake()
        {
            Module.Init(Config, Logger, () => allows);
        }

        // Runs inside its own load context: the loader, the world, a tamed boar at ×0.5, then the
        // switch says no.
        public static string Play(string folder)
        {
            Loader.Load(folder, typeof(Plugin).Assembly, typeof(LeashPlugin).Assembly);
            GameWorld.Start("English");
            Player me = Player.m_localPlayer;
            GameObject totem = me.PlacePiece(ZNetScene.instance.GetPrefab(Totem.PrefabName), Vector3.zero, Quaternion.identity);
            var boar = Object.Instantiate(ZNetScene.instance.GetPrefab("Boar"), new Vector3(3f, 0f, 0f), Quaternion.identity).GetComponent<Character>();
            boar.SetTamed(true);
            boar.GetComponent<ZNetView>().GetZDO().Set(Shrunk.KScale, 0.5f);
            var settled = new List<float>();
            Shrunk.Settled += (c, f) => settled.Add(f);
            Frames.Run(2f);
            float on = Shrunk.FactorOf(boar);
            allows = false;
            Frames.Run(2f);
            me.m_hovering = totem;
            Frames.Next();
            return $"×{on} then ×{Shrunk.FactorOf(boar)}; settled {string.Join(", ", settled)}; {Hud.instance.m_hoverText}";
        }
    }

    // A load context with its own copies of the plugin and the stand-ins; Harmony is shared, as it
    // cannot run twice in one process.
    internal sealed class OwnWorld : AssemblyLoadContext
    {
        protected override Assembly Load(AssemblyName name)
        {
            string path = Path.Combine(System.AppContext.BaseDirectory, name.Name + ".dll");
            return name.Name.StartsWith("xunit") || name.Name == "0Harmony" || !File.Exists(path) ? null : LoadFromAssemblyPath(path);
        }
    }
}
