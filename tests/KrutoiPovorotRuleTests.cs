/*
 * Checks single rules of the race by calling RaceGame and RaceControls directly, mixed with typed
 * waits. Race() brings level 1 just past the countdown. DriveTo moves the car along the road tiles
 * in steps, so the game can register each position before the next. Tests change public fields
 * such as minCollectSpeed or save.lifetime, then read counters, times and the save.
 */
using System.Linq;
using KrutoiPovorot;
using UnityEngine;
using Xunit;

namespace Games.Tests
{
    /// <summary>The rules of «Крутой поворот» that its jobs rest on.</summary>
    public class KrutoiPovorotRuleTests : HostTest
    {
        static RaceGame Game => Object.FindFirstObjectByType<RaceGame>();

        void Race()
        {
            StartKrutoiPovorot();
            // This waits 3.1 s, 0.1 s beyond the 3-second wait the job tests use to leave the
            // countdown.
            Play("click ИГРАТЬ\nclick СТАРТ\nwait 3.1");
        }

        /// <summary>Puts the car on a tile of the route, a few tiles at a time, as driving there would.</summary>
        void DriveTo(int tile)
        {
            // For tile 18 the car is placed on tiles 0, 3, …, 18, which is seven steps of 0.05 s
            // each. If the tile is not a multiple of 3, the last step stops short of it.
            for (int i = 0; i <= tile; i += 3)
            {
                Game.car.transform.position = Game.roadTiles[i].position + Vector3.up * 0.02f;
                Play("wait 0.05");
            }
        }

        [Fact]
        public void ControlsEnsureRepairsClashingOrInvalidKeysAndDisplayNamesThem()
        {
            // Nope is no valid key, and A is already taken by the left key, so all three fall back
            // to A, D and Escape. For this save, which sets no controlsVersion, mouse steering is
            // turned back on.
            var data = new ProgressData { leftKey = "Nope", rightKey = "A", pauseKey = "A", mouseSteering = false };
            RaceControls.Ensure(data);
            Assert.Equal(("A", "D", "Escape"), (data.leftKey, data.rightKey, data.pauseKey));
            Assert.True(data.mouseSteering);

            // With D already held by the left key, the right key gets RightArrow. When Escape is
            // taken and P clashes, pause gets Tab.
            var clash = new ProgressData { leftKey = "D", rightKey = "D", pauseKey = "Escape", controlsVersion = 1 };
            RaceControls.Ensure(clash);
            Assert.Equal("RightArrow", clash.rightKey);
            var pause = new ProgressData { leftKey = "Escape", rightKey = "P", pauseKey = "P", controlsVersion = 1 };
            RaceControls.Ensure(pause);
            Assert.Equal("Tab", pause.pauseKey);

            Assert.Equal(new[] { "←", "5", "ESC", "L CTRL", "Q" },
                new[] { "LeftArrow", "Alpha5", "Escape", "LeftControl", "Q" }.Select(RaceControls.Display));
        }

        [Fact]
        public void NothingIsCollectedBelowTheCollectSpeed()
        {
            Race();
            // Raising the threshold to 5 must stop all collecting in the first 2 s, so the car
            // drives slower than that there.
            Game.minCollectSpeed = 5f;
            Play("wait 2");
            Assert.Equal(0, Game.Pumpkins);
            Assert.Equal(0, Game.CollectedItems);
        }

