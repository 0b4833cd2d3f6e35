using System.Collections.Generic;
using System.Linq;
using HarmonyLib;
using UnityEngine;

namespace SolreTec.WisplightControl;

/// <summary>
/// Lives on the player's inventory grid and keeps one eye button on the slot of the equipped Wisplight.
/// </summary>
public sealed class WispEyeGrid : MonoBehaviour
{
  internal static readonly HashSet<WispEyeGrid> Live = new();
  WispEyeButton button;

  void Awake() => Live.Add(this);

  void Sync(InventoryGrid grid)
  {
    var item = Plugin.Equipped(Player.m_localPlayer);
    var slot = item == null ? null : grid.m_elements.FirstOrDefault(e => e.m_pos == item.m_gridPos)?.m_go;
    if(button && (!slot || button.transform.parent != slot.transform)) { Destroy(button.gameObject); button = null; }
    if(!slot || button) return;
    var go = new GameObject("WispEyeButton");
    go.transform.SetParent(slot.transform, false);
    button = go.AddComponent<WispEyeButton>();
  }

  void OnDestroy()
  {
    Live.Remove(this);
    if(button) Destroy(button.gameObject);
  }

  [HarmonyPatch(typeof(InventoryGrid), nameof(InventoryGrid.UpdateInventory))]
  static class GridPatch
  {
    static void Postfix(InventoryGrid __instance, Inventory __0)
    {
      // Only the player's own grid, not a container's, gets the button.
      if(!Plugin.Instance || !Player.m_localPlayer || __0 != Player.m_localPlayer.GetInventory()) return;
      var grid = __instance.GetComponent<WispEyeGrid>();
      if(!grid) grid = __instance.gameObject.AddComponent<WispEyeGrid>();
      grid.Sync(__instance);
    }
  }
}
