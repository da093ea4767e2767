/*
 * Pops a UI element in with a scale overshoot and a fade, and builds centred child RectTransforms.
 */
using UnityEngine;
namespace Valtanex {
 public class UiPopIn:MonoBehaviour{public float duration=0.18f,delay,fromScale=.88f;RectTransform _rect;CanvasGroup _group;float _elapsed;
 void Awake(){_rect=transform as RectTransform;_group=GetComponent<CanvasGroup>();if(_group==null)_group=gameObject.AddComponent<CanvasGroup>();if(_rect)_rect.localScale=Vector3.one*fromScale;_group.alpha=0;}
 /// <summary>
 /// Unscaled time lets it play while paused; f stays 0 through the delay, and the 0.01 floor guards
 /// against a zero duration.
 /// </summary>
 void Update(){if(_elapsed>=duration+delay)return;_elapsed+=Time.unscaledDeltaTime;float f=Mathf.Clamp01((_elapsed-delay)/Mathf.Max(.01f,duration)); // overshoot: 0.88 -> 1.03 -> 1
 float s=f<.75f?Mathf.Lerp(fromScale,1.03f,f/.75f):Mathf.Lerp(1.03f,1,(f-.75f)/.25f);if(_rect)_rect.localScale=Vector3.one*s;if(_group)_group.alpha=Mathf.Clamp01(f*1.6f);}}
 /// <summary>
 /// Passing false keeps local values, so the centred anchors and pivot place the rect at the
 /// parent's middle.
 /// </summary>
 public static class UiRuntime{public static RectTransform NewRect(Transform parent,string name){var o=new GameObject(name,typeof(RectTransform));o.transform.SetParent(parent,false);var r=(RectTransform)o.transform;r.anchorMin=r.anchorMax=new Vector2(.5f,.5f);r.pivot=new Vector2(.5f,.5f);r.anchoredPosition=Vector2.zero;return r;}}}
