/*
 * Plays the racing game through typed host commands (click, press, hold, wait, scroll, set) and
 * checks three things after each step: the screen text, the live RaceGame in the scene, and the
 * JSON save in the test's own data folder. The scripts build on each other. Level1 reaches the
 * race, Level1ToFinish adds the timed corner turns, and IntoTheBarrier steers off early. StartWith
 * writes a save before the menu loads, so a test can begin with set progress. Game state is read
 * between Play calls, so the order of calls decides what each assertion sees.
 */
using System.IO;
using KrutoiPovorot;
using UnityEngine;
using Xunit;

namespace Games.Tests
{
    /// <summary>The jobs K1–K8 of «Крутой поворот», played on typed input through its example scenes.</summary>
    public class KrutoiPovorotJobTests : HostTest
    {
        /// <summary>
        /// The waits in the longer scripts count from the end of this 3-second wait after СТАРТ.
        /// </summary>
        const string Level1 = "click ИГРАТЬ\nclick СТАРТ\nwait 3";
        /// <summary>Level 1 to the finish: the car drives itself, the player turns at the five corners.</summary>
        const string Level1ToFinish = Level1 + "\nwait 5.43\nhold D 0.9\nwait 4.85\nhold A 0.9\nwait 4.85\nhold A 0.9\nwait 4.85\nhold D 0.9\nwait 4.85\nhold D 0.9\nwait 8";
        /// <summary>
        /// The right turn comes at 3.2 s, earlier than the first corner's 5.43 s and half as long
        /// as a corner turn, so the car runs into the barrier K06 expects.
        /// </summary>
        const string IntoTheBarrier = Level1 + "\nwait 3.2\nhold D 0.45\nwait 4.3";

        /// <summary>
        /// Looked up on every read rather than stored, so reads after a scene change go to whatever
        /// RaceGame the loaded scene holds.
        /// </summary>
        static RaceGame Game => Object.FindFirstObjectByType<RaceGame>();
        /// <summary>
        /// File.ReadAllText throws if the game has not saved yet.
        /// </summary>
        string SaveText => File.ReadAllText(Path.Combine(DataDir, "krutoi_povorot_save.json"));

        void StartWith(ProgressData progress)
        {
            // JsonUtility writes compact JSON, while the SaveText checks expect a space after each
            // colon. Those checks therefore pass only after the game has saved the file again
            // itself.
            File.WriteAllText(Path.Combine(DataDir, "krutoi_povorot_save.json"), JsonUtility.ToJson(progress));
            StartKrutoiPovorot();
        }

        [Fact]
        public void K01_MenuLevelSelectCreditsAndExit()
        {
            StartKrutoiPovorot();
            Play("click РАЗРАБОТЧИКИ");
            Assert.Contains("pixel_quill", Screen());
            Play("click НАЗАД\nclick ИГРАТЬ");
            string select = Screen();
            Assert.Contains("12 поворотов | Технический маршрут", select);
            Assert.Contains("Рекорда пока нет", select);
            // СТАРТ #3 lands on level index 2, so level indexes count from zero.
            Play("click СТАРТ #3");
            Assert.Equal(2, Game.currentLevelIndex);
            Assert.Equal(RaceState.Countdown, Game.State);
            Play("click ПАУЗА\nwait 3\npress Escape\nclick МЕНЮ\nclick ВЫХОД");
            Assert.True(TextHost.Quitting);
        }

