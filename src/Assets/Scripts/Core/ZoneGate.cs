/*
 * Acts as an interactable gate for one target zone. It asks ZoneManager whether that zone is
 * unlocked and tries to unlock it on interaction. While enabled it follows OnZoneChanged so its
 * locked and open visuals match the unlock state. Its hint shows the zone's cost or an entry
 * prompt, and Interact reports failure or success through the HUD and UI sounds.
 */
using UnityEngine;

namespace Valtanex
{
    /// <summary>
    /// Ворота в следующую зону. До открытия преграждают путь и показывают
    /// цену разблокировки по клавише E; после — открываются видимо.
    /// </summary>
    public class ZoneGate : MonoBehaviour, IInteractable
    {
        [Tooltip("Индекс зоны, в которую ведут эти ворота.")]
        public int targetZoneIndex = 1;

        [Header("Ссылки")]
        public ZoneManager zones;

        [Header("Вид")]
        public GameObject lockedVisual;
        public GameObject openVisual;

        /// <summary>
        /// Empty once the zone is unlocked or when there is no manager; a cost of 0 gives an entry
        /// prompt instead of a price.
        /// </summary>
        public string Hint
        {
            get
            {
                if (zones == null)
                {
                    return string.Empty;
                }

                if (zones.IsUnlockedIndex(targetZoneIndex))
                {
                    return string.Empty;
                }

                int cost = Cost();

                if (cost <= 0)
                {
                    return "E — войти в зону";
                }

                return $"E — открыть зону за {cost} лайков";
            }
        }

        private void OnEnable()
        {
            // Falls back to the scene ZoneManager when none is assigned; OnDisable unsubscribes
            // through this same reference.
            if (zones == null)
            {
                zones = ZoneManager.Instance;
            }

            if (zones != null)
            {
                zones.OnZoneChanged += HandleZoneChanged;
            }

            Refresh();
        }

        private void OnDisable()
        {
            if (zones != null)
            {
                zones.OnZoneChanged -= HandleZoneChanged;
            }
        }

        private void HandleZoneChanged(int index)
        {
            Refresh();
        }

        public bool CanInteract()
        {
            GameStateMachine gsm = GameStateMachine.Instance;

            // Usable only during Exploration and only while the target zone is still locked.
            if (gsm == null || gsm.CurrentState != GameState.Exploration)
            {
                return false;
            }

            if (zones == null)
            {
                return false;
            }

            if (zones.IsUnlockedIndex(targetZoneIndex))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Required by IInteractable; the gate has no hover effect.
        /// </summary>
        public void OnHoverEnter()
        {
        }

        public void OnHoverExit()
        {
        }

        public void Interact()
        {
            if (zones == null || !CanInteract())
            {
                return;
            }

            // Cost is read before TryUnlock and used only in the failure message.
            int cost = Cost();

            // On failure the HUD shows the cost for 2.5 s and the deny sound plays, with no visual
            // refresh.
            if (!zones.TryUnlock(targetZoneIndex))
            {
                if (HudPanel.Instance != null)
                {
                    HudPanel.Instance.ShowMessage($"Нужно {cost} лайков на открытие зоны", 2.5f);
                }

                PlaySfx("ui_deny");
                return;
            }

            PlaySfx("ui_confirm");

            if (HudPanel.Instance != null)
            {
                HudPanel.Instance.ShowMessage("Проход открыт — иди вперёд", 2f);
            }

            Refresh();
        }

        public void Refresh()
        {
            if (zones == null)
            {
                return;
            }

            bool open = zones.IsUnlockedIndex(targetZoneIndex);

            // Активируем/скрываем только если значение реально поменялось —
            // иначе Refresh() каждый раз дёргает SetActive у объектов сцены.
            if (lockedVisual != null && lockedVisual.activeSelf == open)
            {
                // activeSelf equals open exactly when the locked visual is in the wrong state,
                // visible while open or hidden while locked.
                lockedVisual.SetActive(!open);
            }

            if (openVisual != null && openVisual.activeSelf != open)
            {
                openVisual.SetActive(open);
            }
        }

        private int Cost()
        {
            if (zones == null)
            {
                return 0;
            }

            // Out-of-range indices, missing data and a negative unlockCost all read as 0, which
            // the hint treats as free entry.
            if (targetZoneIndex < 0 || targetZoneIndex >= zones.zones.Count)
            {
                return 0;
            }

            ZoneManager.ZoneRuntime z = zones.zones[targetZoneIndex];

            if (z == null || z.data == null)
            {
                return 0;
            }

            return Mathf.Max(0, z.data.unlockCost);
        }

        private static void PlaySfx(string key)
        {
            if (AudioManager.Instance != null)
            {
                AudioManager.Instance.PlayUI(key);
            }
        }
    }
}
