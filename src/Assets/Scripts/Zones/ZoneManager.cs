/*
 * Tracks which story zones are unlocked and which one the player is in. Zones are unlocked by
 * spending likes through the economy, entered by teleporting to a spawn point, or switched by
 * walking across a Z line. Unlocked zones are stored as zone ids in one list, which ResetToStart,
 * TryUnlock and ApplyLoaded fill and ToSaveList copies out. Entering or switching a zone applies
 * that zone's mood to the day/night cycle and raises OnZoneChanged. Save and load go through
 * ApplyLoaded and ToSaveList, which match zones by id.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Valtanex
{
    /// <summary>
    /// Сюжетные зоны: открытие за лайки, переход между ними пешком или телепортом,
    /// у каждой зоны своё настроение. Отдаёт обратный вызов при смене зоны.
    /// </summary>
    public class ZoneManager : MonoBehaviour
    {
        /// <summary>
        /// Pairs a zone's data with its scene objects. Most methods skip an entry that is null or
        /// has null data.
        /// </summary>
        [Serializable]
        public class ZoneRuntime
        {
            public ZoneData data;

            [Tooltip("Корень зоны: земля, могилы, ворота. Выключается при уходе.")]
            public GameObject root;

            [Tooltip("Куда поставить игрока при входе в зону.")]
            public Transform spawnPoint;
        }

        [Header("Ссылки")]
        public Transform playerRoot;
        public EconomyManager economy;
        public DayNightCycle dayNight;

        [Header("Зоны (первая — стартовая)")]
        public List<ZoneRuntime> zones = new List<ZoneRuntime>();

        [Tooltip("Сколько секунд держится затемнение при переходе.")]
        public float travelFade = 0.35f;

        [Header("Пеший переход между зонами")]
        [Tooltip("Мировая Z: за этой линией игрок считается во второй зоне. "
                 + "Середина прохода.")]
        public float boundaryZ = 43.5f;

        public static ZoneManager Instance { get; private set; }

        public event Action<int> OnZoneChanged;

        public int CurrentIndex => _current;
        /// <summary>
        /// Returns null while _current is -1, which holds until the first successful Enter.
        /// CurrentName then shows a dash.
        /// </summary>
        public ZoneData Current => _current >= 0 && _current < zones.Count ? zones[_current].data : null;
        public string CurrentName => Current != null ? Current.zoneName : "—";

        /// <summary>
        /// Holds zoneId strings, not indices. Every path that adds to it checks for duplicates
        /// first.
        /// </summary>
        private readonly List<string> _unlocked = new List<string>();
        /// <summary>
        /// A value of -1 means no zone has been entered yet, so the next boundary check switches to
        /// 0 or 1 by position.
        /// </summary>
        private int _current = -1;

        /// <summary>
        /// The last Awake wins. OnDestroy clears the reference only if it still points here.
        /// </summary>
        private void Awake() { Instance = this; }
        private void OnDestroy() { if (Instance == this) Instance = null; }

        public bool IsUnlocked(string zoneId) => !string.IsNullOrEmpty(zoneId) && _unlocked.Contains(zoneId);

        /// <summary>Открыта ли зона по индексу.</summary>
        public bool IsUnlockedIndex(int index)
        {
            if (index < 0 || index >= zones.Count || zones[index] == null || zones[index].data == null) return false;
            return IsUnlocked(zones[index].data.zoneId);
        }

        /// <summary>Сброс в начальное состояние: только стартовые зоны, игрок на старте.</summary>
        public void ResetToStart()
        {
            _unlocked.Clear();
            for (int i = 0; i < zones.Count; i++)
            {
                var d = zones[i] != null ? zones[i].data : null;
                if (d == null) continue;
                // A zone starts open if it is flagged as a start zone, is the first entry, or is
                // free. For example, a zone at index 3 with unlockCost 0 is open from the start.
                if (d.isStartZone || i == 0 || d.unlockCost <= 0)
                {
                    if (!_unlocked.Contains(d.zoneId)) _unlocked.Add(d.zoneId);
                }
            }
            // The save is not marked dirty here. If zone 0 or its root is null, Enter returns and
            // _current keeps its old value.
            Enter(0, savePosition: false);
        }

        /// <summary>Открыть зону за лайки. true — успех или уже открыта.</summary>
        public bool TryUnlock(int index)
        {
            if (index < 0 || index >= zones.Count) return false;
            var z = zones[index];
            if (z == null) return false;
            var d = z.data;
            if (d == null) return false;
            if (IsUnlocked(d.zoneId)) return true;
            // Without an economy reference, even a free zone cannot be unlocked.
            if (economy == null) return false;
            int cost = Mathf.Max(0, d.unlockCost);
            // A negative cost is clamped to 0, so free zones never call SpendLikes. If SpendLikes
            // fails, the method returns false and the zone stays locked.
            if (cost > 0 && !economy.SpendLikes(cost)) return false;

            _unlocked.Add(d.zoneId);
            Debug.Log($"[ZoneManager] Зона «{d.zoneName}» открыта.");
            // Listeners get the current zone index, not the unlocked one, and this can be -1.
            OnZoneChanged?.Invoke(_current);
            return true;
        }

        /// <summary>Переход в зону: телепорт на точку входа и настроение зоны.</summary>
        public void Enter(int index, bool savePosition = true)
        {
            if (index < 0 || index >= zones.Count) return;
            ZoneRuntime z = zones[index];
            if (z == null || z.root == null) return;

            // Проход и ворота других зон остаются на месте — обойти нельзя, только через вход.
            for (int i = 0; i < zones.Count; i++)
            {
                ZoneRuntime other = zones[i];
                if (other == null || other.root == null) continue;
                if (!other.root.activeSelf)
                    other.root.SetActive(true);
            }

            _current = index;

            // The current mem is despawned before the teleport.
            if (MemSpawner.Instance != null) MemSpawner.Instance.DespawnCurrent();

            Teleport(z.spawnPoint);

            if (dayNight != null && z.data != null)
                dayNight.ApplyZoneMood(z.data);

            OnZoneChanged?.Invoke(index);
            // Reset and load pass savePosition false, because their state did not come from play.
            if (savePosition && SaveSystem.Instance != null) SaveSystem.Instance.MarkDirty();
        }

        /// <summary>Пеший проход: пересекли boundaryZ (в любую сторону) — переключается зона по позиции.</summary>
        private void Update()
        {
            if (zones.Count < 2 || playerRoot == null) return;
            // Checks run at most every 0.2 s of unscaled time, so they continue while timeScale is
            // 0.
            if (Time.unscaledTime < _nextBoundaryCheck) return;
            _nextBoundaryCheck = Time.unscaledTime + 0.2f;
            // With boundaryZ 43.5, z 43.5 gives 1 and z 43.4 gives 0.
            int targetIndex = playerRoot.position.z >= boundaryZ ? 1 : 0;
            // SetCurrent refuses a locked zone, so a player past the line keeps the old zone and
            // is retried every check.
            if (targetIndex != _current) SetCurrent(targetIndex);
        }

        private float _nextBoundaryCheck;

        /// <summary>
        /// Unlike Enter, this does not teleport, despawn or activate roots. It only changes the
        /// index, applies the mood, raises the event and marks the save dirty.
        /// </summary>
        public void SetCurrent(int index)
        {
            if (index < 0 || index >= zones.Count || index == _current) return;
            var d = zones[index] != null ? zones[index].data : null;
            if (d == null) return;
            if (!IsUnlocked(d.zoneId)) return;
            _current = index;

            if (dayNight != null) dayNight.ApplyZoneMood(d);
            OnZoneChanged?.Invoke(index);
            if (SaveSystem.Instance != null) SaveSystem.Instance.MarkDirty();
        }

        /// <summary>Применяет загруженные данные: открытые зоны и текущую зону.</summary>
        public void ApplyLoaded(IEnumerable<string> unlockedIds, string currentZoneId)
        {
            _unlocked.Clear();
            if (unlockedIds != null)
                foreach (var id in unlockedIds)
                    if (!string.IsNullOrEmpty(id) && !_unlocked.Contains(id)) _unlocked.Add(id);

            // The first zone is always re-added, even when the save lacks it.
            if (zones.Count > 0 && zones[0].data != null && !_unlocked.Contains(zones[0].data.zoneId))
                _unlocked.Add(zones[0].data.zoneId);

            int start = 0;
            if (!string.IsNullOrEmpty(currentZoneId))
                for (int i = 0; i < zones.Count; i++)
                    if (zones[i] != null && zones[i].data != null && zones[i].data.zoneId == currentZoneId) { start = i; break; }
            // Falls back to zone 0 when the saved id matches no zone or that zone is locked.
            if (!IsUnlockedIndex(start)) start = 0;

            Enter(start, savePosition: false);
        }

        /// <summary>
        /// Returns a copy, so callers cannot change the unlocked list.
        /// </summary>
        public List<string> ToSaveList() => new List<string>(_unlocked);

        private void Teleport(Transform spawn)
        {
            if (playerRoot == null || spawn == null) return;
            // The CharacterController is disabled while the transform moves, so it does not carry
            // its old position over the teleport.
            var cc = playerRoot.GetComponent<CharacterController>();
            if (cc != null) cc.enabled = false;
            playerRoot.position = spawn.position;
            playerRoot.rotation = spawn.rotation;
            if (cc != null) cc.enabled = true;
        }
    }
}
