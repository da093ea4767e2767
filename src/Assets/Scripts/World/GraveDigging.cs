/*
 * Runs one diggable grave. Interacting either pays likes to open a seal or, once the grave is
 * open, switches the game into Digging and starts a coroutine. While the interact input is held
 * the coroutine fills a progress value, and when it is released the value decays. It stops when
 * progress is complete, or when the input is released and progress has drained to empty. On
 * completion the grave is marked dug, its model is lowered, its collider is disabled and the Dug
 * event fires. Subscribers should then move the state out of Digging, and a delayed coroutine
 * returns control to Exploration if none does. ForceSealOpened, ForceDug and ResetGrave set the
 * same state directly, with no likes and no effects.
 */
using System.Collections;
using UnityEngine;

namespace Valtanex
{
    public class GraveDigging : MonoBehaviour, IInteractable
    {
        [Header("Данные могилы")]
        public string graveId = "Cemetery_01";

        [Header("Ссылки")]
        [Tooltip("Подсветка под надгробием. Включается при наведении.")]
        public GameObject hoverIndicator;
        [Tooltip("Корень модели надгробия. Опускается вниз у раскопанной могилы.")]
        public Transform visualRoot;
        [Tooltip("Коллайдер, по которому работает луч. Отключается у раскопанной могилы.")]
        public Collider solidCollider;

        [Header("Печать")]
        [Tooltip("Могилу нужно сначала вскрыть за лайки.")]
        public bool requiresUnlock;
        [Tooltip("Камень-заглушка, который исчезает после вскрытия.")]
        public GameObject sealVisual;
        /// <summary>
        /// Set by paying or by ForceSealOpened and ForceDug, and cleared only by ResetGrave(true);
        /// a grave without requiresUnlock keeps it false.
        /// </summary>
        bool _unlocked;

        [Header("Настройки раскопки")]
        public float digDuration = 2f;
        /// <summary>
        /// Passed to TickDecay on every frame the input is not held.
        /// </summary>
        public float decaySeconds = 0.15f;
        public int unlockCost = 5;

        /// <summary>
        /// Built once in Awake from digDuration, so a later change to digDuration still reaches
        /// ShovelAnimator but not this progress.
        /// </summary>
        DigProgress _progress;
        /// <summary>
        /// Non-null only while DigRoutine runs; Interact refuses to start a second dig while it is
        /// set.
        /// </summary>
        Coroutine _routine;
        /// <summary>
        /// Throttles dirt bursts and camera shake to one per 0.22 s while the input is held: a
        /// burst at time 10.0 allows the next one at 10.22.
        /// </summary>
        float _nextDirtTime;

        public bool IsDug { get; private set; }
        /// <summary>Камень снят — можно копать (или могила не требует печати).</summary>
        public bool IsUnlocked => !requiresUnlock || _unlocked;
        /// <summary>
        /// Raw flag, unlike IsUnlocked, so a grave that never needed a seal reports false and is
        /// not saved as an opened seal.
        /// </summary>
        public bool IsSealPaid => _unlocked;

        /// <summary>Убирает печать без списания лайков.</summary>
        public void ForceSealOpened()
        {
            // Does nothing when the seal is already open or not required, so loading a seal id for
            // a seal-free grave leaves _unlocked false.
            if (_unlocked || !requiresUnlock)
                return;
            _unlocked = true;
            ApplySealVisual();
        }

        public string Hint
        {
            get
            {
                if (IsDug)
                    return string.Empty;
                if (!IsUnlocked)
                    return $"E — вскрыть печать за {unlockCost} лайков";
                return "E — раскопать могилу";
            }
        }
        public event System.Action<GraveDigging> Dug;

        /// <summary>Для шкалы в HUD.</summary>
        public float Progress => _progress != null ? _progress.Value : 0f;

        void Awake()
        {
            // Must run before Progress, Interact or ForceDug touch _progress; until then Progress
            // reports 0.
            _progress = new DigProgress(digDuration);
            if (solidCollider == null)
                solidCollider = GetComponent<Collider>();
            if (visualRoot == null)
                visualRoot = transform.Find("Visual");
            ApplySealVisual();
            SetHoverVisible(false);
        }

