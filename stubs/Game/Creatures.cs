// Stand-in for the game's network objects, creatures, wards and paths, written for this project
// from the plugin's callers. There is one peer: this one owns every object it makes, and a call
// to an object's owner reaches its handler here.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using UnityEngine;
using UnityEngine.AI;

public static class ZNet
{
    // This peer's id, the owner of what it makes and the sender of its calls.
    public static long SessionId => 7001L;
}

public struct ZDOID
{
    public long UserID;
    public uint ID;

    public ZDOID(long userID, uint id)
    {
        UserID = userID;
        ID = id;
    }

    public static ZDOID None => default;
}

// An object's data, by the stable hash of its keys; DataRevision rises with every change.
public sealed class ZDO
{
    private static uint lastId;
    private readonly Dictionary<int, object> data = new Dictionary<int, object>();
    public ZDOID m_uid = new ZDOID(ZNet.SessionId, ++lastId);
    public long m_owner = ZNet.SessionId;

    public uint DataRevision { get; private set; }

    public bool IsOwner() => m_owner == ZNet.SessionId;
    public void SetOwner(long uid) => m_owner = uid;

    public void Set(int hash, int value) => Put(hash, value);
    public void Set(int hash, float value) => Put(hash, value);
    public void Set(int hash, bool value) => Put(hash, value);
    public void Set(int hash, long value) => Put(hash, value);
    public void Set(int hash, Vector3 value) => Put(hash, value);
    public void Set(int hash, string value) => Put(hash, value);

    public int GetInt(int hash, int defaultValue = 0) => Get(hash, defaultValue);
    public float GetFloat(int hash, float defaultValue = 0f) => Get(hash, defaultValue);
    public bool GetBool(int hash, bool defaultValue = false) => Get(hash, defaultValue);
    public long GetLong(int hash, long defaultValue = 0L) => Get(hash, defaultValue);
    public Vector3 GetVec3(int hash, Vector3 defaultValue) => Get(hash, defaultValue);
    public string GetString(int hash, string defaultValue = "") => Get(hash, defaultValue);

    public bool RemoveFloat(int hash)
    {
        if (!(data.TryGetValue(hash, out var value) && value is float))
        {
            return false;
        }
        data.Remove(hash);
        DataRevision++;
        return true;
    }

    private T Get<T>(int hash, T defaultValue) => data.TryGetValue(hash, out var value) && value is T typed ? typed : defaultValue;

    private void Put(int hash, object value)
    {
        if (data.TryGetValue(hash, out var old) && old.Equals(value))
        {
            return;
        }
        data[hash] = value;
        DataRevision++;
    }
}

public sealed class ZNetView : MonoBehaviour
{
    private ZDO m_zdo;
    private readonly Dictionary<string, Delegate> handlers = new Dictionary<string, Delegate>();

    // A prefab's copy gets its data when it wakes in the world.
    private void Awake()
    {
        m_zdo = new ZDO();
    }

    public bool IsValid() => m_zdo != null;
    public ZDO GetZDO() => m_zdo;
    public bool IsOwner() => m_zdo != null && m_zdo.IsOwner();
    public void ClaimOwnership() => m_zdo?.SetOwner(ZNet.SessionId);

    public void Register<T>(string name, Action<long, T> handler) => handlers[name] = handler;

    // The call reaches the handler on the object's owner, this peer, with the sender's id.
    public void InvokeRPC(string method, params object[] parameters)
    {
        if (handlers.TryGetValue(method, out var handler))
        {
            handler.DynamicInvoke(new object[] { ZNet.SessionId }.Concat(parameters).ToArray());
        }
    }
}

public sealed class ZSyncTransform : MonoBehaviour
{
    public bool m_syncScale;
}

public class Character : MonoBehaviour
{
    private static readonly List<Character> s_characters = new List<Character>();
    private static readonly int KTamed = "tamed".GetStableHashCode();

    public string m_name = "";
    public float m_health = 100f;
    protected ZNetView m_nview;

    [MethodImpl(MethodImplOptions.NoInlining)]
    protected virtual void Awake()
    {
        m_nview = GetComponent<ZNetView>();
        s_characters.Add(this);
    }

    private void OnDestroy()
    {
        s_characters.Remove(this);
    }

    // Every character that is in the world, dead ones until they are removed.
    public static List<Character> GetAllCharacters() => s_characters;

    public virtual bool IsPlayer() => false;
    public bool IsDead() => m_health <= 0f;
    public void SetHealth(float health) => m_health = health;
    public bool IsTamed() => m_nview != null && m_nview.IsValid() && m_nview.GetZDO().GetBool(KTamed, false);
    public void SetTamed(bool tamed) => m_nview?.GetZDO()?.Set(KTamed, tamed);
}

public class Humanoid : Character
{
}

public sealed class Player : Humanoid
{
    public static Player m_localPlayer;
    public long m_playerID = 1001L;
    // What the player looks at; the host points it at an object.
    public GameObject m_hovering;

    [MethodImpl(MethodImplOptions.NoInlining)]
    protected override void Awake()
    {
        base.Awake();
        m_localPlayer = this;
    }

    public override bool IsPlayer() => true;
    public long GetPlayerID() => m_playerID;

