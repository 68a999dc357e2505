/*
 * A build piece copied from the game's ward decides which tamed creatures a player can resize, by
 * its zone. Register makes the prefab once, replacing the ward's PrivateArea with a Totem, and
 * registers it and the marks with each scene; AddToHammer puts both into the hammer with costs
 * from the settings. A placed totem reads its zone from its ZDO and caches it by data revision:
 * the settings' circle, a circle set by a radius mark, or a rectangle from two corner marks.
 * Contains tests points in the totem's rotated frame. Interacting either applies a picked mark or
 * opens TotemWindow, and MayChange decides who may change anything.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using HarmonyLib;
using UnityEngine;

namespace ShrinkTotem
{
    public sealed class Totem : MonoBehaviour, Hoverable, Interactable
    {
        public const string PrefabName = "welvotra_shrink_totem";
        public const string NameToken = "$piece_welvotra_shrinktotem";

        /// <summary>
        /// One prefab, built by Make on the first Register and reused by every later scene.
        /// </summary>
        static GameObject prefab;
        public GameObject marker;
        public GameObject glow;
        public Renderer model;
        public float hoverOffset;
        /// <summary>
        /// Holds only totems with a valid network view; each one removes itself in OnDestroy.
        /// Callers still skip null entries.
        /// </summary>
        internal static readonly List<Totem> All = new List<Totem>();
        static readonly Color Green = new Color(0.35f, 1f, 0.5f);

        // ZDO keys of the totem's own zone.
        public static readonly int KShape = "welvotra_shrink_zone".GetStableHashCode();
        public static readonly int KRadius = "welvotra_shrink_zone_r".GetStableHashCode();
        public static readonly int KCornerA = "welvotra_shrink_zone_a".GetStableHashCode();
        public static readonly int KCornerB = "welvotra_shrink_zone_b".GetStableHashCode();
        /// <summary>
        /// Separate flags record that a corner was stored, since an unset corner reads back as
        /// zero.
        /// </summary>
        public static readonly int KHasA = "welvotra_shrink_zone_has_a".GetStableHashCode();
        public static readonly int KHasB = "welvotra_shrink_zone_has_b".GetStableHashCode();

        ZNetView nview;
        Piece piece;
        CircleProjector projector;
        Material tinted;
        /// <summary>
        /// uint.MaxValue means not read yet, which forces Zone to read the ZDO on its next access;
        /// RadiusChanged sets it back.
        /// </summary>
        uint zoneRevision = uint.MaxValue;
        /// <summary>
        /// False for copies without a valid network view, such as the inactive prefab. Those keep
        /// the radius marker shown and stay out of All.
        /// </summary>
        bool real;
        float showUntil;
        // The current zone: the settings' circle, a marked circle or a rectangle.
        ShrinkMath.Zone zone;
        // The ward's area marker is a CircleProjector; a rectangle gets a
        // projector of its own with the same look, turned with the totem.
        RectProjector rect;

        internal Vector3 Center => transform.position;
        /// <summary>
        /// The settings' radius, or 32 before the settings are bound.
        /// </summary>
        internal static float Radius => Module.Radius != null ? Module.Radius.Value : 32f;

        void Awake()
        {
            nview = GetComponent<ZNetView>();
            piece = GetComponent<Piece>();
            real = nview != null && nview.IsValid();
            projector = marker != null ? marker.GetComponent<CircleProjector>() : null;
            if (projector != null)
            {
                projector.m_radius = Radius;
            }
            if (marker != null)
            {
                // A copy that is not real shows its marker all the time; a real one hides it until
                // Update shows it, and only a real one shows the glow.
                marker.SetActive(!real);
            }
            if (glow != null)
            {
                glow.SetActive(real);
            }
            if (real)
            {
                All.Add(this);
            }
            Tint();
        }

        void OnDestroy()
        {
            All.Remove(this);
            // The window opened for this totem closes with it.
            if (TotemWindow.Of == this)
            {
                TotemWindow.Close();
            }
            // Only the material made for this totem is destroyed.
            if (tinted != null)
            {
                UnityEngine.Object.Destroy(tinted);
            }
        }

        void Update()
        {
            if (!real)
            {
                return;
            }
            // Reading Zone here also refreshes the cache and the projectors when the ZDO has
            // changed.
            bool rectangle = Zone.Shape == ShrinkMath.Shape.Rect;
            // The zone shows for a moment after hovering and while this
            // totem's window is open.
            bool show = Time.time < showUntil || TotemWindow.Of == this;
            // The circle marker serves circles and the default zone, and the rectangle projector
            // serves rectangles; each is only toggled when its state differs.
            if (marker != null && marker.activeSelf != (show && !rectangle))
            {
                marker.SetActive(show && !rectangle);
            }
            if (rect != null && rect.gameObject.activeSelf != (show && rectangle))
            {
                rect.gameObject.SetActive(show && rectangle);
            }
        }

        /// <summary>
        /// Only marks the caches stale; each totem reads its zone again on its next access.
        /// </summary>
        internal static void RadiusChanged()
        {
            foreach (Totem totem in All)
            {
                if (totem != null)
                {
                    totem.zoneRevision = uint.MaxValue;
                }
            }
        }

        // The beacon's light made green — its own material, so the game's own
        // pieces stay as they are.
        void Tint()
        {
            try
            {
                // The emission is Green scaled by 1.6. Only material slots holding the first
                // shared material are replaced, and the tint is kept for OnDestroy.
                if (model != null && model.sharedMaterial != null && model.sharedMaterial.HasProperty("_EmissionColor"))
                {
                    tinted = new Material(model.sharedMaterial);
                    tinted.SetColor("_EmissionColor", Green * 1.6f);
                    tinted.EnableKeyword("_EMISSION");
                    Material[] materials = model.sharedMaterials;
                    for (int i = 0; i < materials.Length; i++)
                    {
                        if (materials[i] == model.sharedMaterial)
                        {
                            materials[i] = tinted;
                        }
                    }
                    model.sharedMaterials = materials;
                }
                if (glow != null)
                {
                    // Lights and particles under the glow are recoloured too; any failure is
                    // written only to the debug log.
                    foreach (Light light in glow.GetComponentsInChildren<Light>(true))
                    {
                        light.color = Green;
                    }
                    foreach (ParticleSystem particles in glow.GetComponentsInChildren<ParticleSystem>(true))
                    {
                        ParticleSystem.MainModule main = particles.main;
                        main.startColor = new ParticleSystem.MinMaxGradient(Green);
                    }
                }
            }
            catch (Exception exception)
            {
                Module.Debug("totem tint: " + exception.Message);
            }
        }

        // The zone as stored on the totem's ZDO, read again only when its data
        // revision changes.
        internal ShrinkMath.Zone Zone
        {
            get
            {
                // Without a valid network view the last cached zone is returned, which is the
                // default zone until one has been read.
                if (!real || nview == null || !nview.IsValid())
                {
                    return zone;
                }
                ZDO zdo = nview.GetZDO();
                // The ZDO is read again only after its data revision changes.
                if (zdo.DataRevision == zoneRevision)
                {
                    return zone;
                }
                zoneRevision = zdo.DataRevision;
                // Clamped to the known shapes.
                ShrinkMath.Shape shape = (ShrinkMath.Shape)Mathf.Clamp(zdo.GetInt(KShape, 0), 0, 2);
                if (shape == ShrinkMath.Shape.Circle)
                {
                    // A circle with no stored radius takes the settings' radius.
                    zone = new ShrinkMath.Zone { Shape = shape, Radius = zdo.GetFloat(KRadius, Radius) };
                }
                else if (shape == ShrinkMath.Shape.Rect)
                {
                    Vector3 a = zdo.GetVec3(KCornerA, Vector3.zero);
                    Vector3 b = zdo.GetVec3(KCornerB, Vector3.zero);
                    // The rectangle is rebuilt on each re-read from the stored corners, with the
                    // current MaxZone as the limit; the corner flags are not consulted here.
                    zone = ShrinkMath.RectBetween(a.x, a.z, b.x, b.z, Module.MaxZone.Value);
                }
                else
                {
                    zone = new ShrinkMath.Zone { Shape = ShrinkMath.Shape.Default };
                }
                // Runs after each re-read, so the projectors follow the stored zone.
                ShowZone();
                return zone;
            }
        }

        // How far the zone reaches from the totem.
        internal float Reach => (float)Zone.Reach(Radius);

        /// <summary>
        /// Turns a world point into an offset from the totem with its rotation removed, so a
        /// rectangle's sides follow the totem's facing.
        /// </summary>
        Vector3 Local(Vector3 world)
        {
            return Quaternion.Inverse(transform.rotation) * (world - Center);
        }
        // A point inside the zone, measured in the totem's own turned frame.
        internal bool Contains(Vector3 point)
        {
            Vector3 l = Local(point);
            return Zone.Contains(l.x, l.y, l.z, Radius);
        }

        void ShowZone()
        {
            // Without a marker no projector is set up at all.
            if (marker == null)
            {
                return;
            }
            bool rectangle = zone.Shape == ShrinkMath.Shape.Rect;
            if (projector != null)
            {
                // The circle marker shows the marked radius, or the settings' radius for the
                // default zone.
                projector.m_radius = zone.Shape == ShrinkMath.Shape.Circle ? (float)zone.Radius : Radius;
            }
            // The rectangle projector is made the first time a rectangle is shown. It uses the
            // circle projector's segment prefab and mask and starts inactive; Update turns it on.
            if (rectangle && rect == null && projector != null && projector.m_prefab != null)
            {
                GameObject child = new GameObject("rect");
                child.SetActive(false);
                child.transform.SetParent(transform, false);
                rect = child.AddComponent<RectProjector>();
                rect.prefab = projector.m_prefab;
                rect.mask = projector.m_mask;
            }
            if (rect != null)
            {
                rect.zone = zone;
                rect.turn = transform.rotation;
            }
        }

        // A picked mark sets this totem's zone: a radius mark makes a circle,
        // two corner marks make a rectangle.
        bool UseMark()
        {
            // Returns true whenever a pick is waiting, even when the change is refused, so
            // Interact does not also open the window; a refused pick stays available.
            if (!Mark.Waiting)
            {
                return false;
            }
            Mark.Kind kind = Mark.Picked.Value;
            Player player = Player.m_localPlayer;
            if (!MayChange())
            {
                player.Message(MessageHud.MessageType.Center, Module.T(
                    "Зону этого тотема менять нельзя: только поставивший или разрешённые у оберега",
                    "You may not change this totem's zone: only who built it or the ward's permitted"));
                return true;
            }
            Vector3 spot = Local(Mark.PickedAt);
            float max = Module.MaxZone.Value;
            // Only the horizontal distance counts: with MaxZone at 64, a mark more than 96 m from
            // the totem is refused.
            if (new Vector2(spot.x, spot.z).magnitude > max * 1.5f)
            {
                player.Message(MessageHud.MessageType.Center, Module.T(
                    string.Format("Метка слишком далеко от тотема (больше {0} м)", max),
                    string.Format("The mark is too far from the totem (over {0} m)", max)));
                return true;
            }
            // Ownership is claimed before any write to the ZDO.
            if (!nview.IsOwner())
            {
                nview.ClaimOwnership();
            }
            ZDO zdo = nview.GetZDO();
            string echo;
            if (kind == Mark.Kind.Radius)
            {
                ShrinkMath.Zone want = ShrinkMath.CircleTo(spot.x, spot.z, max);
                zdo.Set(KShape, (int)ShrinkMath.Shape.Circle);
                zdo.Set(KRadius, (float)want.Radius);
                echo = Module.T(
                    string.Format("Зона тотема: круг радиусом {0:0.#} м", want.Radius),
                    string.Format("Totem zone: a circle of {0:0.#} m", want.Radius));
            }
            else
            {
                // Each corner is stored with y set to 0, together with its flag. The shape
                // switches to a rectangle only once the other corner's flag is already set, so a
                // first corner leaves the current zone in force.
                bool first = kind == Mark.Kind.Corner1;
                zdo.Set(first ? KCornerA : KCornerB, new Vector3(spot.x, 0f, spot.z));
                zdo.Set(first ? KHasA : KHasB, true);
                if (zdo.GetBool(first ? KHasB : KHasA, false))
                {
                    Vector3 a = zdo.GetVec3(KCornerA, Vector3.zero);
                    Vector3 b = zdo.GetVec3(KCornerB, Vector3.zero);
                    ShrinkMath.Zone want = ShrinkMath.RectBetween(a.x, a.z, b.x, b.z, max);
                    zdo.Set(KShape, (int)ShrinkMath.Shape.Rect);
                    echo = Module.T(
                        string.Format("Зона тотема: прямоугольник {0:0.#} × {1:0.#} м", want.Width, want.Length),
                        string.Format("Totem zone: a rectangle {0:0.#} × {1:0.#} m", want.Width, want.Length));
                }
                else
                {
                    echo = Module.T(
                        string.Format("Угол {0} запомнен — теперь метка «угол {1}» и снова E на тотеме", first ? 1 : 2, first ? 2 : 1),
                        string.Format("Corner {0} kept - now the corner {1} mark and E on the totem again", first ? 1 : 2, first ? 2 : 1));
                }
            }
            // The pick is used up, and the new zone is shown for 4 seconds.
            Mark.Clear();
            showUntil = Time.time + 4f;
            player.Message(MessageHud.MessageType.Center, echo + Module.T(". Метку можно убрать.", ". The mark may be taken down."));
            return true;
        }

        // The dialog's reset — only by who may change the zone at all.
        internal void ResetZone()
        {
            // Resetting needs a real totem and permission. It sets the default shape and clears
            // both corner flags, so the next corner pair starts afresh; the stored radius and
            // corners stay but go unused.
            if (!real || !MayChange())
            {
                return;
            }
            if (!nview.IsOwner())
            {
                nview.ClaimOwnership();
            }
            ZDO zdo = nview.GetZDO();
            zdo.Set(KShape, (int)ShrinkMath.Shape.Default);
            zdo.Set(KHasA, false);
            zdo.Set(KHasB, false);
        }

        // The zone described for the player.
        internal string ZoneText()
        {
            ShrinkMath.Zone zone = Zone;
            return zone.Shape switch
            {
                ShrinkMath.Shape.Rect => Module.T(
                    string.Format("прямоугольник {0:0.#} × {1:0.#} м", zone.Width, zone.Length),
                    string.Format("a rectangle {0:0.#} × {1:0.#} m", zone.Width, zone.Length)),
                ShrinkMath.Shape.Circle => Module.T(
                    string.Format("круг {0:0.#} м (по метке)", zone.Radius),
                    string.Format("a circle of {0:0.#} m (by a mark)", zone.Radius)),
                _ => Module.T(string.Format("круг {0} м (из настроек)", Radius), string.Format("a circle of {0} m (settings)", Radius)),
            };
        }

        internal static bool InAny(Vector3 point)
        {
            for (int i = 0; i < All.Count; i++)
            {
                Totem totem = All[i];
                if (totem != null && totem.Contains(point))
                {
                    return true;
                }
            }
            return false;
        }

        // The living tamed creatures inside the zone.
        internal List<Character> Tamed()
        {
            // Gathered afresh on every call from all characters: not null, not a player, alive,
            // tamed, with a valid network view and inside the zone. Hover text and each window
            // refresh call it.
            List<Character> result = new List<Character>();
            foreach (Character character in Character.GetAllCharacters())
            {
                if (character == null || character.IsPlayer() || character.IsDead() || !character.IsTamed())
                {
                    continue;
                }
                ZNetView view = character.GetComponent<ZNetView>();
                if (view == null || !view.IsValid() || !Contains(character.transform.position))
                {
                    continue;
                }
                result.Add(character);
            }
            return result;
        }

        internal bool MayChange()
        {
            // The creator test uses Piece.IsCreator. The totem counts as under a ward if any
            // enabled ward covers its centre, and the local player counts as permitted only if
            // also inside one and CheckAccess passes.
            bool creator = piece != null && piece.IsCreator();
            // Whether the totem stands in an enabled ward, and whether the
            // local player has access there.
            Vector3 at = Center;
            bool inside = PrivateArea.m_allAreas.Any((PrivateArea area) => area != null && area.IsEnabled() && area.IsInside(at, 0f));
            bool owner = inside && PrivateArea.CheckAccess(at, 0f, false, false);
            // The final rule, combined with AnyoneCanChange, is decided in ShrinkMath.MayChange.
            return ShrinkMath.MayChange(creator, inside, owner, Module.AnyoneCanChange.Value);
        }

        public string GetHoverText()
        {
            if (!real)
            {
                return "";
            }
            // Each hover extends the zone display by 0.6 seconds, so it stays visible while the
            // cursor rests on the totem.
            showUntil = Time.time + 0.6f;
            string name = Localization.instance.Localize(NameToken);
            if (!Module.Active)
            {
                return name + "\n" + Module.T("(выключен в настройках)", "(off in the settings)");
            }
            string key = "\n[<color=yellow><b>$KEY_Use</b></color>] ";
            // While a pick waits, the prompt offers the mark instead of the sizes.
            if (Mark.Waiting)
            {
                return Localization.instance.Localize(name + key + Module.T(
                    "задать зону по метке «" + Mark.KindName(Mark.Picked.Value) + "»",
                    "set the zone by the mark \"" + Mark.KindName(Mark.Picked.Value) + "\""));
            }
            int count = Tamed().Count;
            return Localization.instance.Localize(name + key + Module.T(
                string.Format("Размеры ручных зверей ({0} в зоне: {1})", count, ZoneText()),
                string.Format("Sizes of tamed creatures ({0} in the zone: {1})", count, ZoneText())));
        }

        public string GetHoverName()
        {
            return Localization.instance.Localize(NameToken);
        }

        public float GetHoverOffset()
        {
            return hoverOffset;
        }

        public bool Interact(Humanoid user, bool hold, bool alt)
        {
            // Holding the key, a copy that is not real, or another character's interaction does
            // nothing.
            if (hold || !real || user != Player.m_localPlayer)
            {
                return false;
            }
            // A picked mark sets the zone; otherwise the window opens.
            if (UseMark())
            {
                return true;
            }
            TotemWindow.Show(this);
            return true;
        }

        public bool UseItem(Humanoid user, ItemDrop.ItemData item)
        {
            return false;
        }

        // --- prefab making: a copy of the game's ward with a Totem in place of its PrivateArea.

        internal static void Register(ZNetScene scene)
        {
            // Each scene gets the shared prefab once, keyed by the stable hash of its name,
            // followed by the marks.
            if (scene == null)
            {
                return;
            }
            if (prefab == null)
            {
                GameObject ward = scene.GetPrefab("guard_stone");
                if (ward == null)
                {
                    Module.Warn("no guard_stone: the totem is not made");
                    return;
                }
                Make(ward);
            }
            int hash = prefab.name.GetStableHashCode();
            if (!scene.m_namedPrefabs.ContainsKey(hash))
            {
                scene.m_prefabs.Add(prefab);
                scene.m_namedPrefabs.Add(hash, prefab);
            }
            Mark.Register(scene);
            // If the item database is already there, the piece goes to the hammer now.
            if (ObjectDB.instance != null)
            {
                // The scene and the item database may wake in either order. If the database is
                // already there, the piece reaches the hammer here, since the database's own patch
                // ran while the prefab did not exist yet.
                AddToHammer(ObjectDB.instance);
            }
        }

        // The totem: a copy of the ward kept on an inactive holder; the ward's
        // marker, glow, model and hover offset are handed to the Totem.
        static void Make(GameObject ward)
        {
            // The holder is inactive and survives scene loads. Copies under it stay inactive, so
            // the added Totem does not run Awake until the piece is placed.
            GameObject parking = new GameObject("ShrinkTotemPieces");
            parking.SetActive(false);
            UnityEngine.Object.DontDestroyOnLoad(parking);
            prefab = UnityEngine.Object.Instantiate(ward, parking.transform);
            prefab.name = PrefabName;
            // The totem is 85% of the ward's scale.
            prefab.transform.localScale = ward.transform.localScale * 0.85f;
            Totem totem = prefab.AddComponent<Totem>();
            PrivateArea area = prefab.GetComponent<PrivateArea>();
            if (area != null)
            {
                // The ward's marker, glow, model and hover offset are handed to the Totem before
                // the PrivateArea is removed.
                totem.marker = area.m_areaMarker != null ? area.m_areaMarker.gameObject : null;
                totem.glow = area.m_enabledEffect;
                totem.model = area.m_model;
                totem.hoverOffset = area.m_hoverOffset;
                // Removed at once, so the prefab never carries both components.
                UnityEngine.Object.DestroyImmediate(area);
            }
            Piece piece = prefab.GetComponent<Piece>();
            piece.m_name = NameToken;
            piece.m_description = "$piece_welvotra_shrinktotem_desc";
            Module.Log("totem piece made from " + ward.name);
        }

        // The piece goes to the hammer with the cost and station from the settings.
        internal static void AddToHammer(ObjectDB db)
        {
            if (db == null || prefab == null)
            {
                return;
            }
            // The hammer's build table is reached through its item prefab; without it nothing is
            // added.
            PieceTable hammer = db.GetItemPrefab("Hammer")?.GetComponent<ItemDrop>()?.m_itemData.m_shared.m_buildPieces;
            if (hammer == null)
            {
                return;
            }
            Piece piece = prefab.GetComponent<Piece>();
            CraftingStation station = Station(db, Module.Station.Value);
            // The cost is parsed again from the settings on each call, so an ingredient or station
            // change reaches the prefab.
            piece.m_resources = Requirements(db, Module.Ingredients.Value, "totem");
            piece.m_craftingStation = station;
            if (!hammer.m_pieces.Contains(prefab))
            {
                hammer.m_pieces.Add(prefab);
            }
            Mark.AddToHammer(db, hammer, station);
        }

        // A recipe text → the piece's requirements, by item prefab name; unknown
        // items are skipped and reported, and an empty result costs 10 Stone.
        internal static Piece.Requirement[] Requirements(ObjectDB db, string text, string what)
        {
            // For example, "Stone:10,Wood:5" gives two requirements. Entries ParseRecipe puts into
            // skipped are reported together with unknown item names, and every requirement is
            // refunded when the piece is removed.
            List<string> skipped = new List<string>();
            List<Piece.Requirement> result = new List<Piece.Requirement>();
            foreach (KeyValuePair<string, int> item in ShrinkMath.ParseRecipe(text, skipped))
            {
                ItemDrop drop = db.GetItemPrefab(item.Key)?.GetComponent<ItemDrop>();
                if (drop == null)
                {
                    skipped.Add(item.Key);
                    continue;
                }
                result.Add(new Piece.Requirement { m_resItem = drop, m_amount = item.Value, m_recover = true });
            }
            if (skipped.Count > 0)
            {
                Module.Warn(what + " recipe: skipped " + string.Join(", ", skipped));
            }
            // When no requirement remains, 10 Stone is used; without a Stone prefab the array
            // stays empty.
            if (result.Count == 0)
            {
                GameObject rock = db.GetItemPrefab("Stone");
                if (rock != null)
                {
                    result.Add(new Piece.Requirement { m_resItem = rock.GetComponent<ItemDrop>(), m_amount = 10, m_recover = true });
                }
            }
            return result.ToArray();
        }

        // The crafting station by prefab name; an empty name means none.
        static CraftingStation Station(ObjectDB db, string name)
        {
            if (string.IsNullOrWhiteSpace(name))
            {
                return null;
            }
            name = name.Trim();
            // The name is looked up first as a scene prefab, then among the stations of the
            // database's recipes by object name.
            CraftingStation station = ZNetScene.instance?.GetPrefab(name)?.GetComponent<CraftingStation>();
            if (station == null)
            {
                station = db.m_recipes
                    .Select(recipe => recipe == null ? null : recipe.m_craftingStation)
                    .FirstOrDefault(s => s != null && s.name == name);
            }
            // When the station is not found, the piece is built with no station and a warning is
            // logged.
            if (station == null)
            {
                Module.Warn("no crafting station " + name + ": built without one");
            }
            return station;
        }

        // The piece's name and description added to the localization table.
        internal static void Words(Localization localization, bool ru)
        {
            // AddWord is reached by reflection; if it is not found, neither the totem nor the
            // marks get their words.
            MethodInfo add = AccessTools.Method(typeof(Localization), "AddWord");
            if (add == null)
            {
                return;
            }
            // The leading '$' is dropped because the table keys lack it:
            // "$piece_welvotra_shrinktotem" becomes "piece_welvotra_shrinktotem".
            add.Invoke(localization, new object[] { NameToken.Substring(1), ru ? "Тотем уменьшения" : "Shrinking totem" });
            add.Invoke(localization, new object[] { NameToken.Substring(1) + "_desc", ru
                ? "Ручные звери в зоне тотема становятся меньше или больше: размер каждого задаётся у тотема (E). Вышел из зоны — снова своего размера. Зона — круг из настроек или своя: метки «радиус» или «угол 1» и «угол 2» (E на метке, затем E на тотеме)."
                : "Tamed creatures in the totem's zone get smaller or larger: set each one's size at the totem (E). Out of the zone they have their own size again. The zone: the settings' circle or its own, from the radius mark or the corner 1 and corner 2 marks (E on the mark, then E on the totem)." });
            // The marks reuse the same AddWord method and the same language choice.
            Mark.Words(add, localization, ru);
        }
    }
}
