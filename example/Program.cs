// Plays the host's part: loads the plug-in as BepInEx does, lets the game wake, equips a Wisplight of the quality
// given (1 when none), and prints what a player would see.
using System;
using System.Linq;
using SolreTec.WisplightControl;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;

// Adds Plugin to a game object first, then builds the content and local player, equips a Demister
// and runs frames so that the ball spawns. It then prints the recipe costs for qualities 1 to 4
// and the tooltip. After each action (toggle key, eye button click, unload) it runs frames and
// calls State, so each printout shows what that action changed.
var plugin = new GameObject("BepInEx_Manager").AddComponent<Plugin>();
var db = GameContent.Db();
var player = GameContent.LocalPlayer();
GameContent.Give(player, "Silver", 5);
// int.Parse throws on an argument that is not a number, and the quality is not checked against any
// maximum here.
var wisp = GameContent.Give(player, "Demister", args.Length > 0 ? int.Parse(args[0]) : 1);
player.EquipItem(wisp);
Host.Frame(10);
var recipe = db.m_recipes.Single(r => r.m_item.name == "Demister");
for(int quality = 1; quality <= 4; quality++) Console.WriteLine($"Wisplight cost at quality {quality}: {Cost(quality)}");
Console.WriteLine("Tooltip:\n" + ItemDrop.ItemData.GetTooltip(wisp, wisp.m_quality, false, 1, -1, false));
State();

Console.WriteLine($"> press {Plugin.ToggleKey.Value}");
Host.Press(Plugin.ToggleKey.Value.MainKey); Host.Frame(5);
State();

Console.WriteLine("> open the inventory and click the eye button");
InventoryGui.instance.m_open = true; Host.Frame(2);
var button = Object.FindObjectsOfType<WispEyeButton>().Single();
// Finds the grid element whose slot object is the button's parent, to show that the button sits on
// the Wisplight's own slot.
Console.WriteLine($"Eye button on slot {InventoryGui.instance.m_playerGrid.m_elements.Single(e => e.m_go.transform == button.transform.parent).m_pos}, Wisplight at {wisp.m_gridPos}");
button.GetComponent<Button>().onClick.Invoke(); Host.Frame(5);
State();
InventoryGui.instance.m_open = false;

Console.WriteLine("> unload the plug-in");
// The stub destroys at once, so the next line already sees the state after unloading.
Object.Destroy(plugin);
Console.WriteLine($"Wisplight recipe: {Cost(1)}; upgrade: {Cost(2)}; max quality {wisp.m_shared.m_maxQuality}");

string Cost(int quality) => string.Join(", ", recipe.m_resources.Where(r => r.GetAmount(quality) > 0).Select(r => $"{r.m_resItem.name} x{r.GetAmount(quality)}"));

// Takes the first found component of each kind, so it assumes exactly one ball exists; the wisp
// light is any Light not named as the character glow.
static void State()
{
  var lights = Object.FindObjectsOfType<Light>();
  var glow = lights.FirstOrDefault(l => l.name == "OCT_WisplightCharacterGlow");
  var audio = Object.FindObjectsOfType<AudioSource>()[0];
  Console.WriteLine($"Ball: mist radius {Object.FindObjectsOfType<ParticleSystemForceField>()[0].endRange}m; wisp light {On(lights.First(l => l != glow).enabled)}, renderer {On(Object.FindObjectsOfType<Renderer>()[0].enabled)}, audio {(audio.mute ? "muted" : "playing")}; character glow "
    + (glow && glow.enabled ? $"on (range {glow.range}m, brightness {glow.intensity})" : "off"));
}
static string On(bool on) => on ? "on" : "off";
