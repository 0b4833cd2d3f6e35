// Stand-in for the game's own classes that the plug-in names, each doing the part that the plug-in relies on.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using UnityEngine;

public class ObjectDB : MonoBehaviour
{
  public static ObjectDB instance;
  public List<GameObject> m_items = new();
  public List<Recipe> m_recipes = new();
  void Awake() => instance = this;
  [MethodImpl(MethodImplOptions.NoInlining)] public void CopyOtherDB(ObjectDB other) { m_items = new(other.m_items); m_recipes = new(other.m_recipes); }
  public GameObject GetItemPrefab(string name) => m_items.FirstOrDefault(i => i.name == name);
}

public class Recipe : ScriptableObject { public ItemDrop m_item; public Piece.Requirement[] m_resources; }

public class Piece : MonoBehaviour
{
  public class Requirement
  {
    public ItemDrop m_resItem;
    public int m_amount = 1, m_amountPerLevel = 1;
    public bool m_recover = true;
    [MethodImpl(MethodImplOptions.NoInlining)] public int GetAmount(int qualityLevel) => qualityLevel <= 1 ? m_amount : (qualityLevel - 1) * m_amountPerLevel;
  }
}

public class ItemDrop : MonoBehaviour
{
  public ItemData m_itemData = new();
  public class ItemData
  {
    public SharedData m_shared = new();
    public GameObject m_dropPrefab;
    public int m_quality = 1;
    public bool m_equipped;
    public Vector2i m_gridPos;
    public ItemData Clone() => (ItemData)MemberwiseClone();
    /// <summary>
    /// Unlike the game's tooltip, this stub gives only the name and the quality passed in.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)] public static string GetTooltip(ItemData item, int qualityLevel, bool crafting, float worldLevel, int stackOverride, bool hideTitle) => $"{item.m_shared.m_name}\nQuality: {qualityLevel}";
    public class SharedData { public string m_name; public int m_maxQuality = 1; public StatusEffect m_equipStatusEffect; }
  }
}

public record struct Vector2i(int x, int y);

public class StatusEffect : ScriptableObject
{
  public Character m_character;
  public virtual void UpdateStatusEffect(float dt) { }
  public virtual void Stop() { }
  internal StatusEffect Clone(Character character) { var effect = (StatusEffect)MemberwiseClone(); effect.m_character = character; return effect; }
}

public class SE_Demister : StatusEffect
{
  GameObject m_ballInstance;
  public override void UpdateStatusEffect(float dt) { if(!m_ballInstance) m_ballInstance = Ball(new ZDO(), true); }
  public override void Stop() => Destroy(m_ballInstance);
  /// <summary>The wisp ball; one that doesn't own its ZDO is that ball as another client sees it. The Demister comes last so its Awake sees the rest.</summary>
  public static GameObject Ball(ZDO zdo, bool owner)
  {
    var ball = new GameObject("demister_ball(Clone)"); var view = ball.AddComponent<ZNetView>(); view.m_zdo = zdo; view.m_owner = owner;
    foreach(var type in new[]{typeof(Light), typeof(LightFlicker), typeof(LightLod), typeof(ParticleSystemForceField), typeof(Renderer), typeof(AudioSource), typeof(Demister)})
    {
      var child = new GameObject(type.Name); child.transform.SetParent(ball.transform, false);
      if(child.AddComponent(type) is ParticleSystemForceField field) field.endRange = 15;
    }
    return ball;
  }
}

public class Demister : MonoBehaviour { void Awake() { } }
public class LightFlicker : MonoBehaviour { }
public class LightLod : MonoBehaviour { }
public class Character : MonoBehaviour { }
public class MessageHud { public enum MessageType { TopLeft = 1, Center = 2 } }

