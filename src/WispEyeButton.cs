using UnityEngine;
using UnityEngine.UI;

namespace SolreTec.WisplightControl;

/// <summary>
/// The eye on the equipped slot: a click hides or shows the wisp, and the eye shows the current mode.
/// </summary>
public sealed class WispEyeButton : MonoBehaviour
{
  static Sprite shown, hidden;
  Image image;

  void Awake()
  {
    image = gameObject.AddComponent<Image>();
    gameObject.AddComponent<Button>().onClick.AddListener(() => Plugin.ToggleVisibility(Player.m_localPlayer));
  }

  // Read every frame so a switch made with the key shows too.
  void Update()
  {
    var player = Player.m_localPlayer;
    if(!player) return;
    player.m_customData.TryGetValue(Plugin.ModeKey, out var mode);
    image.sprite = WispRules.IsWispHidden(mode) ? hidden ??= Create(true) : shown ??= Create(false);
  }

  static Sprite Create(bool hide)
  {
    var texture = new Texture2D(EyeIconPixels.Size, EyeIconPixels.Size, TextureFormat.RGBA32, false);
    texture.LoadRawTextureData(EyeIconPixels.Render(hide)); texture.Apply();
    return Sprite.Create(texture, new Rect(0, 0, EyeIconPixels.Size, EyeIconPixels.Size), new Vector2(.5f, .5f));
  }

  internal static void ReleaseSprites()
  {
    foreach(var sprite in new[]{shown, hidden}) if(sprite) { Destroy(sprite.texture); Destroy(sprite); }
    shown = hidden = null;
  }
}
