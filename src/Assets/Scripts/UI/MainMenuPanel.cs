/*
 * Runs the main menu. Awake wires every assigned button and slider and hides the root. Show later
 * opens the menu on the main group, sets the continue button from whether a save exists, and
 * refreshes settings and credits. The main, settings and developers groups are switched through
 * OpenSettings, OpenDevelopers and BackToMain so that one of them is visible at a time, and Cancel
 * returns from a sub-group to main. Feel options go through GameSettings and volumes through
 * AudioManager, while menu choices leave as the OnNewGame, OnContinue and OnExit events. Music and
 * effects on/off state is kept here and is re-derived from AudioManager volumes on each settings
 * refresh.
 */
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using UnityEngine.UI;

namespace Valtanex
{
    public class MainMenuPanel : MonoBehaviour
    {
        /// <summary>
        /// Parent of all menu content; its activeSelf is what IsOpen reports, and Awake deactivates
        /// it until Show runs.
        /// </summary>
        [Header("Корень и группы")]
        public GameObject root;
        [Tooltip("Группа с кнопками главного меню.")]
        public GameObject mainGroup;
        public GameObject settingsGroup;
        public GameObject developersGroup;

        [Header("Кнопки главного меню")]
        public Button playButton;
        public Button continueButton;
        public Button settingsButton;
        public Button developersButton;
        public Button exitButton;

        [Header("Тексты главного меню")]
        public Text continueLabel;
        /// <summary>
        /// Shows the no-save notice, the caller's summary, or a generic found-save line, chosen in
        /// Show.
        /// </summary>
        public Text infoText;

        [Header("Настройки")]
        public Slider musicSlider;
        public Slider sfxSlider;
        public Text musicLabel;
        public Text sfxLabel;
        public Button musicToggleButton;
        public Text musicToggleLabel;
        public Button sfxToggleButton;
        public Text sfxToggleLabel;
        public Button settingsCloseButton;

        [Header("Ощущения")]
        public Button shakeButton;
        public Text shakeLabel;
        public Button bobButton;
        public Text bobLabel;
        public Button fovButton;
        public Text fovLabel;
        public Button sensitivityButton;
        public Text sensitivityLabel;

        [Header("Разработчики")]
        public Text developersText;
        public Button developersCloseButton;

        [Header("Низ экрана")]
        public Text versionText;

        /// <summary>
        /// One role and name pair in the inspector-edited credits list; a blank or whitespace-only
        /// role or name falls back to placeholder text in RefreshDevelopers, and the defaults here
        /// fill newly added entries.
        /// </summary>
        [Serializable]
        public class DevEntry
        {
            public string role = "Программист";
            public string name = "Имя";
        }

        /// <summary>
        /// A null or empty list shows a hint instead of credits, and null elements are skipped.
        /// </summary>
        public List<DevEntry> developers = new List<DevEntry>();

        /// <summary>
        /// Set in every Awake, so the last panel to wake wins; only that same panel's OnDestroy
        /// clears it.
        /// </summary>
        public static MainMenuPanel Instance { get; private set; }

        /// <summary>
        /// Raised with no arguments; with no subscribers the matching button only plays the click.
        /// </summary>
        public event Action OnNewGame;
        public event Action OnContinue;
        public event Action OnExit;

        /// <summary>
        /// Written to versionText each time Show runs.
        /// </summary>
        public string version = "MVP 0.21";

        /// <summary>
        /// On/off flags for music and effects, plus the last non-zero volumes to restore when a
        /// sound is toggled back on; a volume at or below 0.001 counts as off.
        /// </summary>
        private bool _musicOn = true;
        private float _savedMusicVolume = 0.55f;
        private bool _sfxOn = true;
        private float _savedSfxVolume = 0.8f;

        /// <summary>
        /// Uses activeSelf, so a root whose parent is inactive still counts as open; with no root
        /// assigned the menu is never open, and Update ignores Cancel.
        /// </summary>
        private bool IsOpen
        {
            get { return root != null && root.activeSelf; }
        }