public class Player : Character
{
  public static Player m_localPlayer;
  public Dictionary<string, string> m_customData = new();
  public bool m_takeInput = true, m_dead, m_teleporting;
  readonly Inventory inventory = new();
  readonly Dictionary<StatusEffect, StatusEffect> effects = new();
  bool TakeInput() => m_takeInput;
  public Inventory GetInventory() => inventory;
  public bool IsDead() => m_dead;
  public bool IsTeleporting() => m_teleporting;
  public ZDOID GetZDOID() => GetComponent<ZNetView>().GetZDO().m_uid;
  public Vector3 GetCenterPoint() => transform.position + Vector3.up;
  /// <summary>
  /// The game shows this on the HUD; the stub only writes it to the console, which is what the
  /// tests read.
  /// </summary>
  public void Message(MessageHud.MessageType type, string msg) => Console.WriteLine(msg);
  public void EquipItem(ItemDrop.ItemData item)
  {
    item.m_equipped = true; var effect = item.m_shared.m_equipStatusEffect;
    if(effect && !effects.ContainsKey(effect)) effects[effect] = effect.Clone(this);
  }
  /// <summary>The effect goes once no equipped item gives it.</summary>
  public void UnequipItem(ItemDrop.ItemData item)
  {
    item.m_equipped = false; var effect = item.m_shared.m_equipStatusEffect;
    if(effect && effects.TryGetValue(effect, out var running) && !inventory.GetAllItems().Any(i => i.m_equipped && i.m_shared.m_equipStatusEffect == effect)) { running.Stop(); effects.Remove(effect); }
  }
  void Update() { foreach(var effect in effects.Values.ToArray()) effect.UpdateStatusEffect(.05f); }
}

public class Inventory
{
  readonly List<ItemDrop.ItemData> items = new();
  public int m_width = 8, m_height = 4;
  public List<ItemDrop.ItemData> GetAllItems() => items;
  /// <summary>
  /// Unlike the game's inventory, this stub never stacks items or looks for a free cell; it places
  /// each item at the cell numbered by the item count, filling rows of m_width.
  /// </summary>
  public void AddItem(ItemDrop.ItemData item) { item.m_gridPos = new(items.Count % m_width, items.Count / m_width); items.Add(item); }
}

public class InventoryGui : MonoBehaviour
{
  public static InventoryGui instance;
  public InventoryGrid m_playerGrid;
  public bool m_open;
  void Awake() { instance = this; m_playerGrid = new GameObject("PlayerGrid").AddComponent<InventoryGrid>(); m_playerGrid.transform.SetParent(transform); }
  public static bool IsVisible() => instance && instance.m_open;
  void Update() { if(m_open && Player.m_localPlayer) m_playerGrid.UpdateInventory(Player.m_localPlayer.GetInventory()); }
}

public class InventoryGrid : MonoBehaviour
{
  public List<Element> m_elements = new();
  public class Element { public Vector2i m_pos; public GameObject m_go; }
  /// <summary>Slots are made on the first refresh, one for each cell of the inventory.</summary>
  [MethodImpl(MethodImplOptions.NoInlining)] public void UpdateInventory(Inventory inventory)
  {
    // Unlike the game's grid, this stub builds the slots once and ignores later changes to the
    // inventory's size or contents.
    if(m_elements.Count == 0) for(int i = 0; i < inventory.m_width * inventory.m_height; i++)
    {
      var slot = new GameObject("slot"); slot.transform.SetParent(transform);
      m_elements.Add(new Element { m_pos = new(i % inventory.m_width, i / inventory.m_width), m_go = slot });
    }
  }
}

public static class TextInput { public static bool visible; public static bool IsVisible() => visible; }
public static class Menu { public static bool visible; public static bool IsVisible() => visible; }

public class ZNetView : MonoBehaviour
{
  public ZDO m_zdo = new();
  public bool m_owner = true;
  public ZDO GetZDO() => m_zdo;
  public bool IsValid() => m_zdo != null;
  public bool IsOwner() => m_owner;
}

public class ZNetScene : MonoBehaviour
{
  public static ZNetScene instance;
  void Awake() => instance = this;
  public GameObject FindInstance(ZDOID id) => FindObjectsOfType<ZNetView>().FirstOrDefault(v => v.GetZDO()?.m_uid == id)?.gameObject;
}

/// <summary>A networked object's values by key; an unset key gives the caller's default.</summary>
public class ZDO
{
  static long next;
  public readonly ZDOID m_uid = new(++next);
  readonly Dictionary<string, object> values = new();
  T Get<T>(string key, T value) => values.TryGetValue(key, out var v) ? (T)v : value;
  public int GetInt(string key, int value = 0) => Get(key, value);
  public bool GetBool(string key, bool value = false) => Get(key, value);
  public float GetFloat(string key, float value = 0) => Get(key, value);
  public ZDOID GetZDOID(string key) => Get(key, default(ZDOID));
  public void Set(string key, object value) => values[key] = value;
}

public record struct ZDOID(long id);
