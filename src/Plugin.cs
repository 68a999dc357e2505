/*
 * The BepInEx entry point starts the mod once per game. If another loaded assembly already has an
 * initialized ShrinkTotem.Module, this copy stays off; otherwise it runs Module.Init and applies
 * every Harmony patch in its own assembly. Module binds the settings with Russian and English
 * texts and rebuilds hammer pieces or totem zones when settings change. It also starts a
 * persistent Runner that ticks and draws the totem window every frame. Mark is the zone-mark
 * piece, which remembers a pick for the next totem interaction. RectProjector draws a totem's zone
 * outline as segments laid on the ground.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using BepInEx;
using BepInEx.Configuration;
using BepInEx.Logging;
using HarmonyLib;
using UnityEngine;

namespace ShrinkTotem
{
    /// <summary>
    /// The soft dependency only orders loading when the listed plugin is present; this plugin still
    /// loads without it.
    /// </summary>
    [BepInPlugin(Guid, "ShrinkTotem", Version)]
    [BepInDependency("welvotra.leash", BepInDependency.DependencyFlags.SoftDependency)]
    public sealed class Plugin : BaseUnityPlugin
    {
        public const string Guid = "welvotra.shrinktotem";
        public const string Version = "0.2.3";

        private void Awake()
        {
            // Checked before anything is bound or patched, so a second copy leaves the first
            // copy's settings, patches and runner alone.
            var twin = OtherCopy();
            if (twin != null)
            {
                Logger.LogInfo("the shrinking totem already runs inside " + twin + ": this copy stays off");
                return;
            }
            Module.Init(Config, Logger);
            // Patching comes after Init, so patches that test Module.Initialized already find it
            // true.
            new Harmony(Guid).PatchAll(typeof(Plugin).Assembly);
        }

        // Another copy of the mod whose Module has already set "Initialized".
        // null: this is the only copy.
        private static string OtherCopy()
        {
            // Every other loaded assembly is searched for a type of the same full name; its static
            // field is read by reflection because that type is distinct from this assembly's
            // Module.
            foreach (var asm in AppDomain.CurrentDomain.GetAssemblies().Where(a => a != typeof(Plugin).Assembly))
            {
                // An assembly whose types or field cannot be read is skipped instead of aborting
                // Awake.
                try
                {
                    var mod = asm.GetType("ShrinkTotem.Module", false);
                    if (mod == null)
                    {
                        continue;
                    }
                    object flag = AccessTools.Field(mod, "Initialized")?.GetValue(null);
                    // Only a boxed true matches; a missing field gives null, and both that and any
                    // other value count as not running.
                    if (flag is true)
                    {
                        return asm.GetName().Name;
                    }
                }
                catch
                {
                }
            }
            return null;
        }
    }

    public static class Module
    {
        public const string Version = "0.2.3";
        public const string Section = "ShrinkTotem";
        /// <summary>
        /// Public and static so OtherCopy in another copy can read it by reflection; it is set only
        /// once binding and change handlers are in place.
        /// </summary>
        public static bool Initialized;

        internal static ConfigEntry<bool> Enabled;
        internal static ConfigEntry<bool> AnyoneCanChange;
        internal static ConfigEntry<bool> PathBySize;
        internal static ConfigEntry<bool> ByKind;
        internal static ConfigEntry<bool> DebugLog;
        internal static ConfigEntry<int> Radius;
        internal static ConfigEntry<int> MaxZone;
        internal static ConfigEntry<float> Step;
        internal static ConfigEntry<float> Min;
        internal static ConfigEntry<float> Max;
        internal static ConfigEntry<string> Ingredients;
        internal static ConfigEntry<string> Station;
        internal static ConfigEntry<string> MarkIngredients;

        /// <summary>
        /// These arrays feed AcceptableValueList, and each default bound below (Radius 32, Step
        /// 0.1, Min 0.3, Max 1.5) is one of their entries.
        /// </summary>
        private static readonly int[] Radii = { 8, 10, 12, 16, 20, 24, 32, 40, 48, 64 };
        private static readonly float[] Steps = { 0.05f, 0.1f, 0.2f, 0.25f };
        private static readonly float[] Mins = { 0.2f, 0.25f, 0.3f, 0.4f, 0.5f, 0.6f, 0.7f, 0.8f, 0.9f, 1.0f };
        private static readonly float[] Maxes = { 1f, 1.1f, 1.2f, 1.25f, 1.3f, 1.5f, 1.75f, 2f };

        private static ManualLogSource log;
        /// <summary>
        /// Optional switch handed to Init; Plugin passes none, so Active then depends only on
        /// Initialized and Enabled.
        /// </summary>
        private static Func<bool> hostAllows;

        // Each entry, as given in Bind: its text by language.
        private static readonly Dictionary<ConfigEntryBase, (string ru, string en)> texts =
            new Dictionary<ConfigEntryBase, (string ru, string en)>();
        /// <summary>
        /// The language last written into the descriptions; Describe returns early when asked for
        /// it again, so repeated SetupLanguage calls rewrite nothing.
        /// </summary>
        private static string described;

        // The entry's description has no setter: its backing field is written.
        private static readonly AccessTools.FieldRef<ConfigEntryBase, ConfigDescription> Description =
            AccessTools.FieldRefAccess<ConfigEntryBase, ConfigDescription>("<Description>k__BackingField");

        /// <summary>
        /// A second call returns at once. Order matters: entries are bound, change handlers are
        /// attached, Initialized is set, then the texts are localized and the runner is created.
        /// </summary>
        public static void Init(ConfigFile config, ManualLogSource logger, Func<bool> hostSwitch = null)
        {
            if (Initialized)
            {
                return;
            }
            log = logger;
            hostAllows = hostSwitch;

            // Each entry is bound with its Russian text as the stored description; Bind records
            // the English alternative for Describe.
            Enabled = Bind(config, "Enabled", true,
                "Тотем уменьшает ручных зверей в своём радиусе. Выключено — все звери своего размера (тотемы стоят, размеры в них запомнены).",
                "The totem shrinks tamed creatures within its radius. Off: every creature has its own size (the totems stay, the sizes set in them are kept).");
            Radius = Bind(config, "Radius", 32,
                "Радиус тотема без своей зоны, м (у оберега 32). Своя зона задаётся метками: «радиус» — круг, «угол 1» и «угол 2» — прямоугольник.",
                "The radius of a totem without its own zone, m (a ward has 32). Its own zone is set by " +
                "marks: radius - a circle, corner 1 and corner 2 - a rectangle.",
                new AcceptableValueList<int>(Radii));
            MaxZone = Bind(config, "MaxZone", 64,
                "Своя зона тотема (по меткам) не дальше этого от тотема, м.",
                "A totem's own zone (by marks) reaches no farther than this from it, m.",
                new AcceptableValueList<int>(new[] { 16, 24, 32, 48, 64, 96 }));
            MarkIngredients = Bind(config, "MarkIngredients", "Wood:2",
                "Из чего строится метка зоны (угол 1, угол 2, радиус): «Предмет:количество» через запятую.",
                "What a zone mark (corner 1, corner 2, radius) is built from: \"Item:amount\" separated by commas.");
            Step = Bind(config, "Step", 0.1f,
                "На сколько меняют размер кнопки − и +.",
                "How much the − and + buttons change the size.",
                new AcceptableValueList<float>(Steps));
            Min = Bind(config, "Min", 0.3f,
                "Самый маленький размер (доля родного).",
                "The smallest size (part of the creature's own).",
                new AcceptableValueList<float>(Mins));
            Max = Bind(config, "Max", 1.5f,
                "Самый большой размер (доля родного).",
                "The largest size (part of the creature's own).",
                new AcceptableValueList<float>(Maxes));
            AnyoneCanChange = Bind(config, "AnyoneCanChange", false,
                "Размеры у тотема меняет любой игрок. Выключено — только поставивший тотем и те, кому можно у оберега, под которым стоит тотем (владелец и разрешённые).",
                "Anyone may change the sizes at a totem. Off: only who built it and the ones a ward " +
                "over the totem lets in (its owner and the permitted).");
            PathBySize = Bind(config, "PathBySize", true,
                "Поиск пути по размеру: уменьшенный зверь ищет путь как меньший зверь игры (проходит в узкие ворота загона), увеличенный — как больший. Выключено — всегда как свой вид (так игра делает при своём «размере врагов»).",
                "Paths by size: a shrunk creature finds its way like a smaller creature of the game " +
                "(through a narrow pen gate), a grown one like a larger one. Off: always like its own " +
                "kind (as the game does with its own enemy size setting).");
            Ingredients = Bind(config, "Ingredients", "Stone:10,Wood:5,Resin:5,GreydwarfEye:3",
                "Из чего строится тотем: «Предмет:количество» через запятую (имена префабов игры).",
                "What the totem is built from: \"Item:amount\" separated by commas (the game's prefab names).");
            Station = Bind(config, "Station", "piece_workbench",
                "Какая станция нужна рядом (имя префаба; пусто — без станции).",
                "The station needed near (prefab name; empty: none).");
            ByKind = Bind(config, "ListByKind", false,
                "Окно тотема: список по видам (строка на вид: сколько, размер, − / + для всех этого вида). Выключено — каждое существо отдельно. Меняется и кнопкой в окне; у каждого игрока своё.",
                "The totem window: a list by kinds (a row per kind: how many, the size, − / + for all of that kind). " +
                "Off: each creature on its own. Also switched by the window's button; each player has their own.");
            DebugLog = Bind(config, "DebugLog", false,
                "Подробности в журнал.",
                "Details in the log.");
            // A changed requirement rebuilds the hammer's pieces.
            Ingredients.SettingChanged += (o, e) => Totem.AddToHammer(ObjectDB.instance);
            Station.SettingChanged += (o, e) => Totem.AddToHammer(ObjectDB.instance);
            MarkIngredients.SettingChanged += (o, e) => Totem.AddToHammer(ObjectDB.instance);
            // Both values feed zone reading, so every totem's cached zone is marked stale and is
            // re-read on its next access.
            MaxZone.SettingChanged += (o, e) => Totem.RadiusChanged();
            Radius.SettingChanged += (o, e) => Totem.RadiusChanged();

            // Set before Describe, since Describe does nothing while Initialized is false.
            Initialized = true;
            // With no Localization instance yet, the language is null and Describe falls back to
            // the saved "language" preference.
            Describe(Localization.instance?.GetSelectedLanguage());
            // A failure while filling the localization words only logs a warning; Init still goes
            // on to create the runner.
            try
            {
                var localization = Localization.instance;
                if (localization != null)
                {
                    Totem.Words(localization, localization.GetSelectedLanguage() == "Russian");
                }
            }
            catch (Exception e)
            {
                Warn("words: " + e.Message);
            }

            // Kept across scene loads, so the window keeps being ticked and drawn after a scene
            // change.
            var runner = new GameObject(Section);
            UnityEngine.Object.DontDestroyOnLoad(runner);
            runner.AddComponent<Runner>();

            Log("shrinking totem " + Version);
        }

        private static ConfigEntry<T> Bind<T>(ConfigFile config, string key, T value, string ru, string en,
                                              AcceptableValueBase accept = null)
        {
            // The Russian text becomes the initial description together with the accepted values;
            // texts keeps both languages so Describe can swap them later.
            var entry = config.Bind(Section, key, value, new ConfigDescription(ru, accept));
            texts[entry] = (ru, en);
            return entry;
        }

        // The texts of the settings are written in Russian; switched to the player's language.
        internal static void Describe(string language)
        {
            if (!Initialized)
            {
                return;
            }
            // An empty or null language reads the saved preference, defaulting to "English".
            if (string.IsNullOrEmpty(language))
            {
                language = PlayerPrefs.GetString("language", "English");
            }
            if (language == described)
            {
                return;
            }
            described = language;
            // Only "Russian" selects the Russian texts; any other language gets the English ones.
            bool ru = language == "Russian";
            foreach (var pair in texts)
            {
                // Entries without a description, and entries already showing the wanted text, are
                // left as they are.
                var old = pair.Key.Description;
                string text = ru ? pair.Value.ru : pair.Value.en;
                if (old == null || old.Description == text)
                {
                    continue;
                }
                try
                {
                    // The replacement keeps the accepted values and tags; a null tag array is
                    // replaced by an empty one.
                    Description(pair.Key) = new ConfigDescription(text, old.AcceptableValues, old.Tags ?? new object[0]);
                }
                catch (Exception e)
                {
                    Warn("setting text: " + e.Message);
                    // The loop stops at the first failure, and since described is already set, the
                    // same language is not tried again.
                    return;
                }
            }
        }

        // The game's language: the addon is Russian and English.
        internal static bool Russian => Localization.instance != null && Localization.instance.GetSelectedLanguage() == "Russian";
        /// <summary>
        /// The language is checked on each call; with no Localization instance the English text is
        /// returned.
        /// </summary>
        internal static string T(string ru, string en) => Russian ? ru : en;

        /// <summary>
        /// Totems act only after Init, while Enabled is on, and while the optional host switch
        /// allows them.
        /// </summary>
        internal static bool Active => Initialized && Enabled.Value &&
                                       (hostAllows == null || SafeHost());
        private static bool SafeHost()
        {
            try
            {
                return hostAllows();
            }
            catch
            {
                // A host switch that throws counts as allowing.
                return true;
            }
        }

        internal static void Log(string text) => log?.LogInfo(text);
        internal static void Warn(string text) => log?.LogWarning(text);

        /// <summary>
        /// DebugLog is null until Init binds it, so nothing is written before then.
        /// </summary>
        internal static void Debug(string text)
        {
            if (DebugLog != null && DebugLog.Value)
            {
                log?.LogInfo(text);
            }
        }

        // Drives the totem window every frame; a failing window is closed.
        private sealed class Runner : MonoBehaviour
        {
            /// <summary>
            /// An exception from Tick is logged and the window is closed, so the same failure does
            /// not repeat every frame while the window stays open.
            /// </summary>
            private void Update()
            {
                try
                {
                    TotemWindow.Tick();
                }
                catch (Exception e)
                {
                    Module.Warn("window: " + e.Message);
                    TotemWindow.Close();
                }
            }

            /// <summary>
            /// Draws the plain fallback window; Fallback returns unless the window is open and the
            /// canvas window was never built.
            /// </summary>
            private void OnGUI()
            {
                try
                {
                    TotemWindow.Fallback();
                }
                catch (Exception e)
                {
                    Module.Warn("window: " + e.Message);
                    TotemWindow.Close();
                }
            }
        }
    }

    // The zone marks: three wood pillars, red, blue and green.
    public sealed class Mark : MonoBehaviour, Hoverable, Interactable
    {
        /// <summary>
        /// Drops the remembered pick once a totem has used it.
        /// </summary>
        internal static void Clear()
        {
            Picked = null;
        }
        /// <summary>
        /// The values index Names, Tokens, Tints and prefabs, so their order must match: 0 is
        /// corner 1, 1 is corner 2, 2 is radius.
        /// </summary>
        public enum Kind : int { Corner1, Corner2, Radius }

        /// <summary>
        /// Set on each prefab copy in Register; placed marks carry it over from the prefab.
        /// </summary>
        public Kind kind;

        /// <summary>
        /// Static, so there is one pick per game client, shared by every mark. PickedAt is the
        /// mark's world position when picked, and PickedUntil is the time the pick runs out.
        /// </summary>
        internal static Kind? Picked;
        internal static Vector3 PickedAt;
        internal static float PickedUntil;
        /// <summary>
        /// Seconds a pick stays usable after interacting with a mark.
        /// </summary>
        private const float Wait = 120f;

        private static readonly string[] Names = { "welvotra_shrink_mark_corner1", "welvotra_shrink_mark_corner2", "welvotra_shrink_mark_radius" };
        private static readonly string[] Tokens = { "$piece_welvotra_shrinkmark_c1", "$piece_welvotra_shrinkmark_c2", "$piece_welvotra_shrinkmark_r" };
        private static readonly Color[] Tints = { new Color(1f, 0.45f, 0.35f), new Color(0.45f, 0.6f, 1f), new Color(0.45f, 1f, 0.55f) };
        private static readonly GameObject[] prefabs = new GameObject[3];
        private ZNetView nview;
        private Material tinted;

        private void Awake()
        {
            nview = GetComponent<ZNetView>();
            // The pillar's wood, in the mark's colour.
            try
            {
                // Only the first MeshRenderer found is tinted, on a copy of its material, so other
                // poles using the shared material keep their colour.
                var mine = GetComponentInChildren<MeshRenderer>();
                if (mine != null && mine.sharedMaterial != null && mine.sharedMaterial.HasProperty("_Color"))
                {
                    tinted = new Material(mine.sharedMaterial);
                    // The tint multiplies the existing colour: for corner 1 a white base becomes
                    // (1, 0.45, 0.35).
                    tinted.color = mine.sharedMaterial.color * Tints[(int)kind];
                    mine.sharedMaterial = tinted;
                }
            }
            catch (Exception e)
            {
                Module.Debug("mark tint: " + e.Message);
            }
        }

        /// <summary>
        /// Destroys the per-mark material made in Awake.
        /// </summary>
        private void OnDestroy()
        {
            if (tinted != null)
            {
                Destroy(tinted);
            }
        }

        /// <summary>
        /// After 120 seconds Waiting turns false, though Picked keeps its value until Clear.
        /// </summary>
        internal static bool Waiting => Picked.HasValue && Time.time < PickedUntil;
        internal static string KindName(Kind k) => Localization.instance.Localize(Tokens[(int)k]);

        public string GetHoverText()
        {
            if (nview == null || !nview.IsValid())
            {
                return "";
            }
            string text = KindName(kind) + "\n[<color=yellow><b>$KEY_Use</b></color>] " +
                          Module.T("выбрать, затем нажать E на тотеме", "pick, then press E on the totem");
            return Localization.instance.Localize(text);
        }

        public string GetHoverName() => KindName(kind);
        public float GetHoverOffset() => 0f;

        public bool Interact(Humanoid user, bool hold, bool alt)
        {
            // Holding the key, another character's interaction or an invalid network view does
            // nothing.
            if (hold || user != Player.m_localPlayer || nview == null || !nview.IsValid())
            {
                return false;
            }
            // A new pick replaces any older one and restarts the 120-second wait.
            Picked = kind;
            PickedAt = transform.position;
            PickedUntil = Time.time + Wait;
            Player.m_localPlayer.Message(MessageHud.MessageType.Center,
                Module.T("Метка «" + KindName(kind) + "» выбрана — теперь нажмите E на тотеме",
                         "Mark \"" + KindName(kind) + "\" picked - now press E on the totem"));
            return true;
        }

        public bool UseItem(Humanoid user, ItemDrop.ItemData item) => false;

        internal static void Register(ZNetScene scene)
        {
            // The three prefabs are built once and reused for every later scene. wood_pole is the
            // fallback source when wood_pole2 is missing.
            if (prefabs[0] == null)
            {
                var pole = scene.GetPrefab("wood_pole2") ?? scene.GetPrefab("wood_pole");
                if (pole == null)
                {
                    Module.Warn("no wood_pole2: the zone marks are not made");
                    return;
                }
                var holder = new GameObject("ShrinkTotemMarks");
                // Copies placed under the inactive holder stay inactive, so Mark.Awake does not
                // run on them; it runs only in placed instances, after kind is set.
                holder.SetActive(false);
                UnityEngine.Object.DontDestroyOnLoad(holder);
                for (int i = 0; i < 3; i++)
                {
                    var go = UnityEngine.Object.Instantiate(pole, holder.transform);
                    go.name = Names[i];
                    // Thicker and shorter than the pole it is copied from.
                    go.transform.localScale = new Vector3(pole.transform.localScale.x * 1.4f,
                                                          pole.transform.localScale.y * 0.6f,
                                                          pole.transform.localScale.z * 1.4f);
                    go.AddComponent<Mark>().kind = (Kind)i;
                    // Name and description are tokens; Words supplies their texts under the same
                    // keys without the '$'.
                    var piece = go.GetComponent<Piece>();
                    piece.m_name = Tokens[i];
                    piece.m_description = Tokens[i] + "_desc";
                    prefabs[i] = go;
                }
            }
            foreach (var go in prefabs)
            {
                // The scene's named-prefab table is keyed by the stable hash of the name; a prefab
                // already present is not added twice.
                int hash = StringExtensionMethods.GetStableHashCode(go.name);
                if (!scene.m_namedPrefabs.ContainsKey(hash))
                {
                    scene.m_prefabs.Add(go);
                    scene.m_namedPrefabs.Add(hash, go);
                }
            }
        }

        // The marks in the hammer: their own ingredients and the given station.
        internal static void AddToHammer(ObjectDB db, PieceTable table, CraftingStation station)
        {
            foreach (var go in prefabs)
            {
                if (go == null)
                {
                    continue;
                }
                var piece = go.GetComponent<Piece>();
                // The cost is parsed again on each call from MarkIngredients, so a setting change
                // reaches all three prefabs. The station is the one chosen for the totem.
                piece.m_resources = Totem.Requirements(db, Module.MarkIngredients.Value, "mark");
                piece.m_craftingStation = station;
                // Appended only once, however often the hammer is rebuilt.
                if (!table.m_pieces.Contains(go))
                {
                    table.m_pieces.Add(go);
                }
            }
        }

        // The marks' names and their shared description, in Russian or English.
        internal static void Words(MethodInfo add, Localization localization, bool ru)
        {
            string[] names = ru
                ? new[] { "Метка зоны: угол 1", "Метка зоны: угол 2", "Метка зоны: радиус" }
                : new[] { "Zone mark: corner 1", "Zone mark: corner 2", "Zone mark: radius" };
            string hint = ru
                ? "Метка для зоны тотема уменьшения: нажми E на метке, затем E на тотеме. Радиус — круг через метку; угол 1 и угол 2 — прямоугольник между ними вдоль сторон тотема. После этого метку можно убрать."
                : "A mark for the shrinking totem's zone: E on the mark, then E on the totem. Radius: a circle through the mark; corner 1 and corner 2: the rectangle between them along the totem's sides. The mark may be taken down afterwards.";
            // add is Localization's AddWord, found by Totem.Words. Each mark gets its own name and
            // the shared hint, under its token without the leading '$'.
            for (int i = 0; i < Tokens.Length; i++)
            {
                add.Invoke(localization, new object[] { Tokens[i].Substring(1), names[i] });
                add.Invoke(localization, new object[] { Tokens[i].Substring(1) + "_desc", hint });
            }
        }
    }

    // The zone's outline drawn on the ground: one segment per outline point, each turned along the outline.
    public sealed class RectProjector : MonoBehaviour
    {
        /// <summary>
        /// Set by the totem in ShowZone; its measurements are local to the totem.
        /// </summary>
        internal ShrinkMath.Zone zone;
        /// <summary>
        /// The totem's rotation, so the outline turns with the totem.
        /// </summary>
        internal Quaternion turn = Quaternion.identity;
        private readonly List<GameObject> segments = new List<GameObject>();
        /// <summary>
        /// The zone the segments were last built for.
        /// </summary>
        private ShrinkMath.Zone built;
        /// <summary>
        /// False until the first build, since a default zone would otherwise compare equal to an
        /// empty built.
        /// </summary>
        private bool any;

        /// <summary>
        /// The ward's circle-projector segment prefab; mask selects the layers the segments are
        /// dropped onto.
        /// </summary>
        public GameObject prefab;
        public LayerMask mask;

        // The segments are hidden, not destroyed.
        private void OnDisable()
        {
            // The segments are deactivated, and Update activates each one again when it places it.
            foreach (var one in segments)
            {
                if (one != null)
                {
                    one.SetActive(false);
                }
            }
        }

        // The segments are placed every frame.
        private void Update()
        {
            if (prefab == null)
            {
                return;
            }
            // The outline is asked for every frame; each point is an (x, z) pair relative to the
            // totem.
            var outline = ShrinkMath.Outline(zone, 2.5);
            // Rebuilt when the zone or the outline's count changes.
            if (!any || built.MinX != zone.MinX || built.MaxX != zone.MaxX || built.MinZ != zone.MinZ ||
                built.MaxZ != zone.MaxZ || segments.Count != outline.Count)
            {
                // On a change all segments are destroyed and made again, one per outline point,
                // rather than resized.
                foreach (var one in segments)
                {
                    if (one != null)
                    {
                        Destroy(one);
                    }
                }
                segments.Clear();
                foreach (var _ in outline)
                {
                    segments.Add(Instantiate(prefab, transform.position, Quaternion.identity, transform));
                }
                built = zone;
                any = true;
            }
            var center = transform.position;
            for (int i = 0; i < outline.Count; i++)
            {
                var point = outline[i];
                // The turn counts around the totem.
                var at = center + turn * new Vector3((float)point.Item1, 0f, (float)point.Item2);
                // A ray from 500 m above falls up to 1000 m onto the masked layers; without a hit
                // the segment stays at the totem's height.
                if (Physics.Raycast(at + Vector3.up * 500f, Vector3.down, out var hit, 1000f, mask.value))
                {
                    at.y = hit.point.y;
                }
                var one = segments[i];
                if (!one.activeSelf)
                {
                    one.SetActive(true);
                }
                one.transform.position = at;
            }
            // Each segment is turned along the line between its neighbours.
            for (int i = 0; i < outline.Count; i++)
            {
                // The indices wrap, so the first segment looks from the last one to the second.
                var before = segments[(i + outline.Count - 1) % outline.Count].transform.position;
                var after = segments[(i + 1) % outline.Count].transform.position;
                var way = after - before;
                // When both neighbours stand at the same spot, the segment keeps its previous
                // rotation.
                if (way.sqrMagnitude > 1e-6f)
                {
                    segments[i].transform.rotation = Quaternion.LookRotation(way.normalized, Vector3.up);
                }
            }
        }
    }
}