    // True while the player may act.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool TakeInput() => !Menu.IsVisible();

    // The use key on what the player looks at.
    private void Update()
    {
        if (this != m_localPlayer || !m_hovering || !ZInput.GetButtonDown("Use") || !TakeInput())
        {
            return;
        }
        m_hovering.GetComponentInParent<Interactable>()?.Interact(this, false, false);
    }

    public void Message(MessageHud.MessageType type, string msg, int amount = 0, Sprite icon = null)
    {
        if (MessageHud.instance)
        {
            MessageHud.instance.ShowMessage(type, msg);
        }
    }

    // Building: the piece's prefab placed, with this player recorded as its creator.
    public GameObject PlacePiece(GameObject prefab, Vector3 position, Quaternion rotation)
    {
        var go = Instantiate(prefab, position, rotation);
        go.GetComponent<Piece>()?.SetCreator(GetPlayerID());
        return go;
    }
}

public sealed class Tameable : MonoBehaviour
{
    private static readonly int KName = "TamedName".GetStableHashCode();

    public void Tame() => GetComponent<Character>().SetTamed(true);
    public void SetText(string text) => GetComponent<ZNetView>().GetZDO().Set(KName, text);

    // The name the player gave, else the kind's name in the player's language.
    public string GetText()
    {
        string given = GetComponent<ZNetView>()?.GetZDO()?.GetString(KName, "");
        return string.IsNullOrEmpty(given) ? Localization.instance.Localize(GetComponent<Character>().m_name) : given;
    }
}

public sealed class BaseAI : MonoBehaviour
{
    public Pathfinding.AgentType m_pathAgentType;
}

public sealed class Pathfinding : MonoBehaviour
{
    public static Pathfinding instance;
    public List<AgentSettings> m_agentSettings = new List<AgentSettings>();

    public enum AgentType
    {
        Tiny,
        Small,
        Medium,
        Large,
        Huge,
        MediumNoSwim,
        MediumAvoidWater,
        Fish
    }

    public class AgentSettings
    {
        public AgentType m_agentType;
        public NavMeshBuildSettings m_build;
        public bool m_canWalk = true;
        public bool m_canSwim = true;
        public bool m_avoidWater;
    }

    // Walking agents of several sizes and water kinds, and one that only swims.
    private void Awake()
    {
        instance = this;
        Add(AgentType.Tiny, 0.2f, 0.6f);
        Add(AgentType.Small, 0.35f, 1.2f);
        Add(AgentType.Medium, 0.5f, 1.6f);
        Add(AgentType.Large, 1f, 3f);
        Add(AgentType.Huge, 2f, 5f);
        Add(AgentType.MediumNoSwim, 0.5f, 1.6f).m_canSwim = false;
        Add(AgentType.MediumAvoidWater, 0.5f, 1.6f).m_avoidWater = true;
        Add(AgentType.Fish, 0.5f, 0.5f).m_canWalk = false;
    }

    private AgentSettings Add(AgentType type, float radius, float height)
    {
        var settings = new AgentSettings { m_agentType = type, m_build = new NavMeshBuildSettings { agentRadius = radius, agentHeight = height } };
        m_agentSettings.Add(settings);
        return settings;
    }
}

public sealed class CircleProjector : MonoBehaviour
{
    public float m_radius = 5f;
    public GameObject m_prefab;
    public LayerMask m_mask;
}

// A ward: enabled by its owner, it keeps out all but its owner and the permitted.
public sealed class PrivateArea : MonoBehaviour
{
    public static List<PrivateArea> m_allAreas = new List<PrivateArea>();
    private static readonly int KEnabled = "enabled".GetStableHashCode();

    public float m_radius = 32f;
    public CircleProjector m_areaMarker;
    public GameObject m_enabledEffect;
    public MeshRenderer m_model;
    public float m_hoverOffset;
    private ZNetView m_nview;
    private readonly List<long> permitted = new List<long>();

    private void Awake()
    {
        m_nview = GetComponent<ZNetView>();
        m_allAreas.Add(this);
    }

    private void OnDestroy()
    {
        m_allAreas.Remove(this);
    }

    public bool IsEnabled() => m_nview.IsValid() && m_nview.GetZDO().GetBool(KEnabled, false);
    public void SetEnabled(bool enabled) => m_nview.GetZDO().Set(KEnabled, enabled);
    public void AddPermitted(long playerID) => permitted.Add(playerID);

    public bool IsInside(Vector3 point, float radius)
    {
        Vector3 d = point - transform.position;
        return Math.Sqrt(d.x * d.x + d.z * d.z) < m_radius + radius;
    }

    private bool HaveLocalAccess()
    {
        long me = Player.m_localPlayer ? Player.m_localPlayer.GetPlayerID() : 0L;
        return GetComponent<Piece>().GetCreator() == me || permitted.Contains(me);
    }

    // False where an enabled ward covers the point and the local player has no access there.
    public static bool CheckAccess(Vector3 point, float radius = 0f, bool flash = true, bool wardCheck = false) =>
        !m_allAreas.Any(area => area && area.IsEnabled() && area.IsInside(point, radius) && !area.HaveLocalAccess());
}