        [Fact]
        public void K02_RaceLevelOneToTheFinishKeepsTheRecord()
        {
            StartKrutoiPovorot();
            Play(Level1);
            // The first corner hint points right, matching the first hold D of the finishing
            // script.
            Assert.Contains("ПОВОРОТ НАПРАВО →", Screen());
            // Plays only the corner part, since Level1 has already run.
            Play(Level1ToFinish.Substring(Level1.Length));
            Assert.Equal(RaceState.Finished, Game.State);
            string result = Screen();
            Assert.Contains("ОШИБОК    0", result);
            Assert.Contains("МНОЖИТЕЛЬ    ×2.0", result);
            Assert.Contains("В КОШЕЛЁК    +" + Game.Pumpkins, result);
            Assert.True(Game.Pumpkins > 0);
            float record = Game.GetBestTime(0);
            // The script spans 5.43 + 0.9 + 4 × (4.85 + 0.9) + 8 = 37.33 s after the countdown. A
            // record between 30 and 45 s means the finish came during the last 8-second wait.
            Assert.InRange(record, 30f, 45f);
            Assert.Contains("\"wallet\": " + Game.Pumpkins, SaveText);

            // СЛЕДУЮЩИЙ moves straight on to level index 1.
            Play("click СЛЕДУЮЩИЙ");
            Assert.Equal(1, Game.currentLevelIndex);
            Play("press Escape\nwait 3\npress Escape\nclick МЕНЮ\nclick ИГРАТЬ");
            Assert.Contains("Рекорд: 00:", Screen());
        }

        [Fact]
        public void K03_CamerasFollowTheRouteTheWheelAndTheCar()
        {
            StartKrutoiPovorot();
            // Scrolling in the menu moves the route view to camera 02 of three.
            Play("scroll 1");
            Assert.Contains("[GUI] CAM 02 / 03", Screen());
            var switcher = Object.FindFirstObjectByType<RoadCameraSwitcher>();
            // Switching the switcher off and on runs its enable handling again, which must keep
            // the chosen camera, the second, as the only one enabled.
            switcher.enabled = false;
            switcher.enabled = true;
            Assert.Equal(new[] { false, true, false }, System.Array.ConvertAll(switcher.cameras, c => c.enabled));
            // The race keeps its own camera index: 1 after the first corner, then 2 after one
            // scroll.
            Play(Level1 + "\nwait 5.43\nhold D 0.9\nwait 2");
            Assert.Equal(1, Game.CameraIndex);
            Play("scroll 1");
            Assert.Equal(2, Game.CameraIndex);
            var camera = Game.cameras[Game.CameraIndex];
            Assert.True(camera.enabled);
            Vector3 toCar = (Game.car.transform.position + Vector3.up * 0.15f - camera.transform.position).normalized;
            // A dot product above 0.99 means the camera points within about 8 degrees of a spot
            // 0.15 above the car.
            Assert.True(Vector3.Dot(camera.transform.forward, toCar) > 0.99f);
            Assert.True(camera.fieldOfView > 61f);
        }

        [Fact]
        public void K04_PauseByKeyOrButtonContinueRestartMenu()
        {
            StartKrutoiPovorot();
            Play(Level1 + "\nwait 1\npress Escape");
            Assert.Equal(RaceState.Paused, Game.State);
            Vector3 held = Game.car.transform.position;
            Play("wait 1");
            // Exact equality, so any movement during the paused second fails the test.
            Assert.Equal(held, Game.car.transform.position);
            Play("click ПРОДОЛЖИТЬ\nwait 0.5");
            Assert.Equal(RaceState.Racing, Game.State);
            Play("click ПАУЗА\nclick НАЧАТЬ ЗАНОВО");
            Assert.Equal(RaceState.Countdown, Game.State);
            // Restarting counts a second attempt and goes back to the countdown.
            Assert.Equal(2, Game.Attempt);
            Play("wait 3\npress Escape\nclick МЕНЮ");
            Assert.True(Game.isMenuScene);
        }

        [Fact]
        public void K05_RebindRefusesTakenKeysEscapeCancelsResetRestores()
        {
            StartKrutoiPovorot();
            Play("click НАСТРОЙКИ\nclick УПРАВЛЕНИЕ\nclick A");
            Assert.Contains("НАЖМИ КЛАВИШУ...", Screen());
            // D is already the right-turn key, so it is refused.
            Play("press D");
            Assert.Contains("Эта клавиша уже занята. Выбери другую.", Screen());
            // Escape cancels the binding instead of being taken as the new key.
            Play("press Escape");
            Assert.Contains("Назначение отменено", Screen());
            // J is free, so it goes both to the save and to the car's input.
            Play("click A\npress J\nclick РУЛЬ МЫШЬЮ: ВКЛ");
            Assert.Equal("J", Game.save.leftKey);
            Assert.Equal("J", Game.car.leftKey);
            Assert.False(Game.save.mouseSteering);
            Assert.Contains("\"leftKey\": \"J\"", SaveText);
            Play("click СБРОСИТЬ УПРАВЛЕНИЕ");
            Assert.Contains("Управление восстановлено", Screen());
            Assert.Equal("A", Game.save.leftKey);
            Assert.True(Game.save.mouseSteering);
        }