        [Fact]
        public void APenaltyCountsOncePerWindowAndErrorsLowerTheMultiplier()
        {
            Race();
            Play("wait 2");
            Assert.Equal(1, Game.Pumpkins);
            Assert.Equal(2f, Game.Multiplier);
            // Two errors in a row count once and cost the one pumpkin collected, taking the count
            // from 1 to 0.
            Game.RegisterError("Удар: стена");
            Game.RegisterError("Удар: стена");
            Assert.Equal(1, Game.Errors);
            Assert.Equal(0, Game.Pumpkins);
            Play("wait 0.05");
            Assert.Equal(Game.raceSpeed * Game.penaltySpeedMultiplier, Game.car.speed, 3);
            Play("wait 1.6");
            // Each pair is 1.6 s apart, so the window is shorter than that: the errors come to 1 +
            // 1 + 1 = 3, which drops the multiplier to 1 and makes the score equal to the
            // collected count.
            Game.RegisterError("Неверное руление в повороте");
            Game.RegisterError("Неверное руление в повороте");
            Play("wait 1.6");
            Game.RegisterError("Неверное руление в повороте");
            Assert.Equal(3, Game.Errors);
            Assert.Equal(1f, Game.Multiplier);
            Assert.Equal(Game.Collected, Game.Score);
        }

        [Fact]
        public void FinishOnlyNearTheEndAndEachLevelKeepsItsBestTime()
        {
            Race();
            // This is refused at the start of the route.
            Game.Finish();
            Assert.Equal(RaceState.Racing, Game.State);
            DriveTo(18);
            Game.Finish();
            Assert.Equal(RaceState.Finished, Game.State);
            float best = Game.GetBestTime(0);
            Assert.Equal(Game.RaceTime, best);

            // The second run waits 3.5 s instead of 3.1 s before the same drive, so its time is
            // longer and the first record stays.
            Play("click ЕЩЁ РАЗ\nwait 3.5");
            DriveTo(18);
            Game.Finish();
            Assert.Equal(best, Game.GetBestTime(0));
            Assert.Equal(0f, Game.GetBestTime(1));
            // The old single bestTime field mirrors level 1's record.
            Assert.Equal(best, Game.save.bestTime);
        }

        [Fact]
        public void WheelsUnlockAtFiftyAndOneFiftyAndResetClearsProgress()
        {
            StartKrutoiPovorot();
            var game = Game;
            game.save.lifetime = 49;
            // Selecting a locked wheel leaves the current selection unchanged; the thresholds are
            // 50 and 150.
            game.SelectWheel(1);
            Assert.Equal(0, game.save.selectedWheel);
            game.save.lifetime = 50;
            Assert.True(game.WheelUnlocked(1));
            Assert.False(game.WheelUnlocked(2));
            game.SelectWheel(1);
            Assert.Equal(1, game.save.selectedWheel);
            game.save.lifetime = 150;
            Assert.True(game.WheelUnlocked(2));

            game.save.wallet = 30;
            game.save.levelBestTimes[2] = 80f;
            // The reset also clears every level's best time, not only the wallet.
            game.ResetProgress();
            Assert.Equal((0, 0, 0, 0f), (game.save.wallet, game.save.lifetime, game.save.selectedWheel, game.GetBestTime(2)));
        }

        [Fact]
        public void AnOldSaveWithOnlyABestTimeGivesLevelOneItsRecord()
        {
            // A save in the old format, with only bestTime and an empty list, hands 41.5 to level
            // 1 and leaves the other levels without a record.
            System.IO.File.WriteAllText(System.IO.Path.Combine(DataDir, "krutoi_povorot_save.json"), "{\"bestTime\":41.5,\"levelBestTimes\":[]}");
            StartKrutoiPovorot();
            Assert.Equal(41.5f, Game.GetBestTime(0));
            Assert.Equal(0f, Game.GetBestTime(2));
        }

        [Fact]
        public void NoPushIsOfferedWhileTheCarMovesOrIsBeingPushed()
        {
            Race();
            Play("wait 1");
            Assert.False(Game.carAssist.OfferVisible);
            // Steering right and then left leaves the car stuck, and R starts the push. While the
            // push runs, no offer may show.
            Play("hold D 0.35\nwait 0.6\nhold A 0.35\nwait 3\npress R");
            Assert.True(Game.car.RecoveryActive);
            Play("wait 0.3");
            Assert.False(Game.carAssist.OfferVisible);
        }
    }
}
