using System.IO;
using System.Linq;
using UnityEngine;
using Valtanex;
using Xunit;

namespace Games.Tests
{
    /// <summary>The jobs G1–G14 of «Гробовщик», played on typed input through its example scene.</summary>
    public class GravediggerJobTests : HostTest
    {
        const string NewGame = "click Новая игра";
        const string ToDoge = "hold A 0.625\nmouse 0 -5\nwait 0.2";
        const string ToTroll = "hold D 0.625\nmouse 0 -5\nwait 0.2";
        const string ToGrumpy = "hold A 1.375\nmouse 0 -5\nwait 0.2";
        const string ToSeal = "hold D 1.375\nmouse 0 -5\nwait 0.2";
        const string Dig = "hold E 2.3\nwait 1.5";

        static GameState State => GameStateMachine.Instance.CurrentState;
        static int Likes => EconomyManager.Instance.CurrentLikes;
        static Transform Player => GameObject.Find("Player").transform;
        string SavePath => Path.Combine(DataDir, "save.json");

        public GravediggerJobTests() => StartGravedigger();

        [Fact]
        public void G01_NewGameStartsFreshAndContinueIsOffWithoutSave()
        {
            Assert.Contains("Сохранений нет — начни новую игру", Screen());
            Play("click Продолжить");
            Assert.Contains("нет кнопки «Продолжить»", Output.ToString());

            Play(NewGame);
            Assert.Equal(GameState.Exploration, State);
            Assert.Equal(25, Likes);
            Assert.Equal(30, PlayerProfile.Instance.CurrentHp);
            Assert.Equal(0, CardPool.Instance.Count);
            Assert.Contains("Кладбище  ·  могил: 6/6", Screen());

            // Печать, вскрытая в прошлой игре, в новой снова закрыта.
            Play(ToSeal + "\npress E\npress Escape\nclick Выйти в меню\n" + NewGame + "\nhold D 1.375\nwait 0.2");
            Assert.Contains("E — вскрыть печать за 10 лайков", Screen());
        }

        [Fact]
        public void G02_ContinueLoadsWhatTheGameSaved()
        {
            Play(NewGame + "\n" + ToSeal + "\npress E\nhold A 0.75\nwait 0.2\n" + Dig + "\npress Alpha2\npress Escape\nclick Выйти в меню");
            Assert.True(File.Exists(SavePath));

            StartGravedigger();
            Play("click Продолжить");
            Assert.Equal(GameState.Exploration, State);
            Assert.Equal(0, Likes);
            Assert.True(CardPool.Instance.Has("troll"));
            Assert.Equal(2.5f, Player.position.x, 1);
            Assert.Contains("Кладбище  ·  могил: 5/6", Screen());
            Play("wait 30.5");
            Assert.Contains("Кладбище  ·  могил: 6/6", Screen());
        }

        [Fact]
        public void G03_MenuSettingsAreKept()
        {
            bool shake = GameSettings.ShakeEnabled;
            Play("click Настройки\nset Музыка 0.3\nclick Звуки: вкл\nclick " + GameSettings.ShakeLabel + "\nclick " + GameSettings.SensitivityLabel);
            string screen = Screen();
            Assert.Contains("Громкость музыки: 30%", screen);
            Assert.Contains("Звуки: выкл", screen);
            Assert.Equal(0f, AudioManager.Instance.sfxVolume);
            Assert.NotEqual(shake, GameSettings.ShakeEnabled);
            Assert.Contains(GameSettings.SensitivityLabel, screen);
            string prefs = File.ReadAllText(Path.Combine(DataDir, "PlayerPrefs.json"));
            Assert.Contains("\"vol_music\":0.3", prefs);
            Assert.Contains("\"feel_shake\":" + (GameSettings.ShakeEnabled ? 1 : 0), prefs);
        }

        [Fact]
        public void G04_DevelopersListEscapeGoesBackExitQuits()
        {
            Play("click Разработчики");
            Assert.Contains("Программист", Screen());
            Play("press Escape");
            Assert.Contains("Новая игра", Screen());
            Play("click Выход");
            Assert.True(TextHost.Quitting);
        }

        [Fact]
        public void G05_WalkSprintLookAndTheWorldMoves()
        {
            Play(NewGame);
            var camera = Camera.main.transform.parent;
            string clock = HudClock();
            Play("hold W 0.5");
            float walked = Player.position.z;
            Assert.InRange(walked, 1.5f, 2.2f);
            Play("hold S 0.6\nhold S+LeftShift 0.3");
            Assert.True(walked - Player.position.z > 2.2f + 1.5f * 0.9f, "sprint is faster");
            Play("down W\nwait 0.3");
            Assert.NotEqual(1.6f, camera.localPosition.y, 3);
            Play("up W\nmouse 10 0");
            Assert.Equal(20f, Player.eulerAngles.y, 0);
            var movement = Player.GetComponent<PlayerMovement>();
            movement.pitchOffset = 10f;
            Play("wait 0.1");
            Assert.Equal(10f, camera.localEulerAngles.x, 1);
            movement.pitchOffset = 0f;
            Play("wait 0.1");
            Assert.Equal(0f, camera.localEulerAngles.x, 1);
            Play("wait 2");
            Assert.NotEqual(clock, HudClock());
            Assert.True(Camera.main.fieldOfView < 70f);
            Assert.True(GameObject.Find("Lantern").GetComponent<Light>().intensity > 0f);
        }