        /// <summary>
        /// Requires the state machine to exist and to be in Exploration, so every interaction is
        /// refused while Digging is active.
        /// </summary>
        public bool CanInteract()
        {
            if (IsDug)
                return false;
            var gsm = GameStateMachine.Instance;
            return gsm != null && gsm.CurrentState == GameState.Exploration;
        }

        public void OnHoverEnter()
        {
            if (IsDug)
                return;
            SetHoverVisible(true);
        }

        public void OnHoverExit()
        {
            SetHoverVisible(false);
        }

        public void Interact()
        {
            if (!CanInteract() || _routine != null)
                return;

            // Печать — вскрывается лайками, просто удержанием это не сделать.
            if (!IsUnlocked)
            {
                var eco = EconomyManager.Instance;
                // A missing EconomyManager is handled like a failed payment: the message and deny
                // sound play and the seal stays closed.
                if (eco == null || !eco.SpendLikes(unlockCost))
                {
                    if (HudPanel.Instance != null)
                        HudPanel.Instance.ShowMessage($"Нужно {unlockCost} лайков, чтобы вскрыть печать", 2f);
                    if (AudioManager.Instance != null)
                        AudioManager.Instance.PlayUI("ui_deny");
                    return;
                }
                _unlocked = true;
                ApplySealVisual();
                if (HudPanel.Instance != null)
                    HudPanel.Instance.ShowMessage("Печать вскрыта", 1.5f);
                if (AudioManager.Instance != null)
                    AudioManager.Instance.PlayUI("ui_confirm");
                // Paying only opens the seal; digging needs a separate interaction.
                return;
            }

            // The coroutine starts only if the state machine accepts the switch to Digging.
            if (GameStateMachine.Instance.ChangeState(GameState.Digging))
                _routine = StartCoroutine(DigRoutine());
        }

        void ApplySealVisual()
        {
            if (sealVisual == null)
                return;
            bool shouldShow = !IsUnlocked;
            if (sealVisual.activeSelf != shouldShow)
                sealVisual.SetActive(shouldShow);
        }

        IEnumerator DigRoutine()
        {
            _progress.ResetHard();
            SetHoverVisible(false);

            if (ShovelAnimator.Instance != null)
                ShovelAnimator.Instance.Play(digDuration);
            if (HudPanel.Instance != null)
                HudPanel.Instance.SetDigProgress(0f, true);

            bool completed = false;
            while (true)
            {
                var input = InputController.Instance;
                // With no InputController the input counts as released, so progress decays and the
                // dig ends once it is empty.
                bool held = input != null && input.InteractHeld;

                if (held)
                {
                    _progress.Tick(Time.deltaTime);
                    if (Time.time >= _nextDirtTime)
                    {
                        _nextDirtTime = Time.time + 0.22f;
                        DirtBurst.Play(transform.position + Vector3.up * 0.5f, 5, new Color(0.30f, 0.24f, 0.18f), 1f);
                        CameraShake.Shake(0.18f, 0.12f);
                    }
                }
                else
                {
                    _progress.TickDecay(Time.deltaTime, decaySeconds);
                }

                if (HudPanel.Instance != null)
                    HudPanel.Instance.SetDigProgress(_progress.Value, true);

                // Completion is checked before the empty exit, so a bar that fills on this frame
                // always counts as dug.
                if (_progress.IsComplete)
                {
                    completed = true;
                    break;
                }
                // An empty bar ends the dig only when the input is released, so the first held
                // frames at zero keep going.
                if (!held && _progress.IsEmpty)
                    break;
                yield return null;
            }

            if (ShovelAnimator.Instance != null)
                ShovelAnimator.Instance.Stop();
            if (HudPanel.Instance != null)
                HudPanel.Instance.SetDigProgress(0f, false);
            // Cleared before Complete and the state change, so handlers that react to either see
            // the grave as not digging.
            _routine = null;

            if (completed)
            {
                Complete();
                // The state is left in Digging here; Dug subscribers are expected to change it,
                // and the watchdog covers the case where none do.
                StartCoroutine(LeaveDiggingIfNobodyTookOver());
            }
            else
            {
                // Отпустил рано — возвращаемся в обычную игру.
                GameStateMachine.Instance.ChangeState(GameState.Exploration);
            }
        }

