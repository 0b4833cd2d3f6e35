/*
 * Integration tests that load the plug-in into the stub host and play it as a player would. Each
 * test gets a new instance whose constructor sends console output to a StringWriter, so the tests
 * can assert on log lines. Dispose destroys every object and deletes the settings file. Parallel
 * runs are disabled because the tests share static state: Console.Out, the stub's component list,
 * the static instances and the plug-in's static config entries. Load writes the optional settings
 * first, because adding Plugin runs its Awake at once in the stub.
 */
using System;
using System.IO;
using System.Linq;
using HarmonyLib;
using SolreTec.WisplightControl;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using Object = UnityEngine.Object;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SolreTec.WisplightControl.Tests;

/// <summary>
/// Each test loads the plug-in as BepInEx does into the stand-in host, with the game's content, and plays it as a player would.
/// </summary>
public sealed class JobTests : IDisposable
{
  /// <summary>
  /// Relative to the working directory. The first test expects F8 to be read from this file, so
  /// this is the path the plug-in reads.
  /// </summary>
  const string SettingsFile = "BepInEx/config/SolreTec.WisplightControl.cfg";
  readonly StringWriter output = new();
  Plugin plugin; ObjectDB db; Player player;

  /// <summary>
  /// A test sets these static flags as blockers, so they are reset for every test.
  /// </summary>
  public JobTests() { Console.SetOut(output); TextInput.visible = Menu.visible = false; }
  /// <summary>
  /// Deleting the file keeps settings from one test out of the defaults of the next.
  /// </summary>
  public void Dispose() { Host.Reset(); if(File.Exists(SettingsFile)) File.Delete(SettingsFile); }

  void Load(string settings = null)
  {
    if(settings != null) { Directory.CreateDirectory("BepInEx/config"); File.WriteAllText(SettingsFile, settings); }
    plugin = new GameObject("BepInEx_Manager").AddComponent<Plugin>();
    db = GameContent.Db(); player = GameContent.LocalPlayer();
  }
  /// <summary>
  /// Five frames let the player's Update run the equip effect, which spawns the ball on its first
  /// update.
  /// </summary>
  ItemDrop.ItemData Equip(int quality) { var item = GameContent.Give(player, "Demister", quality); player.EquipItem(item); Host.Frame(5); return item; }
  /// <summary>
  /// F9 is the default key, as the tooltip test expects; Press holds it down for one frame only,
  /// and the extra frames let the result show.
  /// </summary>
  void Toggle() { Host.Press(KeyCode.F9); Host.Frame(5); }
  /// <summary>
  /// Single also checks that exactly one ball exists; equipping a second item with the same effect
  /// does not start another.
  /// </summary>
  static T One<T>() where T : Component => Object.FindObjectsOfType<T>().Single(c => c.name != "OCT_WisplightCharacterGlow");
  static Light Glow() => Object.FindObjectsOfType<Light>().SingleOrDefault(l => l.name == "OCT_WisplightCharacterGlow");
  /// <summary>
  /// The audio entry is the negated mute flag, so all true means fully shown and all false means
  /// fully hidden.
  /// </summary>
  static bool[] Visuals() => new[]{One<Light>().enabled, One<LightFlicker>().enabled, One<LightLod>().enabled, One<Renderer>().enabled, !One<AudioSource>().mute};
  static int[] Costs(Recipe recipe, int quality) => recipe.m_resources.Select(r => r.GetAmount(quality)).ToArray();

  [Fact]
  public void LoadingReadsSettingsAppliesPatchesAndLogs()
  {
    // The radius of 99 is expected to clamp to 40. The other values asserted on the next line are
    // not in the file, so they are the defaults.
    Load("[Controls]\nToggle key = F8\n\n[Mist clearing]\n# clamped to 40\nLevel 1 radius = 99\n");
    Assert.Equal((KeyCode.F8, 40f, 5f, 10f, 1.8f), (Plugin.ToggleKey.Value.MainKey, Plugin.BaseRadius.Value, Plugin.RadiusStep.Value, Plugin.LightRange.Value, Plugin.LightIntensity.Value));
    Assert.Equal(7, Harmony.GetAllPatchedMethods().Count(m => Harmony.GetPatchInfo(m).Owners.Contains(Plugin.Id)));
    Assert.Contains("Wisplight Control loaded", output.ToString());
  }