        static string HudClock() => HudPanel.Instance.clockText.text;

        [Fact]
        public void G06_DigAGraveTheMemeRisesTheGraveComesBack()
        {
            Play(NewGame + "\n" + ToDoge);
            Assert.Contains("E — раскопать могилу", Screen());
            Play("hold E 0.5\nwait 0.5");
            Assert.Equal(GameState.Exploration, State);
            Assert.Contains("могил: 6/6", Screen());

            Play(Dig);
            Assert.Equal(GameState.Choice, State);
            Assert.Equal("doge", MemSpawner.Instance.Current.Data.memId);
            Assert.Contains("могил: 5/6", Screen());
            Play("press Alpha1\nwait 30");
            Assert.Contains("могил: 6/6", Screen());
        }

        [Fact]
        public void G07_SealedGraveOpensForLikesOrSaysTheyAreShort()
        {
            Play(NewGame + "\n" + ToSeal);
            Assert.Contains("E — вскрыть печать за 10 лайков", Screen());
            EconomyManager.Instance.SpendLikes(20);
            Play("press E");
            Assert.Contains("Нужно 10 лайков, чтобы вскрыть печать", Screen());
            EconomyManager.Instance.AddLikes(20);
            Play("press E");
            Assert.Contains("Печать вскрыта", Screen());
            Assert.Equal(15, Likes);
            Play(Dig);
            Assert.Equal("nyan", MemSpawner.Instance.Current.Data.memId);
        }

        [Fact]
        public void G08_KillOrReviveRevivalRefusedWhenOwned()
        {
            Play(NewGame + "\n" + ToTroll + "\n" + Dig);
            Assert.Contains("2. Оживить  (−15)", Screen());
            Play("press Alpha2");
            Assert.Equal(10, Likes);
            Assert.True(CardPool.Instance.Has("troll"));

            Play("wait 30\n" + Dig);
            Assert.Contains("Этот мем уже в коллекции — оживление недоступно.", Screen());
            Play("press Alpha2");
            Assert.Equal(GameState.Choice, State);
            Play("click 1. Убить  (+10)");
            Assert.Equal(GameState.Exploration, State);
            Assert.Equal(20, Likes);
        }

        /// <summary>A save the game would have written, then the game started again and continued.</summary>
        void ContinueFrom(SaveData data)
        {
            File.WriteAllText(SavePath, JsonUtility.ToJson(data, true));
            StartGravedigger();
            Play("click Продолжить");
        }

        static CardSaveData Card(string id, int copies = 1) => new CardSaveData { memId = id, copies = copies, level = CardProgression.LevelForCopies(copies) };

        [Fact]
        public void G09_CombatWithDeckLegendaryVictoryHealAndContinue()
        {
            ContinueFrom(new SaveData { likes = 30, cards = { Card("doge"), Card("troll"), Card("nyan") } });
            Play(ToGrumpy + "\n" + Dig);
            Assert.Contains("Собери колоду против: Злой кот", Screen());
            Play("click Пёс Доге");
            Assert.Contains("В колоде: 2 из 6 (минимум 3)", Screen());
            Play("click В бой");
            Assert.Contains("нет кнопки «В бой»", Output.ToString());
            Play("click Авто\nclick В бой\nwait 0.1");
            Assert.All(Object.FindObjectsByType<CardView>(FindObjectsSortMode.None), v => Assert.InRange(v.transform.localScale.x, 0.8f, 1.05f));
            Play("wait 0.4");
            Assert.Equal(GameState.Combat, State);
            Assert.Contains("Атака: 4", Screen());

            Play("click Нян-кот\nwait 0.1");
            Assert.Contains("Легендарный эффект: урон ×2 (16)", Screen());
            Play("wait 2.5\nclick Тролль\nwait 2");
            Assert.Equal(GameState.Result, State);
            Assert.Contains("Победа", Screen());
            Assert.Equal(45, Likes);
            Assert.Equal(26, PlayerProfile.Instance.CurrentHp);

            Play("click Подлатать  (−10)");
            Assert.Equal(30, PlayerProfile.Instance.CurrentHp);
            Assert.Equal(35, Likes);
            Assert.Contains("Здоровье полное", Screen());
            Play("click Продолжить");
            Assert.Equal(GameState.Exploration, State);
        }