        private void Awake()
        {
            // Each listener is added behind a null check, so any control left unassigned simply
            // stays inert.
            Instance = this;

            if (playButton != null) playButton.onClick.AddListener(HandlePlay);
            if (continueButton != null) continueButton.onClick.AddListener(HandleContinue);
            if (exitButton != null) exitButton.onClick.AddListener(HandleExit);

            if (settingsButton != null) settingsButton.onClick.AddListener(OpenSettings);
            if (developersButton != null) developersButton.onClick.AddListener(OpenDevelopers);

            if (settingsCloseButton != null) settingsCloseButton.onClick.AddListener(BackToMain);
            if (developersCloseButton != null) developersCloseButton.onClick.AddListener(BackToMain);

            if (shakeButton != null) shakeButton.onClick.AddListener(ToggleShake);
            if (bobButton != null) bobButton.onClick.AddListener(ToggleBob);
            if (fovButton != null) fovButton.onClick.AddListener(ToggleFov);
            if (sensitivityButton != null) sensitivityButton.onClick.AddListener(CycleSensitivity);

            if (musicToggleButton != null) musicToggleButton.onClick.AddListener(ToggleMusic);
            if (sfxToggleButton != null) sfxToggleButton.onClick.AddListener(ToggleSfx);

            if (musicSlider != null)
            {
                // Pins the range to 0 to 1, so slider values go straight to SetVolume, and
                // UpdateLabels turns them into percents by multiplying by 100.
                musicSlider.minValue = 0f;
                musicSlider.maxValue = 1f;
                musicSlider.onValueChanged.AddListener(OnMusicSlider);
            }

            if (sfxSlider != null)
            {
                sfxSlider.minValue = 0f;
                sfxSlider.maxValue = 1f;
                sfxSlider.onValueChanged.AddListener(OnSfxSlider);
            }

            // The menu starts hidden whatever its state in the scene, and it appears only through
            // Show.
            if (root != null && root.activeSelf)
            {
                root.SetActive(false);
            }
        }

        private void OnDestroy()
        {
            if (Instance == this)
            {
                Instance = null;
            }
        }

        private void Update()
        {
            if (!IsOpen)
            {
                return;
            }

            // Cancel on the main group does nothing; it only leaves settings or developers.
            if (InputFacade.CancelDown)
            {
                bool inSubGroup = IsGroupActive(settingsGroup) || IsGroupActive(developersGroup);
                if (inSubGroup)
                {
                    BackToMain();
                }
            }
        }

        /// <summary>
        /// hasSave drives the continue button and the info text, and summary is used only when a
        /// save exists and the summary is non-empty; for example, Show(true, null) gives the
        /// generic found-save line. BackToMain runs first, so reopening always lands on the main
        /// group.
        /// </summary>
        public void Show(bool hasSave, string summary = null)
        {
            if (root != null) root.SetActive(true);
            BackToMain();

            if (continueButton != null)
            {
                continueButton.interactable = hasSave;
            }

            if (continueLabel != null)
            {
                // The label is a separate Text that interactable does not recolor, so it is set to
                // grey here when there is no save.
                continueLabel.color = hasSave ? Color.white : new Color(0.45f, 0.45f, 0.5f);
            }

            if (infoText != null)
            {
                if (!hasSave)
                {
                    infoText.text = "Сохранений нет — начни новую игру";
                }
                else if (!string.IsNullOrEmpty(summary))
                {
                    infoText.text = summary;
                }
                else
                {
                    infoText.text = "Сохранение найдено";
                }
            }

            if (versionText != null)
            {
                versionText.text = version;
            }

            // Settings and credits are refreshed while their groups are hidden, so their values
            // are current when opened; this also re-reads the on/off flags from AudioManager.
            RefreshSettingsUi();
            RefreshDevelopers();
        }

        public void Hide()
        {
            if (root != null) root.SetActive(false);
        }

        /// <summary>
        /// The click plays before the groups switch, and the refresh loads volumes without
        /// notifying the sliders, so opening does not call SetVolume.
        /// </summary>
        public void OpenSettings()
        {
            Click();
            SetGroup(mainGroup, false);
            SetGroup(settingsGroup, true);
            SetGroup(developersGroup, false);
            RefreshSettingsUi();
        }

