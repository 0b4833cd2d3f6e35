/*
 * Unit tests for the pure WispRules functions, with no host. A null mode reads as hidden and
 * Toggle flips it both ways. The radius grows by the step only up to quality 4. The glow needs a
 * hidden wisp and nonzero brightness. The materials and levels checked all cost 0.
 */
using System.Linq;
using Xunit;

namespace SolreTec.WisplightControl.Tests;

public sealed class WispRulesTests
{
  [Fact]
  public void ModeRoundTripsFromHiddenDefault()
  {
    var visible = WispRules.Toggle(null);
    Assert.Equal((true, false, true), (WispRules.IsWispHidden(null), WispRules.IsWispHidden(visible), WispRules.IsWispHidden(WispRules.Toggle(visible))));
  }

  [Fact]
  public void RadiusStopsGrowingAtQualityFour() => Assert.Equal(new[]{15f, 20f, 25f, 30f, 30f}, new[]{1, 2, 3, 4, 5}.Select(q => WispRules.Radius(q, 15, 5)));

  [Fact]
  public void GlowNeedsHiddenWispAndBrightness() => Assert.Equal((true, false, false), (WispRules.CharacterGlow(true, 1), WispRules.CharacterGlow(true, 0), WispRules.CharacterGlow(false, 1)));

  [Fact]
  public void OtherMaterialsAndLevelsCostNothing() => Assert.Equal(new[]{0, 0, 0}, new[]{WispRules.MaterialCost("Wisp", 5), WispRules.MaterialCost("Eitr", 3), WispRules.MaterialCost("Stone", 2)});
}