        [Fact]
        public void G09_DefeatTakesLikesAndSendsThePlayerToTheZoneSpawn()
        {
            ContinueFrom(new SaveData { likes = 30, playerHp = 4 });
            Play(ToGrumpy + "\n" + Dig + "\nclick Камень с могилы\nwait 2.5\nclick Камень с могилы\nwait 2.5");
            Assert.Contains("Поражение", Screen());
            Assert.Contains("Лайки: −10. Тебя оттащили к входу в зону.", Screen());
            Assert.Equal(20, Likes);
            Assert.Equal(30, PlayerProfile.Instance.CurrentHp);
            Assert.Equal(0f, Player.position.x, 2);
        }

        [Fact]
        public void G10_CollectionBurnsACopyAndBuysAGraveStyle()
        {
            ContinueFrom(new SaveData { likes = 30, cards = { Card("doge", 2) } });
            Play("press Tab");
            Assert.Contains("Мемов в коллекции: 1  ·  копий: 2", Screen());
            Play("click Пёс Доге");
            Assert.Contains("Пёс Доге · ур. 2 · копий: 2", Screen());
            Play("click Сжечь копию (+6)");
            Assert.Equal(36, Likes);
            Assert.Equal(1, CardPool.Instance.Get("doge").copies);

            Play("click Стиль: Камень → Мрамор за 20");
            Assert.Equal(16, Likes);
            Assert.Equal("Мрамор", GraveStyleManager.Instance.CurrentName);
            Assert.Equal("Мрамор", GameObject.Find("Stone").GetComponent<Renderer>().sharedMaterial.name);
            Play("press Tab");
            Assert.False(GameStateMachine.Instance.ExtraInputBlock);
        }

        [Fact]
        public void G11_LockedGateOpensForLikesAndTheBoundaryChangesTheZone()
        {
            ContinueFrom(new SaveData { likes = 60 });
            Play("hold W 5");
            Assert.InRange(Player.position.z, 16f, 17.9f);
            Assert.Contains("E — открыть зону за 40 лайков", Screen());
            Play("press E");
            Assert.Contains("Проход открыт — иди вперёд", Screen());
            Assert.Equal(20, Likes);
            Play("hold W 2\nwait 0.5");
            Assert.Equal(1, ZoneManager.Instance.CurrentIndex);
            Assert.Contains("Склеп  ·  могил: 6/6", Screen());
        }

        [Fact]
        public void G12_PauseResumesSetsVolumesAndExitsToTheMenuWithASave()
        {
            Play(NewGame + "\npress Escape");
            Assert.Contains("ПАУЗА", Screen());
            Assert.Equal(0f, Time.timeScale);
            Play("set Музыка 0.2");
            Assert.Contains("Музыка: 20%", Screen());
            bool bob = GameSettings.BobEnabled;
            Play("click " + GameSettings.BobLabel);
            Assert.NotEqual(bob, GameSettings.BobEnabled);
            Play("click Продолжить");
            Assert.Equal(1f, Time.timeScale);
            AudioManager.Instance.PlayMusic("combat", 0f);
            Play("wait 0.1");
            Assert.Equal(("combat", 0.2f), (AudioManager.Instance.musicSource.clip.name, AudioManager.Instance.musicSource.volume));
            Play("press Escape\nclick Выйти в меню");
            Assert.Equal(GameState.MainMenu, State);
            Assert.True(File.Exists(SavePath));
            Assert.Contains("Сохранение найдено", Screen());
        }

        [Fact]
        public void G13_AutosaveAfterChangesAndPeriodically()
        {
            Play(NewGame + "\n" + ToTroll + "\n" + Dig + "\npress Alpha2\nwait 1.2");
            Assert.Equal(10, JsonUtility.FromJson<SaveData>(File.ReadAllText(SavePath)).likes);
            Assert.Contains("сохранено", Screen());
            Play("hold S 0.5\nwait 25");
            Assert.True(JsonUtility.FromJson<SaveData>(File.ReadAllText(SavePath)).playerZ < -1.5f);
        }

        [Fact]
        public void G14_HudShowsLikesWithPunchHintsMessagesClockAndZone()
        {
            Play(NewGame + "\n" + ToDoge + "\n" + Dig + "\npress Alpha1\nwait 0.1");
            var likes = HudPanel.Instance.likesText;
            Assert.Equal("30", likes.text);
            Assert.True(likes.rectTransform.localScale.x > 1f);
            Play("wait 1");
            Assert.Equal(1f, likes.rectTransform.localScale.x);
            Assert.Matches(@"^06:\d\d$", HudPanel.Instance.clockText.text);
            Assert.Contains("Кладбище  ·  могил: 5/6", Screen());
            Play("hold D 2\nmouse 0 -5\nwait 0.2\npress E");
            Assert.Contains("Печать вскрыта", Screen());
            Play("wait 2");
            Assert.DoesNotContain("Печать вскрыта", Screen());
        }
    }
}
