/*
 * Adds three requirement entries to the wisp recipe, for the Eitr, TrophyGjall and
 * TrophySeekerBrute prefabs, each with zero base amounts. A GetAmount postfix then replaces the
 * amount for these entries and for the recipe's Wisp and Silver entries with
 * WispRules.MaterialCost, keyed by prefab name and level. The original array is kept for Restore.
 */
using System.Collections.Generic;
using System.Linq;
using HarmonyLib;
using UnityEngine;

namespace SolreTec.WisplightControl;

static class TieredUpgradeCosts
{
  static readonly Dictionary<Recipe, Piece.Requirement[]> Originals = new();
  static readonly Dictionary<Piece.Requirement, string> Owned = new();

  internal static bool Configure(ObjectDB db, Recipe recipe)
  {
    // Calling this again for an already-extended recipe succeeds without adding duplicate entries.
    if(Originals.ContainsKey(recipe)) return true;
    var prefabs = new List<ItemDrop>();
    foreach(var name in new[]{"Eitr", "TrophyGjall", "TrophySeekerBrute"})
    {
        var prefab = db.GetItemPrefab(name); var item = prefab ? prefab.GetComponent<ItemDrop>() : null;
        // A missing prefab aborts before the recipe is touched.
        if(!item) return false;
        prefabs.Add(item);
    }

    var resources = new List<Piece.Requirement>(recipe.m_resources);
    // The original array reference is stored, and the recipe receives a new array, so the stored
    // one stays unmodified.
    Originals.Add(recipe, recipe.m_resources);
    foreach(var requirement in resources) if(requirement.m_resItem) if(requirement.m_resItem.name is "Wisp" or "Silver") Owned[requirement] = requirement.m_resItem.name;
    foreach(var item in prefabs)
    {
      // Zero amounts and no recovery on these entries, so only the postfix gives them a cost.
      var requirement = new Piece.Requirement { m_resItem = item, m_amount = 0, m_amountPerLevel = 0, m_recover = false };
      resources.Add(requirement);
      Owned.Add(requirement, item.name);
    }
    recipe.m_resources = resources.ToArray();
    return true;
  }

  internal static void Restore()
  {
    // Skips recipes that have since been destroyed.
    foreach(var entry in Originals) if(entry.Key) entry.Key.m_resources = entry.Value;
    Originals.Clear(); Owned.Clear();
  }

  [HarmonyPatch(typeof(Piece.Requirement), nameof(Piece.Requirement.GetAmount))]
  static class AmountPatch
  {
    /// <summary>
    /// __0 is the level argument passed to GetAmount.
    /// </summary>
    static void Postfix(Piece.Requirement __instance, int __0, ref int __result)
    { if(Owned.TryGetValue(__instance, out var name)) __result = WispRules.MaterialCost(name, __0); }
  }
}