        // Состояние должен перевести подписчик на раскопку.
        // Если по какой-то причине никто не взял — считаем, что залипли, и возвращаем управление.
        IEnumerator LeaveDiggingIfNobodyTookOver()
        {
            yield return new WaitForSeconds(2.5f);
            var gsm = GameStateMachine.Instance;
            // If any subscriber has moved the state away from Digging within 2.5 s, the watchdog
            // does nothing.
            if (gsm == null || gsm.CurrentState != GameState.Digging)
                yield break;

            Debug.LogWarning("[GraveDigging] Никто не забрал состояние после раскопки — возвращаю управление.");
            gsm.ChangeState(GameState.Exploration);
        }

        void Complete()
        {
            // Set before Dug fires, so handlers and GraveManager.GetDugIds already see the grave
            // as dug.
            IsDug = true;
            ApplyDugVisual(true);
            DirtBurst.Play(transform.position + Vector3.up * 0.6f, 18, new Color(0.34f, 0.27f, 0.20f), 1.35f);
            CameraShake.Shake(0.5f, 0.3f);
            if (Dug != null)
                Dug.Invoke(this);
            else
                Debug.LogWarning($"[GraveDigging] На могилу {graveId} никто не подписан, мем не появится.");
        }

        /// <summary>Помечает могилу раскопанной без анимации (например, при загрузке).</summary>
        public void ForceDug()
        {
            // Raises no Dug event and starts no timers or effects; the caller (GraveManager on
            // load) handles respawn itself.
            IsDug = true;
            _progress.ResetHard();
            if (requiresUnlock && !_unlocked)
            {
                _unlocked = true;
                ApplySealVisual();
            }
            ApplyDugVisual(true);
            SetHoverVisible(false);
        }

        /// <summary>
        /// By default a paid seal stays open, so a respawned grave can be dug again without paying;
        /// ResetAll passes true to close it.
        /// </summary>
        public void ResetGrave(bool closeSeal = false)
        {
            IsDug = false;
            if (closeSeal)
                _unlocked = false;
            _progress.ResetHard();
            ApplyDugVisual(false);
            ApplySealVisual();
            SetHoverVisible(false);
        }

        void ApplyDugVisual(bool dug)
        {
            if (solidCollider != null)
                solidCollider.enabled = !dug;
            if (visualRoot != null)
                visualRoot.localPosition = dug ? new Vector3(0f, -0.75f, 0f) : Vector3.zero;
        }

        void SetHoverVisible(bool visible)
        {
            // The activeSelf check avoids redundant SetActive calls each time the hover state is
            // set.
            if (hoverIndicator != null && hoverIndicator.activeSelf != visible)
                hoverIndicator.SetActive(visible);
        }

        void Update()
        {
            // The pulse only runs while the hover indicator is shown.
            if (hoverIndicator == null || !hoverIndicator.activeSelf)
                return;
            // Пульсация делается раз в два кадра — визуал и так мягкий.
            _pulseTime += Time.deltaTime;
            // Frames alternate, but _pulseTime grows every frame, so the pulse speed follows real
            // time and only the update rate halves.
            _pulseFrame = !_pulseFrame;
            if (_pulseFrame)
                return;

            // The sine swings the factor between 0.92 and 1.08, so the x and z scale range from
            // about 1.012 to 1.188 while y stays flat at 0.02.
            float pulse = 1f + Mathf.Sin(_pulseTime * 3.2f) * 0.08f;
            hoverIndicator.transform.localScale = new Vector3(1.1f * pulse, 0.02f, 1.1f * pulse);
        }

        float _pulseTime;
        bool _pulseFrame;
    }
}
