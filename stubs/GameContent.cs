// Stand-in for the game's content that the plug-in looks for: the item prefabs, the Wisplight recipe and the local player.
using System.Linq;
using UnityEngine;

public static class GameContent
{
  /// <summary>The game's ObjectDB, waking with its content less the prefabs named.</summary>
  public static ObjectDB Db(params string[] without)
  {
    var go = new GameObject("ObjectDB"); go.SetActive(false);
    var db = go.AddComponent<ObjectDB>();
    foreach(var name in new[]{"Demister", "Wisp", "Silver", "Eitr", "TrophyGjall", "TrophySeekerBrute"}.Except(without))
    {
      var drop = new GameObject(name).AddComponent<ItemDrop>();
      drop.m_itemData.m_dropPrefab = drop.gameObject; drop.m_itemData.m_shared.m_name = "$item_" + name.ToLower();
      db.m_items.Add(drop.gameObject);
    }
    ItemDrop Item(string name) => db.GetItemPrefab(name).GetComponent<ItemDrop>();
    Item("Demister").m_itemData.m_shared.m_equipStatusEffect = new SE_Demister();
    db.m_recipes.Add(new Recipe { m_item = Item("Demister"), m_resources = new[]{ new Piece.Requirement { m_resItem = Item("Wisp") }, new Piece.Requirement { m_resItem = Item("Silver") } } });
    go.SetActive(true);
    return db;
  }

  public static Player LocalPlayer()
  {
    new GameObject("ZNetScene").AddComponent<ZNetScene>(); new GameObject("InventoryGui").AddComponent<InventoryGui>();
    var go = new GameObject("Player"); go.AddComponent<ZNetView>();
    return Player.m_localPlayer = go.AddComponent<Player>();
  }

  /// <summary>A copy of the prefab's item, sharing its SharedData, put in the player's inventory.</summary>
  public static ItemDrop.ItemData Give(Player player, string prefab, int quality)
  {
    var item = ObjectDB.instance.GetItemPrefab(prefab).GetComponent<ItemDrop>().m_itemData.Clone();
    item.m_quality = quality; player.GetInventory().AddItem(item);
    return item;
  }
}
