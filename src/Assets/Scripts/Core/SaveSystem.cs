/*
 * Persists progress as JSON under Application.persistentDataPath. Collect snapshots the assigned
 * managers and the player transform into SaveData. SaveNow writes that snapshot through a temp
 * file, and Load with LoadAndApply reads it back and pushes it into the same managers in a fixed
 * order. Saves are triggered by MarkDirty after a delay, by a periodic timer, and on focus loss,
 * pause and quit. The dirty flag and the periodic timestamp are shared, so one save path resets
 * the other.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace Valtanex
{
    /// <summary>
    /// Сохранение: ресурс, карты, могилы, зоны, колода, внешность, время суток, позиция.
    /// Версия 2: добавлены deckIds, unlockedZones, graveStyle, graveStyleIds, timeOfDay.
    /// v1 читается с фоллбэком по умолчанию.
    /// </summary>
    public class SaveSystem : MonoBehaviour
    {
        [Header("Ссылки")]
        public EconomyManager economy;
        public CardPool cardPool;
        public PlayerProfile profile;
        public MemDatabase database;
        public Transform playerRoot;
        public GraveManager graveManager;

        [Header("Колода, зоны, склеп, время суток")]
        public DeckManager deckManager;
        public ZoneManager zoneManager;
        public GraveStyleManager graveStyles;
        public DayNightCycle dayNight;

        [Header("Настройки")]
        public string fileName = "save.json";
        public float autoSaveDelay = 1f;
        public bool autoSaveEnabled = true;

        [Tooltip("Принудительное сохранение раз в N секунд, даже если ничего не менялось. Так позиция игрока не теряется при вылете.")]
        public float periodicSaveInterval = 25f;

        /// <summary>
        /// Holds the last SaveSystem to wake. OnDestroy clears it only if it still points at this
        /// one.
        /// </summary>
        public static SaveSystem Instance { get; private set; }

        public string SavePath => Path.Combine(Application.persistentDataPath, fileName);

        /// <summary>
        /// Each save is written here first and then swapped into SavePath.
        /// </summary>
        private string TempPath => SavePath + ".tmp";

        private void Awake()
        {
            Instance = this;
        }

        private void OnDestroy()
        {
            if (Instance == this)
            {
                Instance = null;
            }
        }

        public bool HasSaveFile => File.Exists(SavePath);

        public event Action OnSaved;

        private bool _dirty;
        private float _dirtySince;
        /// <summary>
        /// Starts at 0, so the first periodic save comes once unscaled time reaches the interval.
        /// </summary>
        private float _lastPeriodicSave;

        public void MarkDirty()
        {
            if (!autoSaveEnabled)
            {
                return;
            }

            // Each call restarts the delay, so a burst of changes saves once. Changes at 10.0 s
            // and 10.6 s with a 1 s delay save at 11.6 s or later.
            _dirty = true;
            _dirtySince = Time.unscaledTime;
        }

        private void Update()
        {
            // 1) быстрое отложенное сохранение после изменений
            if (_dirty && Time.unscaledTime - _dirtySince >= autoSaveDelay)
            {
                // Unscaled time keeps both timers running while Time.timeScale is 0. After a
                // delayed save the periodic timer restarts, so the next forced save is a full
                // interval away.
                _dirty = false;
                SaveNow();
                _lastPeriodicSave = Time.unscaledTime;
                return;
            }

            // 2) периодическое принудительное сохранение, чтобы позиция игрока
            //    не терялась при вылете без смены состояния
            if (!autoSaveEnabled || periodicSaveInterval <= 0f)
            {
                return;
            }

            if (Time.unscaledTime - _lastPeriodicSave < periodicSaveInterval)
            {
                return;
            }

            // Clears any pending dirty flag, since this writes the same full snapshot.
            _lastPeriodicSave = Time.unscaledTime;
            _dirty = false;
            SaveNow();
        }

        private void OnApplicationFocus(bool focused)
        {
            // Losing focus, pausing and quitting each save immediately, with no delay.
            if (!focused)
            {
                SaveNow();
            }
        }

        private void OnApplicationPause(bool paused)
        {
            if (paused)
            {
                SaveNow();
            }
        }

        private void OnApplicationQuit()
        {
            SaveNow();
        }

        public SaveData Collect()
        {
            // Missing references fall back to defaults: 25 likes, 30 HP, empty lists, style 0 and
            // time of day 0.25.
            SaveData data = new SaveData
            {
                saveVersion = SaveData.CurrentVersion,
                likes = economy != null ? economy.CurrentLikes : 25,
                playerHp = profile != null ? profile.CurrentHp : 30,
                cards = cardPool != null ? cardPool.ToSaveList() : new List<CardSaveData>(),
                dugGraveIds = graveManager != null ? new List<string>(graveManager.GetDugIds()) : new List<string>(),
                openedSealIds = graveManager != null ? graveManager.GetOpenedSealIds() : new List<string>(),

                deckIds = deckManager != null ? deckManager.ToSaveList() : new List<string>(),
                unlockedZones = zoneManager != null ? zoneManager.ToSaveList() : new List<string>(),
                graveStyle = graveStyles != null ? graveStyles.CurrentIndex : 0,
                graveStyleIds = graveStyles != null ? graveStyles.ToSaveList() : new List<int>(),
                timeOfDay = dayNight != null ? dayNight.timeOfDay : 0.25f
            };

            // zone keeps its SaveData default when no zone is current.
            if (zoneManager != null && zoneManager.Current != null)
            {
                data.zone = zoneManager.Current.zoneId;
            }

            if (playerRoot != null)
            {
                // Only position and yaw are stored, so camera pitch is not restored.
                Vector3 p = playerRoot.position;
                data.playerX = p.x;
                data.playerY = p.y;
                data.playerZ = p.z;
                data.playerYaw = playerRoot.eulerAngles.y;
            }

            return data;
        }

        /// <summary>Atomic save; never leaves a half-written file.</summary>
        public bool SaveNow()
        {
            // In the main menu this returns false and leaves the file untouched.
            GameStateMachine gsm = GameStateMachine.Instance;

            // Ничего не сохраняем до первого появления игрока в мире
            if (gsm != null && gsm.CurrentState == GameState.MainMenu)
            {
                return false;
            }

            try
            {
                string json = JsonUtility.ToJson(Collect(), true);
                File.WriteAllText(TempPath, json);

                // File.Replace needs an existing destination, and File.Move fails when one exists,
                // hence the branch. The null argument means no backup copy is kept.
                if (File.Exists(SavePath))
                {
                    File.Replace(TempPath, SavePath, null);
                }
                else
                {
                    File.Move(TempPath, SavePath);
                }

                OnSaved?.Invoke();
                return true;
            }
            catch (Exception e)
            {
                // A failure while collecting, serialising or writing is logged, the leftover temp
                // file is removed and false is returned. OnSaved fires only on success.
                Debug.LogError("[SaveSystem] Save failed: " + e.Message);

                TryDelete(TempPath);
                return false;
            }
        }

        /// <summary>
        /// Deletion errors are logged as warnings and swallowed, so callers never see an exception.
        /// </summary>
        private static void TryDelete(string path)
        {
            try
            {
                if (File.Exists(path))
                {
                    File.Delete(path);
                }
            }
            catch (Exception e)
            {
                Debug.LogWarning("[SaveSystem] Не удалось удалить " + path + ": " + e.Message);
            }
        }

        /// <summary>
        /// Returns null rather than throwing for a missing file, a parse that yields null, an
        /// unsupported version or any exception. Callers treat each of these as having no save.
        /// </summary>
        public SaveData Load()
        {
            if (!HasSaveFile)
            {
                return null;
            }

            try
            {
                string json = File.ReadAllText(SavePath);
                SaveData data = JsonUtility.FromJson<SaveData>(json);

                if (data == null)
                {
                    // Битый/неполный файл — лучше начать заново, чем крашиться
                    Debug.LogWarning("[SaveSystem] Сохранение повреждено — считаю, что его нет.");
                    return null;
                }

                // Migration runs before the version check, so a v1 file is judged by its state
                // after MigrateFrom1.
                if (data.saveVersion == 1)
                {
                    data.MigrateFrom1();
                    Debug.Log("[SaveSystem] Сохранение v1 обновлено до v2.");
                }

                if (!data.IsSupportedVersion)
                {
                    Debug.LogWarning(
                        $"[SaveSystem] Версия сохранения {data.saveVersion} не поддерживается ({SaveData.CurrentVersion}).");
                    return null;
                }

                return data;
            }
            catch (Exception e)
            {
                Debug.LogError("[SaveSystem] Load failed: " + e.Message);
                return null;
            }
        }

        /// <summary>
        /// Returns false and leaves every component untouched when Load yields nothing.
        /// </summary>
        public bool LoadAndApply()
        {
            SaveData data = Load();

            if (data == null)
            {
                return false;
            }

            if (economy != null)
            {
                economy.Init(data.likes);
            }

            if (profile != null)
            {
                // HP is raised to at least 1, so a saved 0 or negative value loads as 1.
                profile.SetHp(Mathf.Max(1, data.playerHp));
            }

            if (cardPool != null)
            {
                cardPool.LoadFrom(data.cards, database);
            }

            // Колода
            if (deckManager != null)
            {
                deckManager.LoadFrom(data.deckIds);
            }

            // Вычищаем отсутствующие карты из колоды
            if (deckManager != null && cardPool != null)
            {
                // The deck is loaded first and then checked against the card pool filled above, so
                // this order must hold.
                deckManager.RemoveMissing(cardPool);
            }

            // Экстерьер могилы
            if (graveStyles != null)
            {
                graveStyles.ApplyLoaded(data.graveStyle, data.graveStyleIds);
            }

            // Время суток
            if (dayNight != null)
            {
                dayNight.SetTime(data.timeOfDay);
            }

            // Разблокированные зоны
            if (zoneManager != null)
            {
                zoneManager.ApplyLoaded(data.unlockedZones, data.zone);
            }

            // Grave state is applied only for a non-empty list. An empty list leaves the graves as
            // they are.
            if (graveManager != null && data.dugGraveIds != null && data.dugGraveIds.Count > 0)
            {
                graveManager.ApplyLoadedDugState(data.dugGraveIds);
            }

            if (graveManager != null && data.openedSealIds != null && data.openedSealIds.Count > 0)
            {
                graveManager.ApplyOpenedSeals(data.openedSealIds);
            }

            if (playerRoot != null)
            {
                CharacterController cc = playerRoot.GetComponent<CharacterController>();

                if (cc != null)
                {
                    // An enabled CharacterController would reassert its own position and undo the
                    // teleport, so it is switched off while the transform is written.
                    cc.enabled = false;
                }

                playerRoot.position = new Vector3(data.playerX, data.playerY, data.playerZ);
                playerRoot.rotation = Quaternion.Euler(0f, data.playerYaw, 0f);

                if (cc != null)
                {
                    cc.enabled = true;
                }
            }

            // Restarting the periodic timer prevents a forced save right after loading.
            _lastPeriodicSave = Time.unscaledTime;
            return true;
        }

        /// <summary>Удалить файл сохранения (Новая игра).</summary>
        public void DeleteSave()
        {
            // Removes the temp file as well as the save, so HasSaveFile is false afterwards unless
            // deletion failed.
            TryDelete(SavePath);
            TryDelete(TempPath);
        }
    }
}
