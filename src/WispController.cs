/*
 * A component on a wisp ball. In Awake it snapshots the enabled, mute and force-field-range state
 * of its child components. Every 0.2 s in LateUpdate, the local wearer who owns the network view
 * writes the hide flag, radius and wearer id into the ball's ZDO. Every client reads those values
 * and calls Apply when they or the light settings change. Apply hides visuals and audio while
 * keeping demisters and force fields at the synced radius, and places a separate point light on
 * the wearer. OnDestroy restores the snapshots.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace SolreTec.WisplightControl;

public sealed class WispController : MonoBehaviour
{
  /// <summary>
  /// Registry of live controllers, used by Plugin to refresh and destroy them.
  /// </summary>
  internal static readonly HashSet<WispController> Live = new();
  /// <summary>
  /// ZDO keys. VersionKey set to 1 marks a ZDO as carrying this data; without it no state is
  /// applied.
  /// </summary>
  const string VersionKey = "oct_wisp_control";
  const string ModeKey = "oct_wisp_hidden", RadiusKey = "oct_wisp_radius", WearerKey = "oct_wisp_wearer";

  /// <summary>
  /// Set by the Plugin status-effect patch for the local player, or resolved from WearerKey for
  /// other players.
  /// </summary>
  internal Player Owner;
  ZNetView view;
  /// <summary>
  /// Each bool or float array is index-aligned with the component array before it and holds that
  /// component's state at Awake.
  /// </summary>
  Demister[] demisters; bool[] demisterEnabled;
  ParticleSystemForceField[] fields; bool[] fieldEnabled; float[] fieldRanges;
  Light[] lights; bool[] lightEnabled;
  LightFlicker[] flickers; bool[] flickerEnabled;
  LightLod[] lightLods; bool[] lightLodEnabled;
  AudioSource[] audioSources; bool[] audioMute;
  Renderer[] renderers; bool[] rendererEnabled;
  Light characterLight;
  /// <summary>
  /// last* values cache the inputs of the last Apply, so it runs again only when one of them
  /// changes.
  /// </summary>
  float nextCheck; bool applied, lastHidden; float lastRadius, lastLightRange, lastLightIntensity;

  void Awake()
  {
    view = GetComponent<ZNetView>();
    demisters = GetComponentsInChildren<Demister>(true);
    demisterEnabled = demisters.Select(d => d.enabled).ToArray();
    fields = GetComponentsInChildren<ParticleSystemForceField>(true);
    fieldEnabled = fields.Select(f => f.enabled).ToArray();
    fieldRanges = fields.Select(f => f.endRange).ToArray();
    lights = GetComponentsInChildren<Light>(true);
    lightEnabled = lights.Select(l => l.enabled).ToArray();
    flickers = GetComponentsInChildren<LightFlicker>(true);
    flickerEnabled = flickers.Select(f => f.enabled).ToArray();
    lightLods = GetComponentsInChildren<LightLod>(true);
    lightLodEnabled = lightLods.Select(l => l.enabled).ToArray();
    audioSources = GetComponentsInChildren<AudioSource>(true);
    audioMute = audioSources.Select(a => a.mute).ToArray();
    renderers = GetComponentsInChildren<Renderer>(true);
    rendererEnabled = renderers.Select(r => r.enabled).ToArray();
    Live.Add(this);
  }

  internal void Refresh() => nextCheck = 0;

  void LateUpdate()
  {
    // Moves the light every frame, before the 0.2 s throttle, so it does not lag behind the
    // wearer.
    if(characterLight && Owner) characterLight.transform.position = Owner.GetCenterPoint();
    if(Time.unscaledTime < nextCheck || !Plugin.Instance) return; nextCheck = Time.unscaledTime + .2f;
    if(!view || !view.IsValid()) return;
    var zdo = view.GetZDO();
    // Remote balls find their wearer through the player instance id stored in the ZDO.
    if(!Owner && ZNetScene.instance)
    {
      var v = ZNetScene.instance.FindInstance(zdo.GetZDOID(WearerKey));
      if(v) Owner = v.GetComponent<Player>();
    }
    // Only the local wearer who owns the view writes, so there is a single writer.
    if(Owner && Owner == Player.m_localPlayer && view.IsOwner())
    {
      var item = Plugin.Equipped(Owner);
      if(item != null)
      {
        Owner.m_customData.TryGetValue(Plugin.ModeKey, out var mode);
        bool hide = WispRules.IsWispHidden(mode);
        float radius = WispRules.Radius(item.m_quality, Plugin.BaseRadius.Value, Plugin.RadiusStep.Value);
        // Each value is written only when it differs from what is stored.
        if(zdo.GetInt(VersionKey) != 1) zdo.Set(VersionKey, 1);
        if(zdo.GetZDOID(WearerKey) != Owner.GetZDOID()) zdo.Set(WearerKey, Owner.GetZDOID());
        // An unset flag reads as true (hidden), matching the default used on read.
        if(zdo.GetBool(ModeKey, true) != hide) zdo.Set(ModeKey, hide);
        if(Math.Abs(zdo.GetFloat(RadiusKey) - radius) > .01f) zdo.Set(RadiusKey, radius);
      }
    }
    if(zdo.GetInt(VersionKey) == 1)
    {
      bool hide = zdo.GetBool(ModeKey, true);
      // Falls back to 15 when unset and clamps the value; for example, a stored 150 becomes 100
      // and 0.5 becomes 1.
      float radius = Mathf.Clamp(zdo.GetFloat(RadiusKey, 15), 1, 100);
      // Changes to the light config are also detected, so edited settings take effect without
      // toggling.
      if(!applied || hide != lastHidden || radius != lastRadius || Plugin.LightRange.Value != lastLightRange || Plugin.LightIntensity.Value != lastLightIntensity)
      { applied = true; lastHidden = hide; lastRadius = radius; lastLightRange = Plugin.LightRange.Value; lastLightIntensity = Plugin.LightIntensity.Value; Apply(hide, radius); }
    }
  }

  void Apply(bool hideWisp, float radius)
  {
    if(characterLight) characterLight.enabled = false;
    for(int i = 0; i < lightLods.Length; i++) if(lightLods[i]) lightLods[i].enabled = !hideWisp && lightLodEnabled[i];
    for(int i = 0; i < flickers.Length; i++) if(flickers[i]) flickers[i].enabled = !hideWisp && flickerEnabled[i];
    // Demisters and force fields return to their Awake state rather than being forced on.
    for(int i = 0; i < demisters.Length; i++) if(demisters[i]) demisters[i].enabled = demisterEnabled[i]; // keeps area cleansing alive
    for(int i = 0; i < fields.Length; i++) if(fields[i]) { fields[i].endRange = radius; fields[i].enabled = fieldEnabled[i]; } // clearing stays on in every mode
    for(int i = 0; i < lights.Length; i++) if(lights[i]) lights[i].enabled = !hideWisp && lightEnabled[i];
    // A source stays muted if it was muted at Awake, even when visible.
    for(int i = 0; i < audioSources.Length; i++) if(audioSources[i]) audioSources[i].mute = hideWisp || audioMute[i];
    for(int i = 0; i < renderers.Length; i++) if(renderers[i]) renderers[i].enabled = !hideWisp && rendererEnabled[i];
    // Created on first Apply and parented to the wearer if known, otherwise to the ball; false
    // keeps the local transform.
    if(!characterLight)
    {
      var go = new GameObject("OCT_WisplightCharacterGlow");
      go.transform.SetParent(Owner ? Owner.transform : transform, false);
      characterLight = go.AddComponent<Light>();
      characterLight.type = LightType.Point; characterLight.color = Color.white;
      characterLight.shadows = LightShadows.None;
    }
    characterLight.range = lastLightRange; characterLight.intensity = lastLightIntensity;
    // WispRules.CharacterGlow decides from the hide flag and intensity whether the glow shows.
    characterLight.enabled = WispRules.CharacterGlow(hideWisp, lastLightIntensity);
    characterLight.transform.position = Owner ? Owner.GetCenterPoint() : transform.position;
  }

  void OnDestroy()
  {
    Live.Remove(this);
    if(characterLight) Destroy(characterLight.gameObject);
    // If Apply never ran, no component was changed, so only the glow object is removed.
    if(!applied) return;
    for(int i = 0; i < demisters.Length; i++) if(demisters[i]) demisters[i].enabled = demisterEnabled[i];
    for(int i = 0; i < fields.Length; i++) if(fields[i]) { fields[i].enabled = fieldEnabled[i]; fields[i].endRange = fieldRanges[i]; }
    for(int i = 0; i < lights.Length; i++) if(lights[i]) lights[i].enabled = lightEnabled[i];
    for(int i = 0; i < flickers.Length; i++) if(flickers[i]) flickers[i].enabled = flickerEnabled[i];
    for(int i = 0; i < lightLods.Length; i++) if(lightLods[i]) lightLods[i].enabled = lightLodEnabled[i];
    for(int i = 0; i < audioSources.Length; i++) if(audioSources[i]) audioSources[i].mute = audioMute[i];
    for(int i = 0; i < renderers.Length; i++) if(renderers[i]) renderers[i].enabled = rendererEnabled[i];
  }
}
