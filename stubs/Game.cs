// Stand-in for the game, which can't be had here: plain working parts of the game's classes that
// the mod, the example and the tests call. The world runs on this one machine, which owns every
// object, and its clock is whatever the host sets.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using Jotunn.Entities;
using Jotunn.Managers;
using UnityEngine;
using Object = UnityEngine.Object;

public interface IPlaced
{
    void OnPlaced();
}

public static class StringExtensionMethods
{
    /// <summary>
    /// FNV-1a, so the same text gives the same hash on every run.
    /// </summary>
    public static int GetStableHashCode(this string text)
    {
        uint hash = 2166136261;
        foreach (char c in text)
        {
            hash = (hash ^ c) * 16777619;
        }

        return (int)hash;
    }
}

public static class ZDOVars
{
    public static readonly int s_picked = "picked".GetStableHashCode();
    public static readonly int s_pickedTime = "picked_time".GetStableHashCode();
    public static readonly int s_plantTime = "plantTime".GetStableHashCode();
}

/// <summary>
/// An object's saved values, by key hash.
/// </summary>
public class ZDO
{
    private static long s_lastId;

    public readonly long m_uid = ++s_lastId;

    private readonly Dictionary<int, object> m_values = new Dictionary<int, object>();

    public int GetInt(int hash, int defaultValue = 0) => Get(hash, defaultValue);

    public long GetLong(int hash, long defaultValue = 0L) => Get(hash, defaultValue);

    public bool GetBool(int hash, bool defaultValue = false) => Get(hash, defaultValue);

    public void Set(int hash, int value, bool okForNotOwner = false) => m_values[hash] = value;

    public void Set(int hash, long value) => m_values[hash] = value;

    public void Set(int hash, bool value) => m_values[hash] = value;

    private T Get<T>(int hash, T defaultValue)
    {
        return m_values.TryGetValue(hash, out object value) && value is T typed ? typed : defaultValue;
    }

    /// <summary>
    /// Stamps the plant time with the clock unless the object already has one.
    /// </summary>
    internal void StampPlantTime()
    {
        if (GetLong(ZDOVars.s_plantTime) == 0L)
        {
            Set(ZDOVars.s_plantTime, ZNet.instance.GetTime().Ticks);
        }
    }

    internal double SecondsSincePlanted()
    {
        return (ZNet.instance.GetTime() - new DateTime(GetLong(ZDOVars.s_plantTime))).TotalSeconds;
    }
}

public class ZNetView : MonoBehaviour
{
    internal ZDO m_zdo;

    private void Awake()
    {
        m_zdo = new ZDO();
    }

    public bool IsValid() => m_zdo != null;

    public ZDO GetZDO() => m_zdo;

    // This machine owns every object, so ownership is never anyone else's.
    public bool IsOwner() => true;

    public void ClaimOwnership()
    {
    }
}

public class ZNet : MonoBehaviour
{
    public static ZNet instance;

    private DateTime m_time;

    private void Awake()
    {
        instance = this;
    }

    public DateTime GetTime() => m_time;

    /// <summary>
    /// Stand-in only: the host sets the game clock.
    /// </summary>
    public void SetTime(DateTime time)
    {
        m_time = time;
    }
}

public class ZNetScene : MonoBehaviour
{
    public static ZNetScene instance;

    public readonly List<GameObject> m_prefabs = new List<GameObject>();

    /// <summary>
    /// Makes the few vanilla prefabs that the mod names, then lets Jotunn announce them.
    /// </summary>
    private void Awake()
    {
        instance = this;
        // A blank placeholder icon for the bone fragments.
        Texture2D blank = new Texture2D(8, 8, TextureFormat.ARGB32, false);
        blank.SetPixels(Enumerable.Repeat(Color.white, 64).ToArray());
        ItemDrop bones = Prefab("BoneFragments").AddComponent<ItemDrop>();
        bones.m_itemData.m_shared.m_name = "Bone fragments";
        bones.m_itemData.m_shared.m_icons = new[] { Sprite.Create(blank, new Rect(0, 0, 8, 8), new Vector2(0.5f, 0.5f), 100f) };
        Prefab("piece_workbench");
        Prefab("vfx_Place_replant");
        Prefab("_CultivatorPieceTable").AddComponent<PieceTable>();
        PrefabManager.Instance.RaiseVanillaPrefabsAvailable();
    }

    private GameObject Prefab(string name)
    {
        GameObject prefab = new GameObject(name, false);
        m_prefabs.Add(prefab);
        return prefab;
    }

    public GameObject GetPrefab(string name) => m_prefabs.FirstOrDefault(p => p.name == name);

