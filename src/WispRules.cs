using System;

namespace SolreTec.WisplightControl;

/// <summary>
/// The mode, radius, glow and cost rules, shared by the plug-in, the ball's controller and the recipe.
/// </summary>
public static class WispRules
{
  const string Visible = "visible", Hidden = "hidden";

  /// <summary>
  /// No stored mode counts as hidden, as the ball's ZDO default does.
  /// </summary>
  public static bool IsWispHidden(string mode) => mode != Visible;
  public static string Toggle(string current) => IsWispHidden(current) ? Visible : Hidden;
  public static float Radius(int quality, float baseRadius, float step) => baseRadius + step * (Math.Clamp(quality, 1, 4) - 1);
  public static bool CharacterGlow(bool hideWisp, float intensity) => hideWisp && intensity > 0;

  /// <summary>
  /// The first craft stays 1 Wisp + 1 Silver; each upgrade to quality 2..4 costs 20 Wisp, 4 Silver per level and
  /// that level's tier material.
  /// </summary>
  public static int MaterialCost(string material, int quality) => quality switch
  {
    1 => material is "Wisp" or "Silver" ? 1 : 0,
    < 2 or > 4 => 0,
    _ => material switch
    {
      "Wisp" => 20,
      "Silver" => 4 * (quality - 1),
      "Eitr" when quality == 2 => 10,
      "TrophyGjall" when quality == 3 => 1,
      "TrophySeekerBrute" when quality == 4 => 1,
      _ => 0
    }
  };
}