        public void OpenDevelopers()
        {
            Click();
            SetGroup(mainGroup, false);
            SetGroup(settingsGroup, false);
            SetGroup(developersGroup, true);
            RefreshDevelopers();
        }

        /// <summary>
        /// Plays no click, so Show and the Cancel key can call it silently; both close buttons also
        /// route here.
        /// </summary>
        public void BackToMain()
        {
            SetGroup(mainGroup, true);
            SetGroup(settingsGroup, false);
            SetGroup(developersGroup, false);
        }

        private static bool IsGroupActive(GameObject group)
        {
            return group != null && group.activeSelf;
        }

        /// <summary>
        /// Null groups are ignored, and SetActive is only called when the state actually changes.
        /// </summary>
        private static void SetGroup(GameObject group, bool value)
        {
            if (group == null)
            {
                return;
            }
            if (group.activeSelf != value)
            {
                group.SetActive(value);
            }
        }

        private void ToggleShake()
        {
            // The setting changes first, so RefreshFeelUi reads the updated label; the other feel
            // handlers follow the same order.
            GameSettings.ToggleShake();
            Click();
            RefreshFeelUi();
        }

        private void ToggleBob()
        {
            GameSettings.ToggleBob();
            Click();
            RefreshFeelUi();
        }

        private void ToggleFov()
        {
            GameSettings.ToggleFov();
            Click();
            RefreshFeelUi();
        }

        private void CycleSensitivity()
        {
            GameSettings.CycleSensitivity();
            Click();
            RefreshFeelUi();
        }

        /// <summary>
        /// Reads display text directly from GameSettings each time, with nothing cached here.
        /// </summary>
        private void RefreshFeelUi()
        {
            if (shakeLabel != null) shakeLabel.text = GameSettings.ShakeLabel;
            if (bobLabel != null) bobLabel.text = GameSettings.BobLabel;
            if (fovLabel != null) fovLabel.text = GameSettings.FovLabel;
            if (sensitivityLabel != null) sensitivityLabel.text = GameSettings.SensitivityLabel;
        }

        private void RefreshSettingsUi()
        {
            RefreshFeelUi();

            // Feel labels are still refreshed, but without an AudioManager the sliders, volume
            // labels and on/off flags keep their previous values.
            AudioManager am = AudioManager.Instance;
            if (am == null)
            {
                return;
            }

            if (musicSlider != null)
            {
                // SetValueWithoutNotify keeps OnMusicSlider and OnSfxSlider from firing; otherwise
                // they would call SetVolume and, for effects, play a click.
                musicSlider.SetValueWithoutNotify(am.musicVolume);
            }
            if (sfxSlider != null)
            {
                sfxSlider.SetValueWithoutNotify(am.sfxVolume);
            }

            // A zero volume keeps the earlier saved value so a later toggle can restore it; for
            // example, music at 0 with 0.4 saved keeps 0.4 and reads as off.
            _savedMusicVolume = am.musicVolume > 0f ? am.musicVolume : _savedMusicVolume;
            _savedSfxVolume = am.sfxVolume > 0f ? am.sfxVolume : _savedSfxVolume;
            _musicOn = am.musicVolume > 0.001f;
            _sfxOn = am.sfxVolume > 0.001f;
            UpdateLabels();
        }

        private void UpdateLabels()
        {
            AudioManager am = AudioManager.Instance;
            if (am == null)
            {
                return;
            }

            if (musicLabel != null)
            {
                musicLabel.text = string.Format("Громкость музыки: {0}%", Mathf.RoundToInt(am.musicVolume * 100f));
            }
            if (sfxLabel != null)
            {
                sfxLabel.text = string.Format("Громкость эффектов: {0}%", Mathf.RoundToInt(am.sfxVolume * 100f));
            }

            if (musicToggleLabel != null)
            {
                musicToggleLabel.text = _musicOn ? "Музыка: вкл" : "Музыка: выкл";
            }
            if (sfxToggleLabel != null)
            {
                sfxToggleLabel.text = _sfxOn ? "Звуки: вкл" : "Звуки: выкл";
            }
        }

