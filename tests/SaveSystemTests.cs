using System;
using System.IO;
using UnityEngine;
using Valtanex;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Games.Tests
{
    public class SaveSystemTests : IDisposable
    {
        readonly string _dir = Path.Combine(Path.GetTempPath(), "games-tests-" + Guid.NewGuid().ToString("N"));

        public SaveSystemTests()
        {
            TextHost.Reset();
            TextHost.Log = TextWriter.Null;
            TextHost.DataPath = _dir;
        }

        public void Dispose()
        {
            TextHost.Reset();
            Directory.Delete(_dir, true);
        }

        [Fact]
        public void SaveRoundTripMigratesVersion1AndRefusesUnknownOrBrokenFiles()
        {
            var managers = new GameObject("Managers");
            managers.SetActive(false);
            var economy = managers.AddComponent<EconomyManager>();
            var save = managers.AddComponent<SaveSystem>();
            save.economy = economy;
            managers.SetActive(true);

            economy.Init(25);
            economy.AddLikes(17);
            Assert.True(save.SaveNow());
            economy.Init(0);
            Assert.True(save.LoadAndApply());
            Assert.Equal(42, economy.CurrentLikes);

            File.WriteAllText(save.SavePath, "{\"saveVersion\":1,\"likes\":7,\"cards\":[{\"memId\":\"doge\",\"copies\":0}]}");
            SaveData migrated = save.Load();
            Assert.Equal(SaveData.CurrentVersion, migrated.saveVersion);
            Assert.Equal(7, migrated.likes);
            Assert.Equal(1, migrated.cards[0].copies);
            Assert.Equal(0.25f, migrated.timeOfDay);

            File.WriteAllText(save.SavePath, "{\"saveVersion\":3}");
            Assert.Null(save.Load());
            File.WriteAllText(save.SavePath, "{ broken");
            Assert.Null(save.Load());
        }
    }
}