  [Fact]
  public void UpgradesReachQualityFourWithTieredCosts()
  {
    // Built before loading, then copied into a new ObjectDB. CopyOtherDB copies the lists but
    // shares the prefab objects, so a change made through the copy shows on this one.
    var unpatched = GameContent.Db();
    Load();
    var recipe = db.m_recipes[0];
    Assert.Equal(4, db.GetItemPrefab("Demister").GetComponent<ItemDrop>().m_itemData.m_shared.m_maxQuality);
    // The first resource stays at 20 for qualities 2 to 4, which the stub's (quality - 1) ×
    // per-level formula cannot give, so these amounts come from the loaded plug-in. Each upgrade
    // also needs exactly one of the three tier items.
    Assert.Equal(new[]{new[]{1, 1, 0, 0, 0}, new[]{20, 4, 10, 0, 0}, new[]{20, 8, 0, 1, 0}, new[]{20, 12, 0, 0, 1}}, new[]{1, 2, 3, 4}.Select(q => Costs(recipe, q)));
    new GameObject("copy").AddComponent<ObjectDB>().CopyOtherDB(unpatched);
    Assert.Equal(4, unpatched.GetItemPrefab("Demister").GetComponent<ItemDrop>().m_itemData.m_shared.m_maxQuality);
    var carried = new ItemDrop.ItemData { m_shared = new() { m_name = "$item_demister" } };
    // This item has only the Demister name and no prefab. The test waits 21 frames (just over one
    // second of stub time) before checking that the item is raised too.
    player.GetInventory().AddItem(carried); Host.Frame(21);
    Assert.Equal(4, carried.m_shared.m_maxQuality);
  }

  [Fact]
  public void DbLackingATierPrefabIsLeftUntilThePrefabComes()
  {
    Load();
    // A database that lacks this prefab, per the test name: its recipe keeps two resources and
    // quality 1 until the prefab is added.
    var partial = GameContent.Db("TrophyGjall");
    Host.Frame(21);
    Assert.Equal(2, partial.m_recipes[0].m_resources.Length);
    Assert.Equal(1, partial.GetItemPrefab("Demister").GetComponent<ItemDrop>().m_itemData.m_shared.m_maxQuality);
    partial.m_items.Add(db.GetItemPrefab("TrophyGjall")); Host.Frame(21);
    Assert.Equal(new[]{20, 8, 0, 1, 0}, Costs(partial.m_recipes[0], 3));
  }

  [Fact]
  public void TooltipShowsRadiusForQualityDrawnAndKey()
  {
    Load();
    var tip = ItemDrop.ItemData.GetTooltip(GameContent.Give(player, "Demister", 1), 3, false, 1, -1, false);
    // Quality 3 is drawn from an item of quality 1. 25 m is 15 + (3 - 1) × 5, the same result as
    // WispRules.Radius(3, 15, 5).
    Assert.Contains("Mist radius: 25m\nF9 or equipped slot's eye button", tip);
    // A tooltip for any other item is expected to stay unchanged.
    Assert.Equal("$item_silver\nQuality: 1", ItemDrop.ItemData.GetTooltip(GameContent.Give(player, "Silver", 1), 1, false, 1, -1, false));
  }

  [Fact]
  public void HighestEquippedQualitySetsMistRadiusInBothModes()
  {
    Load(); Plugin.BaseRadius.Value = 20;
    Equip(3); Equip(2);
    // The highest equipped quality wins: 20 + (3 - 1) × 5 = 30.
    Assert.Equal(30f, One<ParticleSystemForceField>().endRange);
    Toggle();
    // Showing the wisp leaves mist clearing working: the force field and Demister stay enabled.
    Assert.True(One<ParticleSystemForceField>().enabled && One<Demister>().enabled && One<Renderer>().enabled);
  }

  [Fact]
  public void ToggleKeyHidesAndShowsTheWispUnlessBlocked()
  {
    Load(); Equip(1);
    // A new wisp starts hidden.
    Assert.All(Visuals(), Assert.False);
    Toggle();
    Assert.Contains("Wisp visible (mist clearing stays ON)", output.ToString());
    Assert.All(Visuals(), Assert.True);
    foreach(var block in new Action<bool>[]{ b => InventoryGui.instance.m_open = b, b => TextInput.visible = b, b => Menu.visible = b, b => player.m_takeInput = !b, b => player.m_dead = b, b => player.m_teleporting = b })
    { block(true); Toggle(); block(false); Assert.True(One<Renderer>().enabled); }
    player.UnequipItem(player.GetInventory().GetAllItems()[0]); Toggle();
    Assert.EndsWith("Equip a Wisplight to switch modes.\n", output.ToString());
  }

