/*
 * A ScriptableObject theme copies optional wheel sprites, a pumpkin icon and a font onto a
 * RaceGame, and keeps the game's current value wherever a theme slot is empty. A pointer handler
 * turns circular drags on its RectTransform into external steering for the game's car. Steering is
 * switched on at press and switched off again on release, on disable or when the application loses
 * focus.
 */
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;

namespace KrutoiPovorot
{
    [CreateAssetMenu(menuName = "Krutoi Povorot/UI Theme", fileName = "KP_UITheme")]
    public sealed class UITheme : ScriptableObject
    {
        public Sprite wheelDefault;
        public Sprite wheel50;
        public Sprite wheel150;
        public Sprite pumpkin;
        public TMP_FontAsset font;
        public void ApplyTo(RaceGame game)
        {
            var before = game.wheelSkins;
            // The old array is kept in before and a new three-slot array is built, so earlier
            // skins can still be read as fallbacks.
            game.wheelSkins = new Sprite[3];
            var wheels = new[] { wheelDefault, wheel50, wheel150 };
            for (var i = 0; i < 3; i++)
                game.wheelSkins[i] = wheels[i] ? wheels[i] : before != null && i < before.Length ? before[i] : null;
            if (pumpkin) game.pumpkinIcon = pumpkin;
            if (font) game.uiFontAsset = font;
        }
    }
    public class WheelDrag : MonoBehaviour, IPointerDownHandler, IDragHandler, IPointerUpHandler
    {
        public RaceGame game; float previous, steering;
        /// <summary>
        /// Returns the pointer's angle around the rect's pivot in degrees, from -180 to 180,
        /// measured counter-clockwise from local +x.
        /// </summary>
        float Angle(PointerEventData e) { RectTransformUtility.ScreenPointToLocalPointInRectangle((RectTransform)transform, e.position, e.pressEventCamera, out var p); return Mathf.Atan2(p.y, p.x) * Mathf.Rad2Deg; }
        /// <summary>
        /// Steering starts only while racing with mouse steering enabled, and each press begins
        /// from zero.
        /// </summary>
        public void OnPointerDown(PointerEventData e) { if (!game || game.State != RaceState.Racing || !game.save.mouseSteering) return; previous = Angle(e); steering = 0; game.car.useExternalSteering = true; }
        public void OnDrag(PointerEventData e)
        {
            if (!game || !game.car.useExternalSteering) return;
            var now = Angle(e);
            // DeltaAngle takes the shortest signed change, so crossing ±180 causes no jump. A 100°
            // turn gives full lock, and a clockwise turn raises steering: a 50° clockwise drag
            // from 0 gives 0.5.
            steering = Mathf.Clamp(steering - Mathf.DeltaAngle(previous, now) / 100f, -1, 1);
            previous = now; game.car.externalSteering = steering;
        }
        public void OnPointerUp(PointerEventData e) => Release();
        void OnDisable() => Release();
        void OnApplicationFocus(bool focused) { if (!focused) Release(); }
        void Release()
        {
            if (!game || !game.car) return;
            game.car.useExternalSteering = false;
            game.car.externalSteering = 0;
        }
    }
}