    public void Destroy(GameObject go)
    {
        ZNetView netView = go.GetComponent<ZNetView>();
        if (netView != null)
        {
            netView.m_zdo = null;
        }

        Object.Destroy(go);
    }
}

public static class Utils
{
    public static string GetPrefabName(GameObject gameObject) => gameObject.name.Replace("(Clone)", "");
}

public class Skills
{
    public enum SkillType
    {
        Farming
    }

    public class SkillDef
    {
        public SkillType m_skill;
    }

    public class Skill
    {
        public SkillDef m_info;
        public float m_level;
        public float m_accumulator;

        /// <summary>
        /// Each level takes as many actions as the level it leads to.
        /// </summary>
        private float NextLevelRequirement() => m_level + 1f;

        public float GetLevelPercentage() => m_accumulator / NextLevelRequirement();

        internal void Raise(float factor)
        {
            m_accumulator += factor;
            while (m_level < 100f && m_accumulator >= NextLevelRequirement())
            {
                m_accumulator -= NextLevelRequirement();
                m_level++;
            }
        }
    }

    private readonly List<Skill> m_skills = new List<Skill> { new Skill { m_info = new SkillDef { m_skill = SkillType.Farming } } };

    public List<Skill> GetSkillList() => m_skills;

    internal Skill Get(SkillType type) => m_skills.First(s => s.m_info.m_skill == type);
}

/// <summary>
/// Items by name. Each different item takes one slot, however many of it there are.
/// </summary>
public class Inventory
{
    public int m_slots = 32;

    private readonly Dictionary<string, int> m_items = new Dictionary<string, int>();

    public bool AddItem(GameObject prefab, int amount)
    {
        string name = prefab.GetComponent<ItemDrop>().m_itemData.m_shared.m_name;
        if (!m_items.ContainsKey(name) && m_items.Count >= m_slots)
        {
            return false;
        }

        m_items[name] = CountItems(name) + amount;
        return true;
    }

    public int CountItems(string name) => m_items.TryGetValue(name, out int count) ? count : 0;

    public void RemoveItem(string name, int amount)
    {
        m_items[name] = CountItems(name) - amount;
        if (m_items[name] <= 0)
        {
            m_items.Remove(name);
        }
    }
}

public class ItemDrop : MonoBehaviour
{
    public class ItemData
    {
        public SharedData m_shared = new SharedData();
    }

    public class SharedData
    {
        public string m_name;
        public Sprite[] m_icons;
    }

    public ItemData m_itemData = new ItemData();

    // A copy gets data of its own, so that renaming it leaves the original as it was.
    internal override Component Clone()
    {
        ItemDrop copy = (ItemDrop)base.Clone();
        copy.m_itemData = new ItemData { m_shared = new SharedData { m_name = m_itemData.m_shared.m_name, m_icons = m_itemData.m_shared.m_icons } };
        return copy;
    }
}

public class Piece : MonoBehaviour
{
    public class Requirement
    {
        public ItemDrop m_resItem;
        public int m_amount;
    }

    public string m_name;
    public Sprite m_icon;
    public Requirement[] m_resources = new Requirement[0];
}

public class PieceTable : MonoBehaviour
{
    public List<GameObject> m_pieces = new List<GameObject>();
}

public class Player : MonoBehaviour
{
    public static Player m_localPlayer;

    /// <summary>
    /// The pieces of the building tool in hand; null when none is out.
    /// </summary>
    public PieceTable m_buildPieces;

    private readonly Skills m_skills = new Skills();

    private readonly Inventory m_inventory = new Inventory();

    private Piece m_selectedPiece;

    private void Awake()
    {
        m_localPlayer = this;
    }

    public Skills GetSkills() => m_skills;

    public Inventory GetInventory() => m_inventory;

    public float GetSkillFactor(Skills.SkillType skill) => m_skills.Get(skill).m_level / 100f;

    public void RaiseSkill(Skills.SkillType skill, float value = 1f) => m_skills.Get(skill).Raise(value);

    public bool InPlaceMode() => m_buildPieces != null;

    public void SetSelectedPiece(Piece piece)
    {
        m_selectedPiece = piece;
    }

    public Piece GetSelectedPiece() => m_selectedPiece;

    /// <summary>
    /// Pays the piece's costs from the inventory, builds it, and tells it that it was placed.
    /// </summary>
    public bool PlacePiece(Piece piece, Vector3 position)
    {
        if (piece.m_resources.Any(r => m_inventory.CountItems(r.m_resItem.m_itemData.m_shared.m_name) < r.m_amount))
        {
            return false;
        }

        foreach (Piece.Requirement requirement in piece.m_resources)
        {
            m_inventory.RemoveItem(requirement.m_resItem.m_itemData.m_shared.m_name, requirement.m_amount);
        }

        Object.Instantiate(piece.gameObject, position, Quaternion.identity).GetComponent<IPlaced>()?.OnPlaced();
        return true;
    }
}