        /// <summary>
        /// Dragging to 0 turns music off without overwriting the saved volume, and any value above
        /// 0.001 becomes the new restore point.
        /// </summary>
        private void OnMusicSlider(float value)
        {
            if (AudioManager.Instance == null)
            {
                return;
            }

            AudioManager.Instance.SetVolume(SoundGroup.Music, value);
            _musicOn = value > 0.001f;
            if (_musicOn)
            {
                _savedMusicVolume = value;
            }
            UpdateLabels();
        }

        private void OnSfxSlider(float value)
        {
            if (AudioManager.Instance == null)
            {
                return;
            }

            AudioManager.Instance.SetVolume(SoundGroup.Sfx, value);
            _sfxOn = value > 0.001f;
            if (_sfxOn)
            {
                _savedSfxVolume = value;
            }
            UpdateLabels();
            // Plays a click on every value change, including each step of a drag.
            Click();
        }

        /// <summary>
        /// Switching on restores the saved volume with a floor of 0.05: a saved 0.4 gives 0.4, and
        /// a saved 0.02 gives 0.05. The slider is then set from AudioManager without notify, so
        /// OnMusicSlider does not run again.
        /// </summary>
        private void ToggleMusic()
        {
            AudioManager am = AudioManager.Instance;
            if (am == null)
            {
                return;
            }

            _musicOn = !_musicOn;
            am.SetVolume(SoundGroup.Music, _musicOn ? Mathf.Max(0.05f, _savedMusicVolume) : 0f);

            if (musicSlider != null)
            {
                musicSlider.SetValueWithoutNotify(am.musicVolume);
            }
            UpdateLabels();
            Click();
        }

        private void ToggleSfx()
        {
            AudioManager am = AudioManager.Instance;
            if (am == null)
            {
                return;
            }

            _sfxOn = !_sfxOn;
            // Effects use the same restore rule as ToggleMusic, including the 0.05 floor.
            am.SetVolume(SoundGroup.Sfx, _sfxOn ? Mathf.Max(0.05f, _savedSfxVolume) : 0f);

            if (sfxSlider != null)
            {
                sfxSlider.SetValueWithoutNotify(am.sfxVolume);
            }
            UpdateLabels();
            Click();
        }

        /// <summary>
        /// Builds one block per entry: the role, a newline, then the name inside a rich-text color
        /// tag, with a blank line between blocks. For example, two entries give role1, name1, a
        /// blank line, role2, name2.
        /// </summary>
        private void RefreshDevelopers()
        {
            if (developersText == null)
            {
                return;
            }

            if (developers == null || developers.Count == 0)
            {
                developersText.text = "Здесь появятся имена команды — заполни список в инспекторе.";
                return;
            }

            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < developers.Count; i++)
            {
                DevEntry d = developers[i];
                if (d == null)
                {
                    continue;
                }

                string role = string.IsNullOrWhiteSpace(d.role) ? "—" : d.role;
                string name = string.IsNullOrWhiteSpace(d.name) ? "вакантно" : d.name;
                sb.Append(role).Append('\n');
                sb.Append("<color=#B9BDC7>").Append(name).Append("</color>");
                if (i < developers.Count - 1)
                {
                    sb.Append("\n\n");
                }
            }
            developersText.text = sb.ToString();
        }

        private void HandlePlay()
        {
            Click();
            if (OnNewGame != null)
            {
                OnNewGame();
            }
        }

        private void HandleContinue()
        {
            // Returns without even a click while the button is disabled for lack of a save.
            if (continueButton != null && !continueButton.interactable)
            {
                return;
            }

            Click();
            if (OnContinue != null)
            {
                OnContinue();
            }
        }

        private void HandleExit()
        {
            Click();
            if (OnExit != null)
            {
                OnExit();
            }
        }

        /// <summary>
        /// Does nothing when no AudioManager exists; most menu actions call it.
        /// </summary>
        private static void Click()
        {
            if (AudioManager.Instance != null)
            {
                AudioManager.Instance.PlayUI("ui_click");
            }
        }
    }
}
