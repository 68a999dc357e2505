/*
 * Plays the shrinking totem plugin job by job in a test world and checks only what a player or
 * admin would see: hover texts, messages, the window's texts and rows, creature scales, the config
 * file and the log. Each fact builds totems and marks, spawns creatures, presses E and clicks
 * buttons through helpers such as Build, Spawn, Press and Click, then advances time with Frames.
 * Config values are changed in place and read back at once, so every setting must act without a
 * restart.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Loader;
using BepInEx;
using HarmonyLib;
using UnityEngine;
using Xunit;

namespace ShrinkTotem.Tests
{
    // One short test a job of the plugin, played as its user plays it.
    public sealed class JobTests : InWorld
    {
        /// <summary>
        /// The totem's glow colour for its light and its particles' start colour, and times 1.6 its
        /// first material's emission; Color(r, g, b) sets alpha to 1.
        /// </summary>
        private static readonly Color Green = new Color(0.35f, 1f, 0.5f);
        /// <summary>
        /// Put before the action in a hover text: a new line, then the E key in yellow bold rich
        /// text inside brackets.
        /// </summary>
        private const string Use = "\n[<color=yellow><b>E</b></color>] ";

        /// <summary>
        /// Lists a piece's costs as item:amount joined by commas in m_resources order, e.g.
        /// Stone:10,Wood:5; an empty list gives an empty string.
        /// </summary>
        private static string Costs(GameObject prefab) =>
            string.Join(",", prefab.GetComponent<Piece>().m_resources.Select(r => r.m_resItem.name + ":" + r.m_amount));

        /// <summary>
        /// Keys are read from the [ShrinkTotem] section as lines holding " = " and compared sorted,
        /// so their order in the file does not matter. Patches are counted only on game methods
        /// owned by Plugin.Guid. A second load of the assembly in a fresh AssemblyLoadContext has
        /// its own statics, yet it must see the running copy, log that it stays off, keep its own
        /// Initialized false and leave the config file byte for byte unchanged.
        /// </summary>
        [Fact]
        public void J1_LoadBindsTheSettingsAppliesThePatchesAndASecondCopyStaysOff()
        {
            string[] keys = File.ReadAllLines(ConfigPath).SkipWhile(l => l != "[ShrinkTotem]").Where(l => l.Contains(" = ")).Select(l => l.Split(" = ")[0]).ToArray();
            Assert.Equal(new[] { "AnyoneCanChange", "DebugLog", "Enabled", "Ingredients", "ListByKind", "MarkIngredients", "Max", "MaxZone", "Min", "PathBySize", "Radius", "Station", "Step" }, keys.OrderBy(k => k));
            // The value edited in the file before the start.
            Assert.Equal(2f, Module.Max.Value);
            var patched = Harmony.GetAllPatchedMethods().Where(m => m.Module == typeof(ZNetScene).Module && Harmony.GetPatchInfo(m).Owners.Contains(Plugin.Guid)).Select(m => m.DeclaringType.Name + "." + m.Name);
            Assert.Equal(new[] { "Character.Awake", "GameCamera.UpdateMouseCapture", "Localization.SetupLanguage", "Menu.Update", "ObjectDB.Awake", "ObjectDB.CopyOtherDB", "Player.TakeInput", "PlayerController.TakeInput", "ZNetScene.Awake" }, patched.OrderBy(n => n));
            Assert.Contains("[Info: ShrinkTotem] shrinking totem 0.2.3", Log);

            string before = File.ReadAllText(ConfigPath);
            Assembly copy = new AssemblyLoadContext("second copy").LoadFromAssemblyPath(typeof(Plugin).Assembly.Location);
            List<BaseUnityPlugin> loaded = Loader.Load(ConfigFolder, copy);
            Assert.Contains("the shrinking totem already runs inside ShrinkTotem: this copy stays off", Log);
            Assert.False((bool)copy.GetType("ShrinkTotem.Module").GetField("Initialized").GetValue(null));
            Assert.Equal(before, File.ReadAllText(ConfigPath));
            Object.DestroyImmediate(loaded[0].gameObject);
        }

        /// <summary>
        /// A language switch must rebuild the settings' descriptions and the piece words at once,
        /// and switching back must keep the AcceptableValues range on the rebuilt Radius
        /// description.
        /// </summary>
        [Fact]
        public void J2_SettingTextsAndPieceWordsFollowTheLanguage()
        {
            Localization.instance.SetupLanguage("Russian");
            Assert.StartsWith("Радиус тотема без своей зоны", Module.Radius.Description.Description);
            Assert.Equal("Тотем уменьшения", Localization.instance.Localize(Totem.NameToken));
            Assert.Equal("Метка зоны: радиус", Localization.instance.Localize("$piece_welvotra_shrinkmark_r"));
            Localization.instance.SetupLanguage("English");
            Assert.StartsWith("The radius of a totem without its own zone", Module.Radius.Description.Description);
            Assert.NotNull(Module.Radius.Description.AcceptableValues);
            Assert.Equal("Shrinking totem", Localization.instance.Localize(Totem.NameToken));
        }

        /// <summary>
        /// The prefab copies the ward at 0.85 of its scale without PrivateArea, and only a built
        /// totem joins Totem.All. The built totem's first material is its own copy, tinted to Green
        /// × 1.6 = (0.56, 1.6, 0.8, 1.6) with _EMISSION on; the second is still the ward's shared
        /// instance, and the ward's first material staying white shows the tint did not reach it.
        /// </summary>
        [Fact]
        public void J3_TheTotemIsAWardCopyAndTheMarksArePoleCopies()
        {
            GameObject ward = ZNetScene.instance.GetPrefab("guard_stone");
            GameObject prefab = ZNetScene.instance.GetPrefab(Totem.PrefabName);
            Assert.Equal(ward.transform.localScale * 0.85f, prefab.transform.localScale);
            Assert.Null(prefab.GetComponent<PrivateArea>());
            Assert.DoesNotContain(prefab.GetComponent<Totem>(), Totem.All);

            Totem totem = Build(Vector3.zero);
            Assert.Contains(totem, Totem.All);
            Assert.True(totem.glow.activeSelf);
            Assert.False(totem.marker.activeSelf);
            Assert.NotNull(totem.marker.GetComponent<CircleProjector>());
            Assert.Equal(Green, totem.glow.GetComponentInChildren<Light>().color);
            Assert.Equal(Green, totem.glow.GetComponentInChildren<ParticleSystem>().main.startColor.color);
            Material beacon = totem.model.sharedMaterials[0];
            Assert.Equal(Green * 1.6f, beacon.GetColor("_EmissionColor"));
            Assert.True(beacon.IsKeywordEnabled("_EMISSION"));
            Assert.Same(ward.GetComponent<PrivateArea>().m_model.sharedMaterials[1], totem.model.sharedMaterials[1]);
            Assert.Equal(Color.white, ward.GetComponent<PrivateArea>().m_model.sharedMaterial.GetColor("_EmissionColor"));

            string[] names = { "welvotra_shrink_mark_corner1", "welvotra_shrink_mark_corner2", "welvotra_shrink_mark_radius" };
            // The three mark prefabs carry Mark kinds 0, 1 and 2 in the order of names.
            for (int i = 0; i < 3; i++)
            {
                Assert.Equal((Mark.Kind)i, ZNetScene.instance.GetPrefab(names[i]).GetComponent<Mark>().kind);
            }
            // The placed mark is tinted while the wood_pole2 prefab keeps white, so the tint went
            // to a copied material.
            GameObject mark = Place(names[0], new Vector3(3f, 0f, 0f));
            Assert.Equal(new Color(1f, 0.45f, 0.35f), mark.GetComponentInChildren<MeshRenderer>().sharedMaterial.color);
            Assert.Equal(Color.white, ZNetScene.instance.GetPrefab("wood_pole2").GetComponentInChildren<MeshRenderer>(true).sharedMaterial.color);
        }

        /// <summary>
        /// The four hammer entries are the totem and the three marks. Changed Ingredients,
        /// MarkIngredients or Station reach the prefabs at once: an unknown item such as Mystery is
        /// dropped with a warning, a space after the comma is allowed, and an empty Station leaves
        /// no crafting station.
        /// </summary>
        [Fact]
        public void J4_TheHammerHoldsTheTotemAndMarksWithTheirCosts()
        {
            PieceTable hammer = ObjectDB.instance.GetItemPrefab("Hammer").GetComponent<ItemDrop>().m_itemData.m_shared.m_buildPieces;
            GameObject totem = ZNetScene.instance.GetPrefab(Totem.PrefabName);
            GameObject mark = ZNetScene.instance.GetPrefab("welvotra_shrink_mark_radius");
            Assert.Equal(4, hammer.m_pieces.Count(p => p == totem || p.GetComponent<Mark>()));
            Assert.Equal("Stone:10,Wood:5,Resin:5,GreydwarfEye:3", Costs(totem));
            Assert.Equal("Wood:2", Costs(mark));
            Assert.Equal("piece_workbench", totem.GetComponent<Piece>().m_craftingStation.name);

            Module.Ingredients.Value = "Stone:4, Mystery:2";
            Module.MarkIngredients.Value = "Resin:1";
            Module.Station.Value = "";
            Assert.Equal("Stone:4", Costs(totem));
            Assert.Contains("[Warning: ShrinkTotem] totem recipe: skipped Mystery", Log);
            Assert.Equal("Resin:1", Costs(mark));
            Assert.Null(mark.GetComponent<Piece>().m_craftingStation);

            // A database filled by copying another puts them back into the hammer.
            hammer.m_pieces.Remove(totem);
            // The GameObject is inactive before the ObjectDB is added, so by Unity's rules its
            // Awake does not run and only the CopyOtherDB patch can put the removed totem back.
            var copied = new GameObject("copied database");
            copied.SetActive(false);
            copied.AddComponent<ObjectDB>().CopyOtherDB(ObjectDB.instance);
            Assert.Contains(totem, hammer.m_pieces);
            Object.DestroyImmediate(copied);
        }

        /// <summary>
        /// Character.Awake gives Shrunk to every creature, an untamed wolf included, but not to the
        /// player.
        /// </summary>
        [Fact]
        public void J5_EveryCreatureButThePlayerCarriesShrunk()
        {
            Assert.NotNull(Spawn("Wolf", new Vector3(50f, 0f, 0f), tamed: false).GetComponent<Shrunk>());
            Assert.Null(Me.GetComponent<Shrunk>());
        }

        /// <summary>
        /// Only the tamed boar 4 m away counts: the one at 40 m is past the 32 m default circle and
        /// the wolf is untamed. The outline shows a frame after hovering and hides within a second
        /// once nothing is hovered. With Enabled off the hover says so, and a picked radius mark
        /// turns the hover into an offer to set the zone by it.
        /// </summary>
        [Fact]
        public void J6_HoverTellsTheZoneAndShowsItsOutline()
        {
            Totem totem = Build(Vector3.zero);
            Spawn("Boar", new Vector3(4f, 0f, 0f));
            Spawn("Boar", new Vector3(40f, 0f, 0f));
            Spawn("Wolf", new Vector3(2f, 0f, 2f), tamed: false);
            Assert.Equal("Shrinking totem" + Use + "Sizes of tamed creatures (1 in the zone: a circle of 32 m (settings))", Hover(totem));
            Frames.Next();
            Assert.True(totem.marker.activeSelf);
            Me.m_hovering = null;
            Frames.Run(1f);
            Assert.False(totem.marker.activeSelf);

            Module.Enabled.Value = false;
            Assert.Equal("Shrinking totem\n(off in the settings)", Hover(totem));
            Module.Enabled.Value = true;
            Press(Place("welvotra_shrink_mark_radius", new Vector3(8f, 0f, 0f)).transform);
            Assert.Equal("Shrinking totem" + Use + "set the zone by the mark \"Zone mark: radius\"", Hover(totem));
        }

        /// <summary>
        /// Pressing E opens the window on the next frame, frees the cursor and stops both Player
        /// and PlayerController taking input. It must close on E, on Escape without opening the
        /// game menu, at 60 m away, on Close and when the totem is destroyed.
        /// </summary>
        [Fact]
        public void J7_ETheWindowOpensFreesTheCursorAndClosesEveryWay()
        {
            Totem totem = Build(Vector3.zero);
            Spawn("Boar", new Vector3(4f, 0f, 0f));
            Press(totem);
            Frames.Next();
            Assert.Same(totem, TotemWindow.Of);
            Assert.Equal(new[] { "Shrinking totem", "Tamed creatures in the zone: 1. The size holds while a creature is in a totem's zone." }, Texts(Panel).Take(2));
            Assert.StartsWith("Zone: a circle of 32 m (settings). Own zone:", Texts(Panel)[2]);
            Assert.Equal(new[] { "Boar | ×1.0 | - | +" }, Rows());
            Assert.Equal(new[] { "Show by kinds", "", "Close" }, Texts(Panel).TakeLast(3));
            Assert.Equal(CursorLockMode.None, ZCursor.LockState);
            Assert.True(ZCursor.Visible);
            Assert.False(Me.TakeInput());
            Assert.False(Me.GetComponent<PlayerController>().TakeInput());

            // E again closes it, and the game takes input again.
            ZInput.Press("Use");
            Frames.Next();
            Assert.False(TotemWindow.Open);
            Assert.Null(Panel);
            Frames.Next();
            Assert.Equal(CursorLockMode.Locked, ZCursor.LockState);
            Assert.True(Me.TakeInput());

            Press(totem);
            ZInput.Press(KeyCode.Escape);
            Frames.Next();
            Assert.False(TotemWindow.Open);
            Assert.False(Menu.IsVisible());

            Press(totem);
            Me.transform.position = new Vector3(0f, 0f, -60f);
            Frames.Next();
            Assert.False(TotemWindow.Open);

            Me.transform.position = Vector3.zero;
            Press(totem);
            Click("Close");
            Assert.False(TotemWindow.Open);

            Press(totem);
            Object.Destroy(totem.gameObject);
            Frames.Next();
            Assert.False(TotemWindow.Open);
        }

        /// <summary>
        /// Twelve creatures are listed: the two sized boars, the nine boars and the wolf named
        /// Grey; the dead boar, the untamed lox and the boar 60 m away are left out. Ten rows a
        /// page plus All at once give 11 rows and pages 1/2, sorted from ×0.5 upward. All at once
        /// shows the smallest and largest size in the zone, here ×0.5–1.0.
        /// </summary>
        [Fact]
        public void J8_TheListingByCreatureOrByKindTenRowsAPage()
        {
            Totem totem = Build(Vector3.zero);
            Spawn("Boar", new Vector3(1f, 0f, 3f), size: 0.5f);
            Spawn("Boar", new Vector3(2f, 0f, 3f), size: 0.7f);
            for (int i = 0; i < 9; i++)
            {
                Spawn("Boar", new Vector3(i - 5f, 0f, 5f));
            }
            Spawn("Wolf", new Vector3(0f, 0f, -5f)).GetComponent<Tameable>().SetText("Grey");
            Spawn("Boar", new Vector3(3f, 0f, 3f)).SetHealth(0f);
            Spawn("Lox", new Vector3(-3f, 0f, 3f), tamed: false);
            Spawn("Boar", new Vector3(60f, 0f, 0f));

            Press(totem);
            string[] rows = Rows();
            Assert.Equal(11, rows.Length);
            Assert.Equal(new[] { "Boar | ×0.5 | - | +", "Boar | ×0.7 | - | +", "Boar | ×1.0 | - | +" }, rows.Take(3));
            Assert.Equal("All at once | ×0.5–1.0 | - | + | ×1", rows[10]);
            Assert.Contains("1/2", Texts(Panel));
            // A creature that enters or leaves off the shown page counts in "All at once" at the next refresh.
            Character wolf = Spawn("Wolf", new Vector3(0f, 0f, -6f), size: 1.5f);
            Frames.Run(0.5f);
            Assert.Equal("All at once | ×0.5–1.5 | - | + | ×1", Rows()[10]);
            wolf.transform.position = new Vector3(60f, 0f, 0f);
            Frames.Run(0.5f);
            Assert.Equal("All at once | ×0.5–1.0 | - | + | ×1", Rows()[10]);
            // Page 2 holds the last two of twelve, while All at once still covers the whole zone.
            Click(">");
            Assert.Equal(new[] { "Boar | ×1.0 | - | +", "Grey (Wolf) | ×1.0 | - | +", "All at once | ×0.5–1.0 | - | + | ×1" }, Rows());
            Assert.Contains("2/2", Texts(Panel));

            // Show by kinds saves ListByKind to the file and groups rows as kind — count with its
            // size range.
            Click("Show by kinds");
            Assert.True(Module.ByKind.Value);
            Assert.Contains("ListByKind = true", File.ReadAllLines(ConfigPath));
            Assert.Equal(new[] { "Boar — 11 | ×0.5–1.0 | - | +", "Wolf — 1 | ×1.0 | - | +", "All at once | ×0.5–1.0 | - | + | ×1" }, Rows());
            Assert.Contains("Show one by one", Texts(Panel));
        }

        /// <summary>
        /// Rows are a's, b's, then All at once, and Click's number picks a button by 0-based
        /// position: "+" 2 is All at once's, moving a 0.9 → 1.0 and b 1.0 → 1.1. Ten rounds of a's
        /// "-" and b's "+" pin a at Min and b at Max, 2 from the edited file, so steps clamp at the
        /// limits.
        /// </summary>
        [Fact]
        public void J9_StepsWithinMinAndMaxForWhoMayChange()
        {
            Totem totem = Build(Vector3.zero);
            Character a = Spawn("Boar", new Vector3(3f, 0f, 0f));
            Character b = Spawn("Boar", new Vector3(0f, 0f, 3f));
            Press(totem);
            Click("-");
            Assert.Equal(0.9f, Stored(a), 4);
            Assert.Equal("Boar | ×0.9 | - | +", Rows()[0]);
            Click("+", 2);
            Assert.Equal(new[] { 1f, 1.1f }, new[] { Stored(a), Stored(b) });
            Assert.Equal("All at once | ×1.0–1.1 | - | + | ×1", Rows()[2]);
            for (int i = 0; i < 10; i++)
            {
                Click("-");
                Click("+", 1);
            }
            Assert.Equal(new[] { Module.Min.Value, Module.Max.Value }, new[] { Stored(a), Stored(b) });
            // ×1 resets them all: b's stored scale leaves its ZDO, so GetFloat returns the -1
            // default given, and a reads as 1.
            Click("×1");
            Assert.Equal(-1f, b.GetComponent<ZNetView>().GetZDO().GetFloat(Shrunk.KScale, -1f));
            Assert.Equal(1f, Stored(a));

            // Another player's totem: no buttons, and a note.
            Click("Close");
            // A totem built by another player, 6 m away, still covers both boars but lists them
            // without buttons and adds a note on who may change sizes.
            Press(Build(new Vector3(6f, 0f, 0f), builder: 2002L));
            Assert.Equal(new[] { "Boar | ×1.0", "Boar | ×1.0" }, Rows());
            Assert.EndsWith("\nSizes are changed by who built the totem or the ones a ward over it lets in.", Texts(Panel)[1]);
        }

        /// <summary>
        /// Sizes drift: the stored 0.7 is reached within 2 s, and Settled fires once with the
        /// creature and its factor. Outside every zone the scale returns to one.
        /// </summary>
        [Fact]
        public void J10_CreaturesDriftToTheirSizeInsideAndBackOutside()
        {
            Build(Vector3.zero);
            Character boar = Spawn("Boar", new Vector3(4f, 0f, 0f), size: 0.7f);
            var settled = new List<(Character, float)>();
            System.Action<Character, float> listen = (c, f) => settled.Add((c, f));
            Shrunk.Settled += listen;
            Frames.Run(2f);
            Assert.Equal(0.7f, boar.transform.localScale.x, 4);
            Assert.Equal(0.7f, Shrunk.FactorOf(boar), 4);
            Assert.Equal(new[] { (boar, 0.7f) }, settled);

            boar.transform.position = new Vector3(100f, 0f, 0f);
            Frames.Run(2f);
            Assert.Equal(Vector3.one, boar.transform.localScale);

            // A scale set elsewhere is kept as the base.
            boar.transform.position = new Vector3(4f, 0f, 0f);
            Frames.Run(2f);
            // A scale set by other code becomes the base, so 2 × 0.7 = 1.4; untaming or Enabled
            // off return it to 2, and Enabled back on gives 1.4 again.
            boar.transform.localScale = Vector3.one * 2f;
            Frames.Run(1f);
            Assert.Equal(1.4f, boar.transform.localScale.y, 4);
            boar.SetTamed(false);
            Frames.Run(2f);
            Assert.Equal(2f, boar.transform.localScale.y, 4);
            boar.SetTamed(true);
            Module.Enabled.Value = false;
            Frames.Run(2f);
            Assert.Equal(2f, boar.transform.localScale.y, 4);
            Module.Enabled.Value = true;
            Frames.Run(2f);
            Assert.Equal(1.4f, boar.transform.localScale.y, 4);

            // A dead one keeps its size.
            boar.SetHealth(0f);
            boar.transform.position = new Vector3(100f, 0f, 0f);
            Frames.Run(2f);
            Assert.Equal(1.4f, boar.transform.localScale.y, 4);
            Shrunk.Settled -= listen;
        }

        /// <summary>
        /// With PathBySize on, factor 0.5 gives the Small path agent and 1.5 Large; off, the agent
        /// is Medium, and so it is after Shrunk.Set(1).
        /// </summary>
        [Fact]
        public void J11_ThePathAgentFollowsTheSize()
        {
            Build(Vector3.zero);
            Character small = Spawn("Boar", new Vector3(4f, 0f, 0f), size: 0.5f);
            Character large = Spawn("Boar", new Vector3(-4f, 0f, 0f), size: 1.5f);
            Frames.Run(1.5f);
            Assert.Equal(Pathfinding.AgentType.Small, small.GetComponent<BaseAI>().m_pathAgentType);
            Assert.Equal(Pathfinding.AgentType.Large, large.GetComponent<BaseAI>().m_pathAgentType);
            Module.PathBySize.Value = false;
            Frames.Run(1f);
            Assert.Equal(Pathfinding.AgentType.Medium, small.GetComponent<BaseAI>().m_pathAgentType);
            Module.PathBySize.Value = true;
            large.GetComponent<Shrunk>().Set(1f);
            Frames.Run(1f);
            Assert.Equal(Pathfinding.AgentType.Small, small.GetComponent<BaseAI>().m_pathAgentType);
            Assert.Equal(Pathfinding.AgentType.Medium, large.GetComponent<BaseAI>().m_pathAgentType);
        }

        /// <summary>
        /// A radius mark 10 m away sets a 10 m circle instead of opening the window. For the totem
        /// turned 90° about the up axis, the corners lie at world offsets (0, -2) and (6, 5), in
        /// its frame x 2 to -5 and z 0 to 6, so 7 × 6 m; (205, 4) is local (-4, 5), inside, and
        /// (197, 1) is local (-1, -3), outside.
        /// </summary>
        [Fact]
        public void J12_MarksGiveTheTotemACircleOrATurnedRectangle()
        {
            Totem totem = Build(Vector3.zero);
            Press(Place("welvotra_shrink_mark_radius", new Vector3(10f, 0f, 0f)).transform);
            Assert.Equal("Mark \"Zone mark: radius\" picked - now press E on the totem", Message);
            Press(totem);
            Assert.Equal("Totem zone: a circle of 10 m. The mark may be taken down.", Message);
            Assert.False(TotemWindow.Open);
            Assert.True(totem.Contains(new Vector3(0f, 0f, 9f)));
            Assert.False(totem.Contains(new Vector3(0f, 0f, 11f)));
            Frames.Next();
            Assert.True(totem.marker.activeSelf);
            Assert.Equal(10f, totem.marker.GetComponent<CircleProjector>().m_radius);

            // Corners in the frame of a totem turned by 90°.
            Totem turned = Build(new Vector3(200f, 0f, 0f), 90f);
            Press(Place("welvotra_shrink_mark_corner1", new Vector3(200f, 0f, -2f)).transform);
            Press(turned);
            Assert.Equal("Corner 1 kept - now the corner 2 mark and E on the totem again. The mark may be taken down.", Message);
            Press(Place("welvotra_shrink_mark_corner2", new Vector3(206f, 0f, 5f)).transform);
            Press(turned);
            Assert.Equal("Totem zone: a rectangle 7 × 6 m. The mark may be taken down.", Message);
            Assert.True(turned.Contains(new Vector3(205f, 0f, 4f)));
            Assert.False(turned.Contains(new Vector3(197f, 0f, 1f)));
            Frames.Next();
            // A rectangle hides the circle marker and draws its outline as 12 children under
            // "rect".
            Assert.False(turned.marker.activeSelf);
            Assert.Equal(12, turned.transform.Find("rect").childCount);

            // The window's reset.
            Me.transform.position = new Vector3(200f, 0f, 0f);
            Press(turned);
            Click("Default zone");
            // Default zone goes back to the settings circle, which reaches (197, 1), about 3.2 m
            // off, again.
            Assert.Equal(ShrinkMath.Shape.Default, turned.Zone.Shape);
            Assert.True(turned.Contains(new Vector3(197f, 0f, 1f)));
        }

        /// <summary>
        /// Radius and MaxZone are read on every use: at 16 m the boar 20 m away drops out and the
        /// marker shrinks. Corners at ±40 m give 80 × 80 m, and MaxZone 16 brings each side to 32
        /// m.
        /// </summary>
        [Fact]
        public void J13_ChangedRadiusOrMaxZoneIsReadAgain()
        {
            Totem totem = Build(Vector3.zero);
            Spawn("Boar", new Vector3(20f, 0f, 0f));
            ZDO zdo = totem.GetComponent<ZNetView>().GetZDO();
            Assert.Equal("Shrinking totem" + Use + "Sizes of tamed creatures (1 in the zone: a circle of 32 m (settings))", Hover(totem));
            Module.Radius.Value = 16;
            Assert.Equal("Shrinking totem" + Use + "Sizes of tamed creatures (0 in the zone: a circle of 16 m (settings))", Hover(totem));
            Assert.Equal(16f, totem.marker.GetComponent<CircleProjector>().m_radius);

            zdo.Set(Totem.KShape, (int)ShrinkMath.Shape.Rect);
            zdo.Set(Totem.KCornerA, new Vector3(-40f, 0f, -40f));
            zdo.Set(Totem.KCornerB, new Vector3(40f, 0f, 40f));
            Assert.Equal("a rectangle 80 × 80 m", totem.ZoneText());
            Module.MaxZone.Value = 16;
            Assert.Equal("a rectangle 32 × 32 m", totem.ZoneText());
        }

        /// <summary>
        /// With InventoryGui.instance cleared and the window object destroyed, the totem falls back
        /// to a GUILayout window, checked through GUILayout.Drawn as (kind, text) pairs; its
        /// buttons are "−" and "›" rather than "-" and "&gt;". Eleven boars give two pages.
        /// </summary>
        [Fact]
        public void J14_ThePlainWindowWhenTheInventoryWindowCannotBeCopied()
        {
            Totem totem = Build(Vector3.zero);
            Character first = Spawn("Boar", new Vector3(1f, 0f, 3f));
            for (int i = 0; i < 10; i++)
            {
                Spawn("Boar", new Vector3(i - 5f, 0f, 5f));
            }
            InventoryGui gui = InventoryGui.instance;
            InventoryGui.instance = null;
            Object.DestroyImmediate(GameObject.Find("ShrinkTotem window"));
            try
            {
                Press(totem);
                Frames.Next();
                Assert.Equal(("window", "Shrinking totem"), GUILayout.Drawn[0]);
                Assert.Contains(("label", "Tamed creatures in the zone: 11"), GUILayout.Drawn);
                Assert.Contains(("label", "1/2"), GUILayout.Drawn);
                GUILayout.Click("−");
                Frames.Next();
                Frames.Next();
                Assert.Equal(0.9f, Stored(first), 4);
                Assert.Equal(("label", "×0.9"), GUILayout.Drawn[4]);
                GUILayout.Click("›");
                Frames.Next();
                Frames.Next();
                Assert.Contains(("label", "2/2"), GUILayout.Drawn);
                GUILayout.Click("Show by kinds");
                Frames.Next();
                Frames.Next();
                Assert.Contains(("label", "Boar — 11"), GUILayout.Drawn);
                GUILayout.Click("Close");
                Frames.Next();
                Assert.False(TotemWindow.Open);
            }
            finally
            {
                // Restores the inventory GUI and sets TotemWindow's private static failed back to
                // false, so this test's state does not carry into others.
                InventoryGui.instance = gui;
                typeof(TotemWindow).GetField("failed", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, false);
            }
        }

        /// <summary>
        /// A separate plugin runs with this one in an OwnWorld load context; Play's string reports
        /// the sizes it set, the Settled values and the hover once its switch turns the totems off.
        /// Initialized here is cleared for the run and restored in finally, and the other plugin's
        /// own config file must appear in the host folder.
        /// </summary>
        [Fact]
        public void J15_AnotherPluginsSwitchTurnsTheTotemsOff()
        {
            // The other plugin and this one load in a world of their own, in their own load context.
            string folder = Path.Combine(ConfigFolder, "host");
            var context = new OwnWorld();
            Module.Initialized = false;
            try
            {
                var run = context.LoadFromAssemblyPath(typeof(LeashPlugin).Assembly.Location).GetType(typeof(LeashPlugin).FullName).GetMethod(nameof(LeashPlugin.Play));
                Assert.Equal("×0.5 then ×1; settled 0.5, 1; Shrinking totem\n(off in the settings)", run.Invoke(null, new object[] { folder }));
            }
            finally
            {
                Module.Initialized = true;
            }
            Assert.Contains("welvotra.leash.cfg", string.Join(" ", Directory.GetFiles(folder)));
        }
    }
}