  [Fact]
  public void CharacterGlowsOnlyWhileHidden()
  {
    Load(); player.transform.position = new Vector3(1, 2, 3); Equip(1);
    var glow = Glow();
    // The glow sits at the player's center point, (1, 2, 3) + up = (1, 3, 3).
    Assert.Equal((true, LightType.Point, Color.white, 10f, 1.8f, new Vector3(1, 3, 3)), (glow.enabled, glow.type, glow.color, glow.range, glow.intensity, glow.transform.position));
    Plugin.LightRange.Value = 4; Host.Frame(5);
    Assert.Equal(4f, glow.range);
    Plugin.LightIntensity.Value = 0; Host.Frame(5);
    // A brightness of 0 turns the glow off, and raising it back does not turn the glow on while
    // the wisp is visible.
    Assert.False(glow.enabled);
    Plugin.LightIntensity.Value = 1; Toggle();
    Assert.False(glow.enabled);
  }

  [Fact]
  public void EyeButtonOnEquippedSlotSwitchesAndUnloads()
  {
    Load(); GameContent.Give(player, "Demister", 1); var item = Equip(2);
    InventoryGui.instance.m_open = true; Host.Frame(2);
    var button = Object.FindObjectsOfType<WispEyeButton>().Single();
    // The button is parented to the slot at the equipped item's grid position, not to the other
    // Demister.
    Assert.Equal(InventoryGui.instance.m_playerGrid.m_elements.Single(e => e.m_pos == item.m_gridPos).m_go.transform, button.transform.parent);
    var image = button.GetComponent<Image>(); var hidden = image.sprite;
    Assert.Equal(EyeIconPixels.Render(true), hidden.texture.GetRawTextureData());
    button.GetComponent<Button>().onClick.Invoke(); Host.Frame(5);
    Assert.True(One<Renderer>().enabled);
    Assert.Equal(EyeIconPixels.Render(false), image.sprite.texture.GetRawTextureData());
    InventoryGui.instance.m_open = false; Toggle(); InventoryGui.instance.m_open = true; Host.Frame();
    // Switching back by key while the inventory is closed reuses the same sprite object, so icons
    // are not rebuilt on each switch.
    Assert.Same(hidden, image.sprite);
    player.UnequipItem(item); Host.Frame();
    Assert.Empty(Object.FindObjectsOfType<WispEyeButton>());
    player.EquipItem(item); Host.Frame();
    Object.Destroy(plugin);
    Assert.Empty(Object.FindObjectsOfType<WispEyeGrid>()); Assert.Empty(Object.FindObjectsOfType<WispEyeButton>());
    // After unloading, the implicit bool of the destroyed sprite and texture reads false.
    Assert.False(hidden || hidden.texture);
  }

  [Fact]
  public void OtherClientsApplyWhatTheWearerWrote()
  {
    Load(); Equip(3);
    // A non-owner ball on the wearer's ZDO stands for the ball as another client sees it. It
    // should copy the hidden mode and the quality 3 radius of 25 m.
    var copy = SE_Demister.Ball(Object.FindObjectsOfType<ZNetView>().First(v => v.name == "demister_ball(Clone)").GetZDO(), false);
    Host.Frame(5);
    Assert.Same(player, copy.GetComponent<WispController>().Owner);
    Assert.False(copy.GetComponentsInChildren<Renderer>()[0].enabled);
    Assert.Equal(25f, copy.GetComponentsInChildren<ParticleSystemForceField>()[0].endRange);
  }

  [Fact]
  public void UnequipRemovesBallAndGlow()
  {
    Load(); var item = Equip(1);
    player.UnequipItem(item); Host.Frame(5);
    // No Light is left, so both the ball's light and the character glow are gone.
    Assert.Empty(Object.FindObjectsOfType<Light>());
  }

  [Fact]
  public void UnloadingPutsEverythingBack()
  {
    Load(); Equip(2);
    var recipe = db.m_recipes[0];
    Object.Destroy(plugin);
    Assert.Equal(new[]{"Wisp", "Silver"}, recipe.m_resources.Select(r => r.m_resItem.name));
    // These are the stub's own amounts: (2 - 1) × 1 for each resource.
    Assert.Equal(new[]{1, 1}, Costs(recipe, 2));
    Assert.Equal(1, recipe.m_item.m_itemData.m_shared.m_maxQuality);
    Assert.Equal(15f, One<ParticleSystemForceField>().endRange);
    Assert.All(Visuals(), Assert.True);
    Assert.Null(Glow());
    Assert.False(Harmony.HasAnyPatches(Plugin.Id));
  }
}
