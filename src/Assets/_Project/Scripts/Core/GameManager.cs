/*
 * Wires the main menu and pause panel events to game-flow handlers in Start and unhooks them on
 * destroy. A new game deletes the save and resets each system to the defaults of a fresh SaveData,
 * while Continue loads the save or re-shows the menu. Both paths then hide the menu, switch to
 * Exploration and start music. Every singleton is null-checked, so an absent one is skipped.
 */
using UnityEngine;

namespace Valtanex
{
    public enum GameState { MainMenu, Exploration, Digging, Choice, Combat, Result }

    public enum SoundGroup { Music, Sfx, UI, Ambience }

    /// <summary>
    /// Старт «Гробовщика»: главное меню, новая игра, продолжение, выход и возврат в меню из паузы.
    /// </summary>
    public class GameManager : MonoBehaviour
    {
        /// <summary>
        /// The panels are read through Instance here, so they must have set it by Start to receive
        /// these handlers.
        /// </summary>
        private void Start()
        {
            MainMenuPanel menu = MainMenuPanel.Instance;
            if (menu != null)
            {
                menu.OnNewGame += NewGame;
                menu.OnContinue += Continue;
                menu.OnExit += Exit;
            }

            if (PausePanel.Instance != null)
            {
                PausePanel.Instance.OnExitToMenu += BackToMenu;
            }

            ShowMenu();
        }

        private void OnDestroy()
        {
            MainMenuPanel menu = MainMenuPanel.Instance;
            if (menu != null)
            {
                menu.OnNewGame -= NewGame;
                menu.OnContinue -= Continue;
                menu.OnExit -= Exit;
            }

            if (PausePanel.Instance != null)
            {
                PausePanel.Instance.OnExitToMenu -= BackToMenu;
            }
        }

        private static void ShowMenu()
        {
            if (MainMenuPanel.Instance != null)
            {
                // The continue option appears only when a save system exists and reports a save
                // file.
                MainMenuPanel.Instance.Show(SaveSystem.Instance != null && SaveSystem.Instance.HasSaveFile);
            }
        }

        /// <summary>Новая игра: сохранение стёрто, всё как в свежем SaveData.</summary>
        private void NewGame()
        {
            // A new SaveData serves only as the source of default likes, HP and time of day.
            SaveData fresh = new SaveData();

            if (SaveSystem.Instance != null) SaveSystem.Instance.DeleteSave();
            if (EconomyManager.Instance != null) EconomyManager.Instance.Init(fresh.likes);
            if (PlayerProfile.Instance != null) PlayerProfile.Instance.SetHp(fresh.playerHp);
            if (CardPool.Instance != null) CardPool.Instance.Clear();
            if (DeckManager.Instance != null) DeckManager.Instance.Clear();
            if (GraveStyleManager.Instance != null) GraveStyleManager.Instance.ResetToStart();
            if (GraveManager.Instance != null) GraveManager.Instance.ResetAll();
            if (DayNightCycle.Instance != null) DayNightCycle.Instance.SetTime(fresh.timeOfDay);
            if (ZoneManager.Instance != null) ZoneManager.Instance.ResetToStart();

            EnterExploration();
        }

        /// <summary>Продолжить: сохранение, которое не читается, не принимается — меню остаётся.</summary>
        private void Continue()
        {
            if (SaveSystem.Instance == null || !SaveSystem.Instance.LoadAndApply())
            {
                // A failed or impossible load re-shows the menu with continue disabled instead of
                // entering play.
                if (MainMenuPanel.Instance != null) MainMenuPanel.Instance.Show(false);
                return;
            }

            EnterExploration();
        }

        private void Exit()
        {
            Application.Quit();
        }

        private void EnterExploration()
        {
            // The menu is hidden before the state change, so it never stays visible over
            // exploration.
            if (MainMenuPanel.Instance != null) MainMenuPanel.Instance.Hide();
            if (GameStateMachine.Instance != null) GameStateMachine.Instance.ChangeState(GameState.Exploration);
            if (AudioManager.Instance != null) AudioManager.Instance.PlayMusic("exploration", 1f);
        }

        private void BackToMenu()
        {
            // The state switches to MainMenu before the menu is shown, and ShowMenu rechecks for a
            // save file to decide whether continue is offered.
            if (GameStateMachine.Instance != null) GameStateMachine.Instance.ChangeState(GameState.MainMenu);
            ShowMenu();
        }
    }
}
