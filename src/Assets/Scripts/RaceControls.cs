/*
 * Repairs saved left, right and pause bindings so each is an allowed key name and none clash, and
 * reads the keyboard by turning those stored names into Input System Key values on every query.
 */
using System; using System.Collections.Generic; using UnityEngine; using UnityEngine.InputSystem;
namespace KrutoiPovorot {
 public static class RaceControls {
  /// <summary>
  /// Order matters: TryCapture scans it front to back, so letters win over digits, function keys
  /// and the named keys.
  /// </summary>
  static readonly string[] allowed = BuildKeys();
  static string[] BuildKeys(){ var list=new List<string>();for(char c='A';c<='Z';c++)list.Add(c.ToString());for(int i=0;i<10;i++)list.Add("Alpha"+i);for(int i=1;i<=12;i++)list.Add("F"+i);list.AddRange(new[]{"LeftArrow","RightArrow","UpArrow","DownArrow","Space","Return","Escape","Tab","Backspace","LeftShift","RightShift","LeftControl","RightControl","LeftAlt","RightAlt"}); return list.ToArray(); }
  public static bool Valid(string name){return !string.IsNullOrEmpty(name)&&Array.IndexOf(allowed,name)>=0;}
  /// <summary>
  /// The fallbacks avoid clashes: if left is "D", right becomes RightArrow, and pause takes the
  /// first of Escape, P or Tab that neither left nor right already uses.
  /// </summary>
  public static void Ensure(ProgressData data){if(data.controlsVersion<1){data.mouseSteering=true;data.controlsVersion=1;}if(!Valid(data.leftKey))data.leftKey="A";if(!Valid(data.rightKey)||data.rightKey==data.leftKey)data.rightKey=data.leftKey=="D"?"RightArrow":"D";if(!Valid(data.pauseKey)||data.pauseKey==data.leftKey||data.pauseKey==data.rightKey)foreach(var k in new[]{"Escape","P","Tab"})if(k!=data.leftKey&&k!=data.rightKey){data.pauseKey=k;break;}}
  static bool ToInputKey(string name,out Key key){
   // Stored names follow a different naming, so "Alpha3" becomes "Digit3", and Return and the
   // Control keys are renamed to match the Key enum.
   if(name!=null&&name.StartsWith("Alpha"))name="Digit"+name.Substring(5);if(name=="Return")name="Enter";if(name=="LeftControl")name="LeftCtrl";if(name=="RightControl")name="RightCtrl";
   // The parse ignores case, and Key.None counts as a failure so it never reaches the keyboard
   // indexer.
   if(!Enum.TryParse<Key>(name,true,out key))return false;return key!=Key.None;
  }
  public static bool Held(string name){Key key;return Keyboard.current!=null&&ToInputKey(name,out key)&&Keyboard.current[key].isPressed;}
  public static bool Pressed(string name){Key key;return Keyboard.current!=null&&ToInputKey(name,out key)&&Keyboard.current[key].wasPressedThisFrame;}
  public static bool TryCapture(out string name){foreach(var candidate in allowed)if(Pressed(candidate)){name=candidate;return true;}name=null;return false;}
  /// <summary>
  /// "Alpha7" shows as "7", and a name with no special label, such as "F5", is shown unchanged.
  /// </summary>
  public static string Display(string name){return name=="LeftArrow"?"←":name=="RightArrow"?"→":name=="UpArrow"?"↑":name=="DownArrow"?"↓":name=="Escape"?"ESC":name=="Space"?"ПРОБЕЛ":name=="Return"?"ENTER":name=="LeftControl"?"L CTRL":name=="RightControl"?"R CTRL":name=="LeftShift"?"L SHIFT":name=="RightShift"?"R SHIFT":(name!=null&&name.StartsWith("Alpha")?name.Substring(5):name);}
 }
}
