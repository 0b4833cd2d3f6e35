/*
 * A BepInEx plugin that uses Harmony patches to let the item matched by IsWisp be upgraded to
 * quality 4, adds tiered material costs, and toggles the wisp's visuals with a hotkey. ObjectDB
 * Awake and CopyOtherDB postfixes call Configure, and Update re-checks once a second in case the
 * database changes. The toggle stores a mode string in the local player's m_customData under
 * ModeKey and tells live WispController instances to re-read it. OnDestroy reverses the recipe,
 * quality and cost changes from the saved dictionaries, destroys the created components and
 * removes the patches.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BepInEx;
using BepInEx.Configuration;
using HarmonyLib;
using UnityEngine;

namespace SolreTec.WisplightControl;

[BepInPlugin(Id, "Wisplight Control", "1.0.0")]
[BepInIncompatibility("com.othermodder.wisptoggle")]
[BepInIncompatibility("thirdmodder.upgradeablewisplight")]
public sealed class Plugin : BaseUnityPlugin
{
  public const string Id = "SolreTec.WisplightControl";
  /// <summary>
  /// Key in Player.m_customData whose value is passed to WispRules.Toggle and
  /// WispRules.IsWispHidden.
  /// </summary>
  internal const string ModeKey = Id + ".VisualMode";

  internal static Plugin Instance;
  internal static ConfigEntry<KeyboardShortcut> ToggleKey;
  internal static ConfigEntry<float> BaseRadius, RadiusStep, LightRange, LightIntensity;
  /// <summary>
  /// Accessor for SE_Demister's non-public m_ballInstance, which the status-effect postfix uses to
  /// reach the spawned ball object.
  /// </summary>
  static readonly AccessTools.FieldRef<SE_Demister, GameObject> Ball = AccessTools.FieldRefAccess<SE_Demister, GameObject>("m_ballInstance");
  /// <summary>
  /// Delegate to Player.TakeInput, so the hotkey is ignored whenever the player cannot take input.
  /// </summary>
  static readonly Func<Player, bool> CanTakeInput = AccessTools.MethodDelegate<Func<Player, bool>>(AccessTools.Method(typeof(Player), "TakeInput"));
  /// <summary>
  /// These dictionaries record each object's first-seen value, guarded by ContainsKey, so repeated
  /// Configure calls never overwrite the originals that OnDestroy restores.
  /// </summary>
  readonly Dictionary<ItemDrop.ItemData.SharedData, int> originalQualities = new();
  readonly Dictionary<Piece.Requirement, int> originalCosts = new(), originalCraftCosts = new();
  /// <summary>
  /// configuredDb is set only when Configure succeeds, so a failed configuration is retried on each
  /// one-second poll.
  /// </summary>
  Harmony harmony; ObjectDB configuredDb; float nextCheck;

  void Awake()
  {
    Instance = this;
    ToggleKey = Config.Bind("Controls", "Toggle key", new KeyboardShortcut(KeyCode.F9), "Hide/show the wisp. Mist clearing stays active either way. Character glow replaces the wisp's light only while hidden. Unequip to turn everything off.");
    BaseRadius = Config.Bind("Mist clearing", "Level 1 radius", 15f, new ConfigDescription("Clearing radius in metres at quality 1. Installed vanilla value is 15m.", new AcceptableValueRange<float>(1,40)));
    RadiusStep = Config.Bind("Mist clearing", "Radius per upgrade", 5f, new ConfigDescription("Additional metres per quality level, up to quality 4.", new AcceptableValueRange<float>(0,20)));
    LightRange = Config.Bind("Lighting", "Character light radius", 10f, new ConfigDescription("Radius of the steady white character glow, only while the wisp is hidden. Visible wisps retain their normal movement and light.", new AcceptableValueRange<float>(1,25)));
    LightIntensity = Config.Bind("Lighting", "Character light brightness", 1.8f, new ConfigDescription("Steady character-glow intensity. No visible orb or flame. 0 disables its illumination.", new AcceptableValueRange<float>(0,3)));
    harmony = new(Id); harmony.PatchAll(typeof(Plugin).Assembly);
    Logger.LogInfo("Wisplight Control loaded: four quality levels, steady character light; F9 hides/shows wisp visuals; mist clearing stays on.");
  }

  void Update()
  {
    // Uses unscaled time, so polling continues while the game's time scale is zero.
    if(Time.unscaledTime >= nextCheck)
    {
        nextCheck = Time.unscaledTime + 1;
        if(ObjectDB.instance && configuredDb != ObjectDB.instance) Configure(ObjectDB.instance);
        var p = Player.m_localPlayer;
        // Raises max quality on every wisp the local player carries, covering items whose shared
        // data differs from the prefab's.
        if(p) foreach(var item in p.GetInventory().GetAllItems()) if(IsWisp(item)) AllowUpgrades(item.m_shared);
    }

    var local = Player.m_localPlayer;
    // Skips the hotkey while the inventory, a text input or the menu is open.
    if(local && ToggleKey.Value.IsDown() && CanTakeInput(local) && !InventoryGui.IsVisible() && !TextInput.IsVisible() && !Menu.IsVisible())
        ToggleVisibility(local);
  }

  internal static bool ToggleVisibility(Player player)
  {
    // Only the living, non-teleporting local player can switch modes; false tells the caller that
    // nothing changed.
    if(!player || player != Player.m_localPlayer || player.IsDead() || player.IsTeleporting()) return false;
    if(Equipped(player) == null) { player.Message(MessageHud.MessageType.Center, "Equip a Wisplight to switch modes."); return false; }

    // If no mode is stored yet, current keeps its default value, and WispRules.Toggle receives
    // that.
    player.m_customData.TryGetValue(ModeKey, out var current);
    var next = WispRules.Toggle(current);
    player.m_customData[ModeKey] = next;
    player.Message(MessageHud.MessageType.Center, WispRules.IsWispHidden(next) ? "Wisp hidden (mist clearing stays ON)" : "Wisp visible (mist clearing stays ON)");
    // Refresh zeroes each controller's poll timer, so the new mode applies on its next LateUpdate
    // instead of up to 0.2 s later.
    foreach(var controller in WispController.Live.ToArray()) if(controller.Owner == player) controller.Refresh();
    return true;
  }

  internal static bool IsWisp(ItemDrop.ItemData item) => item != null && ((item.m_dropPrefab && item.m_dropPrefab.name == "Demister") || item.m_shared.m_name == "$item_demister");

  /// <summary>
  /// Returns the highest-quality equipped wisp, or null if none is equipped.
  /// </summary>
  internal static ItemDrop.ItemData Equipped(Player player) => player.GetInventory().GetAllItems()
      .Where(i => i.m_equipped && IsWisp(i)).OrderByDescending(i => i.m_quality).FirstOrDefault();

  void AllowUpgrades(ItemDrop.ItemData.SharedData shared)
  {
    // Records the original maximum before forcing it to 4, so OnDestroy can put it back.
    if(!originalQualities.ContainsKey(shared)) originalQualities.Add(shared, shared.m_maxQuality);
    shared.m_maxQuality = 4;
  }

  /// <summary>
  /// Stops early and leaves configuredDb unchanged if the Demister prefab, its ItemDrop, a wisp
  /// recipe, or any of the tier prefabs is missing.
  /// </summary>
  internal void Configure(ObjectDB db)
  {
    var demisterPrefab = db.GetItemPrefab("Demister");
    if(!demisterPrefab) return;
    var item = demisterPrefab.GetComponent<ItemDrop>();
    if(!item) return;

    // Uses the first recipe whose product is a wisp.
    var recipe = db.m_recipes.FirstOrDefault(r => r && r.m_item && IsWisp(r.m_item.m_itemData));
    if(!recipe || !TieredUpgradeCosts.Configure(db, recipe)) return;

    AllowUpgrades(item.m_itemData.m_shared);
    foreach(var requirement in recipe.m_resources)
        if(requirement.m_resItem)
        {
            var material = requirement.m_resItem.gameObject.name;
            // Only the Wisp and Silver entries are adjusted. The tier entries added by
            // TieredUpgradeCosts reference other prefabs.
            if(material is "Wisp" or "Silver")
            {
                if(!originalCosts.ContainsKey(requirement)) originalCosts.Add(requirement, requirement.m_amountPerLevel);
                if(!originalCraftCosts.ContainsKey(requirement)) originalCraftCosts.Add(requirement, requirement.m_amount);
                // GetAmount results for these entries are replaced by the TieredUpgradeCosts
                // postfix. These raw fields are still set here and are restored by OnDestroy.
                requirement.m_amount = 1; // quality 1 keeps the original Wisp 1 + Silver 1
                requirement.m_amountPerLevel = material == "Wisp" ? 0 : 4;
            }
        }
    configuredDb = db;
    Logger.LogInfo("Wisplight upgrades enabled: 20 Wisps per upgrade; Refined Eitr, Gjall and Seeker Soldier trophy progression. Initial craft remains 1 Wisp + 1 Silver.");
  }

  void OnDestroy()
  {
    // Recipe arrays are restored first. Controllers are destroyed before the patches are removed,
    // and their OnDestroy restores the ball components they changed.
    TieredUpgradeCosts.Restore();
    foreach(var grid in WispEyeGrid.Live.ToArray()) if(grid) DestroyImmediate(grid);
    WispEyeButton.ReleaseSprites();
    foreach(var controller in WispController.Live.ToArray()) if(controller) DestroyImmediate(controller);
    foreach(var entry in originalQualities) entry.Key.m_maxQuality = entry.Value;
    foreach(var entry in originalCosts) entry.Key.m_amountPerLevel = entry.Value;
    foreach(var entry in originalCraftCosts) entry.Key.m_amount = entry.Value;
    harmony?.UnpatchSelf();
    Instance = null;
  }

  /// <summary>
  /// Configures each ObjectDB once it has awoken or copied another database.
  /// </summary>
  [HarmonyPatch(typeof(ObjectDB), "Awake")] static class DbAwakePatch { static void Postfix(ObjectDB __instance) { if(Instance) Instance.Configure(__instance); } }
  [HarmonyPatch(typeof(ObjectDB), "CopyOtherDB")] static class DbCopyPatch { static void Postfix(ObjectDB __instance) { if(Instance) Instance.Configure(__instance); } }

  [HarmonyPatch(typeof(SE_Demister), "UpdateStatusEffect")]
  static class WispEffectPatch
  {
    static void Postfix(SE_Demister __instance)
    {
        // Acts only on the local player's effect. Balls belonging to other players get their
        // controller from BallPatch.
        if(__instance.m_character is not Player player || player != Player.m_localPlayer) return;
        var ball = Ball(__instance);
        if(!ball) return;
        var controller = ball.GetComponent<WispController>();
        // Adds the controller on the first update; Owner is reassigned on every call.
        if(!controller) controller = ball.AddComponent<WispController>();
        controller.Owner = player;
    }
  }

  [HarmonyPatch(typeof(Demister), "Awake")]
  static class BallPatch
  {
    static void Postfix(Demister __instance)
    {
        var netView = __instance.GetComponentInParent<ZNetView>();
        // Gives every wisp ball a controller when it awakes, including remote players' balls, so
        // their synced mode and radius are applied locally.
        if(netView && netView.gameObject.name is "demister_ball" or "demister_ball(Clone)" && !netView.GetComponent<WispController>()) netView.gameObject.AddComponent<WispController>();
    }
  }

  /// <summary>
  /// Targets the GetTooltip overload with these six parameters; __0 is the item and __1 the quality
  /// shown.
  /// </summary>
  [HarmonyPatch(typeof(ItemDrop.ItemData), nameof(ItemDrop.ItemData.GetTooltip), typeof(ItemDrop.ItemData), typeof(int), typeof(bool), typeof(float), typeof(int), typeof(bool))]
  static class TooltipPatch
  {
    static void Postfix(ItemDrop.ItemData __0, int __1, ref string __result)
    {
      if(IsWisp(__0)) __result += "\n\n<color=orange>Wisplight Control</color>\nMist radius: " + WispRules.Radius(__1, BaseRadius.Value, RadiusStep.Value).ToString("0.#") + "m\n" + ToggleKey.Value + " or equipped slot's eye button: Hide/show wisp\nMist clearing stays on. Character glow only while wisp is hidden.";
    }
  }
}