        [Fact]
        public void K06_AStuckCarIsOfferedAPushBack()
        {
            StartKrutoiPovorot();
            Play(IntoTheBarrier);
            Assert.Equal("Barrier", Game.car.LastHitName);
            Assert.Contains("ЗАСТРЯЛ?  [R]  ТОЛКНУТЬ НАЗАД", Screen());
            float stuckAt = Game.car.transform.position.z;
            // The push has to move the car back more than 0.2 along z within 0.3 s, and it hides
            // the offer.
            Play("click ЗАСТРЯЛ?  [R]  ТОЛКНУТЬ НАЗАД\nwait 0.3");
            Assert.True(Game.car.transform.position.z < stuckAt - 0.2f);
            Assert.DoesNotContain("ЗАСТРЯЛ?", Screen());
            Play("wait 2\nhold A 0.5\nwait 1");
            // After the push the car must be able to get past the barrier and keep going at a
            // speed of 2, to one decimal place.
            Assert.True(Game.car.transform.position.z > stuckAt + 1f);
            Assert.Equal(2f, Game.car.CurrentSpeed, 1);
        }

        [Fact]
        public void K07_WheelsUnlockByPumpkinsEarnedAndComeFromTheTheme()
        {
            // A lifetime of 60 opens the first extra wheel but not the one that needs 150. The
            // wallet of 12 is shown separately from the lifetime total.
            StartWith(new ProgressData { lifetime = 60, wallet = 12 });
            Play("click РУЛИ");
            string wheels = Screen();
            Assert.Contains("ТЫКВЫ: 12    •    ВСЕГО ЗАРАБОТАНО: 60", wheels);
            Assert.Contains("ЗАКРЫТО | Нужно всего 150 тыкв", wheels);
            Play("click ВЫБРАТЬ");
            Assert.Equal(1, Game.save.selectedWheel);
            Assert.Equal("wheel_50", Game.wheelSkins[1].name);
            Assert.Equal("pumpkin", Game.pumpkinIcon.name);
            Assert.Contains("\"selectedWheel\": 1", SaveText);

            // A second StartWith replaces the save and reloads the scene within the same test.
            StartWith(new ProgressData { lifetime = 150 });
            Play("click РУЛИ\nclick ВЫБРАТЬ #2");
            Assert.Equal(2, Game.save.selectedWheel);
        }

        [Fact]
        public void K08_SettingsSlidersHintsAndResetAfterASecondClick()
        {
            StartWith(new ProgressData { wallet = 20, lifetime = 20 });
            // The first click on СБРОС ПРОГРЕССА only arms the reset, so the wallet is still 20.
            Play("click НАСТРОЙКИ\nset МУЗЫКА 0.3\nset ОКРУЖЕНИЕ 0.1\nclick ПОДСКАЗКИ: ВКЛ\nclick СБРОС ПРОГРЕССА");
            string settings = Screen();
            Assert.Contains("30%", settings);
            Assert.Contains("ПОДСКАЗКИ: ВЫКЛ", settings);
            Assert.Equal(20, Game.save.wallet);
            // The reset happens only after the second click, on the relabelled button.
            Play("click НАЖМИ ЕЩЁ РАЗ ДЛЯ СБРОСА\nclick НАЗАД");
            Assert.Equal(0, Game.save.wallet);
            string saved = SaveText;
            Assert.Contains("\"music\": 0.3", saved);
            Assert.Contains("\"ambience\": 0.1", saved);
            Assert.Contains("\"hints\": false", saved);
            Assert.Contains("\"lifetime\": 0", saved);
        }
    }
}
