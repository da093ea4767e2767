/*
 * Pauses exploration when Cancel is pressed. Pausing sets Time.timeScale to 0, shows the panel,
 * turns on GameStateMachine's UI block and saves; a second Cancel or the resume button reverses
 * this. While the panel is open, music and effects volumes are edited through AudioManager and
 * feel options through GameSettings. The menu button resumes first, saves again and then calls the
 * OnExitToMenu callback, so time and the UI block are restored before the handoff.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace Valtanex
{
    public class PausePanel : MonoBehaviour
    {
        [Header("Корень")]
        public GameObject root;

        [Header("Кнопки")]
        public Button resumeButton;
        public Button menuButton;

        [Header("Громкость")]
        public Slider musicSlider;
        public Slider sfxSlider;
        public Text musicLabel;
        public Text sfxLabel;

        [Header("Ощущения")]
        public Button shakeButton;
        public Text shakeLabel;
        public Button bobButton;
        public Text bobLabel;
        public Button sensitivityButton;
        public Text sensitivityLabel;

        /// <summary>
        /// A plain delegate field rather than an event, so assigning it replaces any earlier
        /// handler; when it is null, exiting only resumes and saves.
        /// </summary>
        public Action OnExitToMenu;

        public static PausePanel Instance { get; private set; }

        /// <summary>
        /// Guards Pause and Resume, so repeated calls to either are no-ops.
        /// </summary>
        public bool IsPaused { get; private set; }

        private void Awake()
        {
            Instance = this;

            if (resumeButton != null) resumeButton.onClick.AddListener(Resume);
            if (menuButton != null) menuButton.onClick.AddListener(ExitToMenu);

            if (shakeButton != null) shakeButton.onClick.AddListener(ToggleShake);
            if (bobButton != null) bobButton.onClick.AddListener(ToggleBob);
            if (sensitivityButton != null) sensitivityButton.onClick.AddListener(CycleSensitivity);

            if (musicSlider != null)
            {
                musicSlider.onValueChanged.AddListener(OnMusicChanged);
            }
            if (sfxSlider != null)
            {
                sfxSlider.onValueChanged.AddListener(OnSfxChanged);
            }

            if (root != null && root.activeSelf)
            {
                root.SetActive(false);
            }
        }

        private void OnDestroy()
        {
            // Only the two button listeners are removed here; slider and feel listeners stay as
            // added.
            if (resumeButton != null) resumeButton.onClick.RemoveListener(Resume);
            if (menuButton != null) menuButton.onClick.RemoveListener(ExitToMenu);

            if (Instance == this)
            {
                Instance = null;
            }
        }

        private void Update()
        {
            // Once paused, Cancel resumes from any state; pausing itself requires the Exploration
            // state.
            if (!InputFacade.CancelDown)
            {
                return;
            }

            if (IsPaused)
            {
                Resume();
                return;
            }

            GameStateMachine gsm = GameStateMachine.Instance;
            if (gsm == null || gsm.CurrentState != GameState.Exploration)
            {
                return;
            }

            CollectionScreen col = CollectionScreen.Instance;
            // Pausing is skipped while the collection screen is open or reports ClosedThisFrame.
            if (col != null && (col.IsOpen || col.ClosedThisFrame))
            {
                return;
            }

            Pause();
        }

        public void Pause()
        {
            if (IsPaused)
            {
                return;
            }

            IsPaused = true;
            // Update keeps running at timeScale 0, which is what lets Cancel resume.
            Time.timeScale = 0f;

            if (root != null)
            {
                root.SetActive(true);
            }
            if (GameStateMachine.Instance != null)
            {
                GameStateMachine.Instance.SetUiBlock(true);
            }
            if (SaveSystem.Instance != null)
            {
                // The game is saved on every pause, after the UI block is set.
                SaveSystem.Instance.SaveNow();
            }

            // SyncSliders assigns slider.value, which fires OnMusicChanged and OnSfxChanged
            // whenever a slider differed from the stored volume, re-applying that same volume.
            SyncSliders();
            RefreshFeel();
        }

        public void Resume()
        {
            if (!IsPaused)
            {
                return;
            }

            IsPaused = false;
            // Always restores a timeScale of 1, not whatever value was in effect before the pause.
            Time.timeScale = 1f;

            if (root != null)
            {
                root.SetActive(false);
            }
            if (GameStateMachine.Instance != null)
            {
                GameStateMachine.Instance.SetUiBlock(false);
            }
        }

        private void ExitToMenu()
        {
            // Resume runs first, so timeScale is 1 and the UI block is cleared before the save and
            // the handoff; when not paused, it returns without changing anything.
            Resume();
            if (SaveSystem.Instance != null)
            {
                SaveSystem.Instance.SaveNow();
            }
            if (OnExitToMenu != null)
            {
                OnExitToMenu();
            }
        }

        /// <summary>
        /// Each slider is skipped when AudioManager is missing, and UpdateLabels then returns early
        /// as well.
        /// </summary>
        private void SyncSliders()
        {
            AudioManager am = AudioManager.Instance;
            if (musicSlider != null && am != null)
            {
                musicSlider.minValue = 0f;
                musicSlider.maxValue = 1f;
                musicSlider.value = am.musicVolume;
            }
            if (sfxSlider != null && am != null)
            {
                sfxSlider.minValue = 0f;
                sfxSlider.maxValue = 1f;
                sfxSlider.value = am.sfxVolume;
            }
            UpdateLabels();
        }

        private void ToggleShake()
        {
            GameSettings.ToggleShake();
            RefreshFeel();
        }

        private void ToggleBob()
        {
            GameSettings.ToggleBob();
            RefreshFeel();
        }

        private void CycleSensitivity()
        {
            GameSettings.CycleSensitivity();
            RefreshFeel();
        }

        private void RefreshFeel()
        {
            if (shakeLabel != null) shakeLabel.text = GameSettings.ShakeLabel;
            if (bobLabel != null) bobLabel.text = GameSettings.BobLabel;
            if (sensitivityLabel != null) sensitivityLabel.text = GameSettings.SensitivityLabel;
        }

        private void OnMusicChanged(float value)
        {
            if (AudioManager.Instance != null)
            {
                AudioManager.Instance.SetVolume(SoundGroup.Music, value);
            }
            UpdateLabels();
        }

        private void OnSfxChanged(float value)
        {
            if (AudioManager.Instance != null)
            {
                AudioManager.Instance.SetVolume(SoundGroup.Sfx, value);
            }
            UpdateLabels();
        }

        /// <summary>
        /// The percent is the volume times 100, rounded; for example, 0.8 shows as 80.
        /// </summary>
        private void UpdateLabels()
        {
            AudioManager am = AudioManager.Instance;
            if (am == null)
            {
                return;
            }

            if (musicLabel != null)
            {
                musicLabel.text = string.Format("Музыка: {0}%", Mathf.RoundToInt(am.musicVolume * 100f));
            }
            if (sfxLabel != null)
            {
                sfxLabel.text = string.Format("Звуки: {0}%", Mathf.RoundToInt(am.sfxVolume * 100f));
            }
        }
    }
}