public class Plant : MonoBehaviour
{
    public enum Status
    {
        Healthy,
        NoSun
    }

    public string m_name = "Sapling";
    public float m_growTime = 4000f;
    public float m_growTimeMax = 5000f;
    public Status m_status;

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void Awake()
    {
        GetComponent<ZNetView>().GetZDO().StampPlantTime();
    }

    public Status GetStatus() => m_status;

    /// <summary>
    /// Half way between the shortest and the longest grow time.
    /// </summary>
    private float GetGrowTime() => Mathf.Lerp(m_growTime, m_growTimeMax, 0.5f);

    /// <summary>
    /// A healthy plant that has stood for its grow time grows, and the sapling leaves the world.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void SUpdate()
    {
        if (m_status == Status.Healthy && GetComponent<ZNetView>().GetZDO().SecondsSincePlanted() >= GetGrowTime())
        {
            Jotunn.Logger.LogInfo(m_name + " has grown.");
            ZNetScene.instance.Destroy(gameObject);
        }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public string GetHoverText() => Localization.instance.Localize(m_name) + " (" + m_status + ")";
}

public class Pickable : MonoBehaviour
{
    public string m_name = "Bush";
    public float m_respawnTimeMinutes;

    private long m_pickedTime;

    private ZDO Data => GetComponent<ZNetView>().GetZDO();

    /// <summary>
    /// Stand-in only: picks it now, by the game clock.
    /// </summary>
    public void Pick()
    {
        m_pickedTime = ZNet.instance.GetTime().Ticks;
        Data.Set(ZDOVars.s_picked, true);
        Data.Set(ZDOVars.s_pickedTime, m_pickedTime);
    }

    /// <summary>
    /// Regrows once its respawn time has passed since the pick time.
    /// </summary>
    private void Update()
    {
        if (m_respawnTimeMinutes > 0f && Data.GetBool(ZDOVars.s_picked) &&
            (ZNet.instance.GetTime() - new DateTime(m_pickedTime)).TotalMinutes >= m_respawnTimeMinutes)
        {
            Data.Set(ZDOVars.s_picked, false);
        }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public string GetHoverText() => Data.GetBool(ZDOVars.s_picked) ? "" : Localization.instance.Localize(GetHoverName());

    public string GetHoverName() => m_name;
}

public class Vine : MonoBehaviour
{
    public float m_growTime = 3600f;

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void Awake()
    {
        GetComponent<ZNetView>().GetZDO().StampPlantTime();
    }

    /// <summary>
    /// A vine spreads until it has stood for its grow time.
    /// </summary>
    public bool IsDoneGrowing => GetComponent<ZNetView>().GetZDO().SecondsSincePlanted() >= m_growTime;
}

public class DamageText : MonoBehaviour
{
    public enum TextType
    {
        Normal,
        Bonus
    }

    public static DamageText instance;

    /// <summary>
    /// Stand-in only: every text shown, oldest first.
    /// </summary>
    public readonly List<string> m_texts = new List<string>();

    private void Awake()
    {
        instance = this;
    }

    public void ShowText(TextType type, Vector3 pos, string text, bool mySelf = false)
    {
        string line = string.Format("{0} at ({1:0.##}, {2:0.##}, {3:0.##}): {4}", type, pos.x, pos.y, pos.z, text);
        m_texts.Add(line);
        Console.WriteLine("[Floating text] " + line);
    }
}

public class Localization
{
    public static Localization instance { get; } = new Localization();

    private readonly Dictionary<string, string> m_words = new Dictionary<string, string>();

    internal void AddWord(string key, string value)
    {
        m_words[key] = value;
    }

    /// <summary>
    /// Replaces each $token that has a word; any other stays as it is.
    /// </summary>
    public string Localize(string text)
    {
        return Regex.Replace(text, @"\$(\w+)", m => m_words.TryGetValue(m.Groups[1].Value, out string word) ? word : m.Value);
    }
}

public class Terminal
{
    public void AddString(string text)
    {
        Console.WriteLine(text);
    }

    /// <summary>
    /// Runs the registered command named by the first word, with the other words as its arguments.
    /// </summary>
    public bool TryRunCommand(string text)
    {
        string[] words = text.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        ConsoleCommand command = CommandManager.Instance.m_commands.FirstOrDefault(c => words.Length > 0 && c.Name == words[0]);
        if (command == null)
        {
            AddString("Unknown command: " + text);
            return false;
        }

        command.Run(words.Skip(1).ToArray(), this);
        return true;
    }
}
