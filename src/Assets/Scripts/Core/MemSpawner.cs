/*
 * Reacts to a dug grave by spawning a mem above it, then sends the game to combat or to a choice
 * panel. HandleGraveDug runs while the component is enabled. It takes the mem from the grave
 * mapping, or a random non-boss entry, plays dirt and shake effects, instantiates the prefab and
 * replaces Current. PopAndProceed grows the new object in and waits. It then either raises
 * CombatRequested or shows ChoicePanel and switches to Choice. Current holds one live mem, which
 * DespawnCurrent destroys and clears.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Valtanex
{
    /// <summary>
    /// Спавн мема после раскопки: AFTER_DIG → Combat / Choice.
    /// </summary>
    public class MemSpawner : MonoBehaviour
    {
        /// <summary>
        /// The combat route in PopAndProceed is taken only when a handler is attached here;
        /// otherwise boss and aggressive mems fall through to the choice panel.
        /// </summary>
        public static Action<MemData> CombatRequested;

        [Serializable]
        public class GraveMemPair
        {
            public MemData mem;
            public string graveId = "Cemetery_01";
        }

        [Header("Ссылки")]
        public GameObject memPrefab;
        public MemDatabase database;

        /// <summary>
        /// FindMem searches this list in order: the first entry with a matching graveId and a
        /// non-null mem wins, so later duplicates are ignored.
        /// </summary>
        public List<GraveMemPair> mapping = new List<GraveMemPair>();

        [Header("Настройки")]
        [Tooltip("Высота появления над могилой.")]
        public float spawnHeight = 1.6f;

        [Tooltip("Пауза перед переходом в Choice/Combat — чтобы игрок увидел мем.")]
        public float delayBeforeStateChange = 0.6f;

        [Tooltip("Насколько увеличить мем при появлении, чтобы читался целиком.")]
        public float revealScale = 1.15f;

        [Tooltip("Длительность «вспышки» появления.")]
        public float spawnPopDuration = 0.25f;

        public bool aggressiveGoesToCombat = true;

        /// <summary>
        /// Set in Awake and cleared in OnDestroy only while it still points here, so destroying an
        /// older spawner does not wipe a newer one.
        /// </summary>
        public static MemSpawner Instance { get; private set; }

        public MemInstance Current { get; private set; }

        private readonly System.Random _rng = new System.Random();

        private void Awake()
        {
            Instance = this;
        }

        // ======================
        // AFTER_DIG
        // ======================

        private void OnEnable()
        {
            GraveManager.OnGraveDugEvent += HandleGraveDug;
        }

        private void OnDisable()
        {
            GraveManager.OnGraveDugEvent -= HandleGraveDug;
        }

        private void OnDestroy()
        {
            if (Instance == this)
            {
                Instance = null;
            }
        }

        private void HandleGraveDug(GraveDigging grave)
        {
            if (grave == null)
            {
                return;
            }

            if (memPrefab == null)
            {
                Debug.LogError("[MemSpawner] Не назначен memPrefab — спавн отменён.");
                return;
            }

            // An explicit mapping takes priority; a random mem is used only when the grave has no
            // usable entry.
            MemData data = FindMem(grave.graveId);
            if (data == null)
            {
                data = PickRandomMem();

                if (data != null)
                {
                    Debug.Log($"[MemSpawner] Могила {grave.graveId}: случайный мем «{data.memName}».");
                }
            }

            if (data == null)
            {
                Debug.LogError("[MemSpawner] Не из чего спавнить мем (нет данных).");
                return;
            }

            Vector3 pos = grave.transform.position + Vector3.up * spawnHeight;

            DirtBurst.Play(grave.transform.position + Vector3.up * 0.5f, 14, new Color(0.32f, 0.26f, 0.19f, 1f), 1.2f);
            CameraShake.Shake(0.28f, 0.2f);

            GameObject go = Instantiate(memPrefab, pos, Quaternion.identity);
            MemInstance inst = go.GetComponent<MemInstance>();

            if (inst == null)
            {
                Debug.LogError("[MemSpawner] На префабе мема нет компонента MemInstance — спавн отменён.");
                Destroy(go);
                return;
            }

            inst.Setup(data);

            // The previous mem is removed only after the new one passed the MemInstance check, so
            // a bad prefab leaves the old Current in place.
            if (Current != null)
            {
                DespawnCurrent();
            }

            Current = inst;

            StartCoroutine(PopAndProceed(inst, data));
        }

        private MemData PickRandomMem()
        {
            if (database == null)
            {
                return null;
            }

            if (database.all == null || database.all.Count == 0)
            {
                return null;
            }

            List<MemData> pool = new List<MemData>();

            for (int i = 0; i < database.all.Count; i++)
            {
                MemData m = database.all[i];
                if (m == null || m.isBoss)
                {
                    continue;
                }

                pool.Add(m);
            }

            // If every entry is null or a boss, falls back to the database's first Neutral mem;
            // that may still be null, which the caller checks.
            if (pool.Count == 0)
            {
                return database.GetFirst(MemType.Neutral);
            }

            // Next(n) returns 0..n-1, so each pool entry is equally likely; with three candidates
            // the index is 0, 1 or 2.
            return pool[_rng.Next(pool.Count)];
        }

        private MemData FindMem(string graveId)
        {
            for (int i = 0; i < mapping.Count; i++)
            {
                GraveMemPair pair = mapping[i];
                if (pair != null && pair.graveId == graveId && pair.mem != null)
                {
                    return pair.mem;
                }
            }

            return null;
        }

        /// <summary>Небольшая анимация появления + пауза, чтобы игрок увидел мем.</summary>
        private System.Collections.IEnumerator PopAndProceed(MemInstance instance, MemData data)
        {
            // The reveal effect runs alongside this coroutine and is given 0.6 s more than the
            // wait below, so 1.2 s with the default delay.
            StartCoroutine(MemReveal.Reveal(instance != null ? instance.transform : null,
                delayBeforeStateChange + 0.6f));

            // The target scale never drops below 1, and growth from 0.05 is linear: with
            // revealScale 1.15 and 0.25 s duration, at t = 0.125 s frac is 0.5 and scale is 0.05 +
            // 0.5 × 1.1 = 0.6.
            Vector3 target = Vector3.one * Mathf.Max(1f, revealScale);
            float t = 0f;
            // Stops early if the mem gets destroyed meanwhile, for example by DespawnCurrent after
            // a newer dig, since Unity reports destroyed objects as null.
            while (t < spawnPopDuration && instance != null)
            {
                t += Time.deltaTime;
                float frac = Mathf.Clamp01(t / Mathf.Max(0.01f, spawnPopDuration));
                instance.transform.localScale = Vector3.Lerp(Vector3.one * 0.05f, target, frac);
                yield return null;
            }

            if (instance != null)
            {
                instance.transform.localScale = target;
            }

            if (delayBeforeStateChange > 0f)
            {
                yield return new WaitForSeconds(delayBeforeStateChange);
            }
            else
            {
                yield return null;
            }

            // Босс и агрессор — в бой; остальные — выбор
            if ((data.isBoss || data.IsAggressive) && aggressiveGoesToCombat && CombatRequested != null)
            {
                // The combat route hands control to the handlers and makes no state change here.
                CombatRequested(data);
                yield break;
            }

            if (data.isBoss || data.IsAggressive)
            {
                if (aggressiveGoesToCombat && CombatRequested == null)
                {
                    Debug.Log("[MemSpawner] Агрессивный мем, но CombatManager не подписан — показываю панель выбора.");
                }
            }

            GameStateMachine gsm = GameStateMachine.Instance;

            // Without a ChoicePanel the current mem is discarded, and the state returns to
            // Exploration only if it is still Digging.
            if (ChoicePanel.Instance != null)
            {
                ChoicePanel.Instance.Show(data, instance);

                if (gsm != null)
                {
                    gsm.ChangeState(GameState.Choice);
                }
            }
            else
            {
                Debug.LogError("[MemSpawner] Нет ChoicePanel в сцене — возвращаю управление без выбора.");
                DespawnCurrent();

                if (gsm != null && gsm.CurrentState == GameState.Digging)
                {
                    gsm.ChangeState(GameState.Exploration);
                }
            }
        }

        /// <summary>
        /// With nothing spawned this only clears the reference; Current is null afterwards in every
        /// case.
        /// </summary>
        public void DespawnCurrent()
        {
            if (Current != null)
            {
                Destroy(Current.gameObject);
            }

            Current = null;
        }
    }
}
