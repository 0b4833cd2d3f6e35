// Stand-in for Unity's UI module: an Image that shows a sprite and a Button whose click invokes its listeners.
using System;

namespace UnityEngine.UI;

public class Image : Behaviour { public Sprite sprite; }
public class Button : Behaviour
{
  public readonly ButtonClickedEvent onClick = new();
  public class ButtonClickedEvent { Action calls; public void AddListener(Action call) => calls += call; public void Invoke() => calls?.Invoke(); }
}
