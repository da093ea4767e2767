using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using Valtanex;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Games.Tests
{
    /// <summary>The rules of «Гробовщик» that its jobs rest on.</summary>
    public class GravediggerRuleTests : HostTest
    {
        /// <summary>
        /// The id doubles as the name, so events and assertions can match a card by one string.
        /// </summary>
        static PlayerCard Card(MemType type, int damage, string id = "m") => new PlayerCard { memId = id, memName = id, type = type, damage = damage };

        static MemData Mem(string id, MemType type = MemType.Neutral, Rarity rarity = Rarity.Common)
        {
            // MemData is a ScriptableObject, so it is made with CreateInstance rather than new.
            var m = ScriptableObject.CreateInstance<MemData>();
            m.memId = id;
            m.memName = id;
            m.type = type;
            m.rarity = rarity;
            return m;
        }

        [Fact]
        public void CombatResolverDoublesOneLegendaryCapsHealsArmorsAndStopsWhenOver()
        {
            // The player starts at 25 of 30 HP and the enemy at 100 of 100, leaving room for heals
            // to hit the cap.
            var r = new CombatResolver(25, 30, 100, 100);
            var legend = Card(MemType.Legendary, 8);
            // A legendary doubles only its first play: 8 lands as 16 (100→84), and the second play
            // lands as 8 (84→76).
            Assert.Contains(r.PlayCard(legend, 0), e => e.Type == BattleEventType.DoubleDamage && e.Amount == 16);
            Assert.Equal(84, r.EnemyHp);
            r.PlayCard(legend, 0);
            Assert.Equal(76, r.EnemyHp);

            var good = Card(MemType.Good, 1);
            // Each Good card heals 2 up to the 30 cap: 25→27→29→30, and then stays at 30.
            foreach (int hp in new[] { 27, 29, 30, 30 }) { r.PlayCard(good, 0); Assert.Equal(hp, r.PlayerHp); }
            // At full HP the heal event is not raised at all.
            Assert.DoesNotContain(r.PlayCard(good, 0), e => e.Type == BattleEventType.HealPlayer);

            // With 2 as the second argument only 4 of 5 land (30→26). With 1 the full 5 lands
            // (26→21).
            Assert.Contains(r.EnemyAttack(5, 2), e => e.Type == BattleEventType.ArmorBlocked);
            Assert.Equal(26, r.PlayerHp);
            r.EnemyAttack(5, 1);
            Assert.Equal(21, r.PlayerHp);

            // The enemy at 3 HP dies to one 5-damage card. After that both cards and enemy attacks
            // yield no events and leave the player's HP alone.
            var end = new CombatResolver(10, 10, 3, 3);
            Assert.Contains(end.PlayCard(Card(MemType.Neutral, 5), 0), e => e.Type == BattleEventType.EnemyDefeated);
            Assert.Empty(end.PlayCard(Card(MemType.Neutral, 5), 0));
            Assert.Empty(end.EnemyAttack(5, 0));
            Assert.Equal(10, end.PlayerHp);
        }

        [Fact]
        public void EnemyBrainPatternsStraightHeavyAndBoss()
        {
            // Four turns from base damage 4 per pattern. Heavy charges for 0, then hits 8. Boss
            // goes 4, 0, then 12.
            int[] Damage(EnemyPattern p) { var b = new EnemyBrain(p, 4); return Enumerable.Range(0, 4).Select(_ => b.Next().Damage).ToArray(); }
            Assert.Equal(new[] { 4, 4, 4, 4 }, Damage(EnemyPattern.Straight));
            Assert.Equal(new[] { 0, 8, 0, 8 }, Damage(EnemyPattern.Heavy));
            Assert.Equal(new[] { 4, 0, 12, 4 }, Damage(EnemyPattern.Boss));
            // Heavy opens with a charge turn.
            Assert.True(new EnemyBrain(EnemyPattern.Heavy, 4).Next().IsCharge);
        }

        [Fact]
        public void DeckCycleRefillsFromTheDiscardAndFallsBackToTheFiller()
        {
            var a = Card(MemType.Neutral, 1, "a");
            var deck = new DeckCycle(new List<PlayerCard> { a }, Card(MemType.Neutral, 2, "kamen"), new System.Random(1));
            // The played card goes to the discard. Refilling with the draw pile empty reshuffles
            // it back, leaving the discard at 0.
            deck.PlayCardAt(0);
            deck.Refill(1);
            Assert.Same(a, deck.Hand[0]);
            Assert.Equal(0, deck.DiscardCount);

            // A null deck is allowed. Every slot is then a filler.
            var empty = new DeckCycle(null, Card(MemType.Neutral, 2, "kamen"), new System.Random(1));
            empty.Refill(3);
            Assert.Equal(3, empty.Hand.Count);
            Assert.All(empty.Hand, c => Assert.Equal("kamen", c.memId));
            Assert.Equal(3, empty.CountNeutralInHand());
            // Filler slots are distinct copies, not one shared instance.
            Assert.NotSame(empty.Hand[0], empty.Hand[1]);
        }

        [Fact]
        public void HandBuilderTakesThreeToFiveCopiesAndFillsAnEmptyCollection()
        {
            var pool = Enumerable.Range(0, 7).Select(i => Card(MemType.Good, i, "m" + i)).ToList();
            var hand = HandBuilder.Build(pool, null, new System.Random(3));
            Assert.Equal(HandBuilder.MaxHand, hand.Count);
            // The hand holds copies, never the pool's own cards.
            Assert.DoesNotContain(hand, c => pool.Contains(c));
            // Seven distinct cards in the pool give five distinct ids in the hand.
            Assert.Equal(5, hand.Select(c => c.memId).Distinct().Count());

            var filled = HandBuilder.Build(pool.Take(1).ToList(), Card(MemType.Neutral, 2, "kamen"), new System.Random(3));
            // A single owned card is topped up with fillers to three slots, and the real card
            // comes first.
            Assert.Equal(new[] { "m0", "kamen", "kamen" }, filled.Select(c => c.memId));
            // With no pool and no filler the hand is empty rather than an error.
            Assert.Empty(HandBuilder.Build(null, null, null));
        }

        [Fact]
        public void CardPoolCopiesRaiseLevelsBurningTheLastCopyRemovesAndSaveListsRoundTrip()
        {
            // DeckManager shares the object with CardPool, so burning a card can also drop it from
            // the deck.
            var managers = new GameObject("Managers");
            var pool = managers.AddComponent<CardPool>();
            var deck = managers.AddComponent<DeckManager>();
            var rare = Mem("grumpy", MemType.Evil, Rarity.Rare);
            Assert.Equal("Новый мем: grumpy", pool.AddOrUpgrade(rare));
            Assert.Equal("Дубликат grumpy → уровень 2!", pool.AddOrUpgrade(rare));
            // Three adds raise the card to level 3, which adds 2 damage over the base.
            pool.AddOrUpgrade(rare);
            var card = pool.Get("grumpy");
            Assert.Equal(3, card.level);
            Assert.Equal(card.damage + 2, CardProgression.DamageOf(card));
            // Burning at level 3 yields 5 + 6 and drops one level.
            Assert.Equal(5 + 6, pool.BurnOne("grumpy"));
            Assert.Equal(2, card.level);

            deck.Toggle("grumpy");
            pool.BurnOne("grumpy");
            // Burning the last copy at level 1 yields 5 + 2, removes the card from the pool, and
            // empties the deck slot toggled in above.
            Assert.Equal(5 + 2, pool.BurnOne("grumpy"));
            Assert.False(pool.Has("grumpy"));
            Assert.Equal(0, deck.Count);
            // Burning a card the pool no longer has yields 0.
            Assert.Equal(0, pool.BurnOne("grumpy"));

            var db = ScriptableObject.CreateInstance<MemDatabase>();
            db.all.Add(rare);
            // An id missing from the database is dropped. A repeated id keeps its first entry
            // (copies 2, not 3), and level 0 reads back as 2.
            pool.LoadFrom(new[] { new CardSaveData { memId = "grumpy", copies = 2, level = 0 }, new CardSaveData { memId = "gone" }, new CardSaveData { memId = "grumpy", copies = 3 } }, db);
            var saved = pool.ToSaveList().Single();
            Assert.Equal(("grumpy", 2, 2), (saved.memId, saved.copies, saved.level));
        }

        [Fact]
        public void SaveRoundTripMigratesVersion1AndRefusesUnknownOrBrokenFiles()
        {
            var managers = new GameObject("Managers");
            // The object stays inactive so that economy is assigned before SaveSystem's Awake and
            // OnEnable run on activation.
            managers.SetActive(false);
            var economy = managers.AddComponent<EconomyManager>();
            var save = managers.AddComponent<SaveSystem>();
            save.economy = economy;
            managers.SetActive(true);

            economy.Init(25);
            economy.AddLikes(17);
            Assert.True(save.SaveNow());
            // The likes are wiped, so 42 can only come back from the file (25 + 17).
            economy.Init(0);
            Assert.True(save.LoadAndApply());
            Assert.Equal(42, economy.CurrentLikes);

            // A version 1 file is migrated on load. The version is raised to current, copies of 0
            // become 1, and timeOfDay gets 0.25.
            File.WriteAllText(save.SavePath, "{\"saveVersion\":1,\"likes\":7,\"cards\":[{\"memId\":\"doge\",\"copies\":0}]}");
            SaveData migrated = save.Load();
            Assert.Equal(SaveData.CurrentVersion, migrated.saveVersion);
            Assert.Equal(7, migrated.likes);
            Assert.Equal(1, migrated.cards[0].copies);
            Assert.Equal(0.25f, migrated.timeOfDay);

            // A version newer than the code knows is refused, just like unparsable JSON.
            File.WriteAllText(save.SavePath, "{\"saveVersion\":3}");
            Assert.Null(save.Load());
            File.WriteAllText(save.SavePath, "{ broken");
            Assert.Null(save.Load());
            Assert.False(save.LoadAndApply());
        }

        [Fact]
        public void StateMachineRefusesTransitionsOffTheGraphAndUiBlockFreesTheCursor()
        {
            var managers = new GameObject("Managers");
            var input = managers.AddComponent<InputController>();
            var gsm = managers.AddComponent<GameStateMachine>();
            var seen = new List<GameState>();
            Action<GameState> record = seen.Add;
            // The event is static and outlives this test, so it is removed in finally.
            GameStateMachine.OnAnyStateChanged += record;
            try
            {
                // Combat cannot be reached from the starting state.
                Assert.False(gsm.ChangeState(GameState.Combat));
                Assert.True(gsm.ChangeState(GameState.Exploration));
                // Re-entering the current state is refused and raises no event.
                Assert.False(gsm.ChangeState(GameState.Exploration));
                Assert.Equal(new[] { GameState.Exploration }, seen);
                Assert.Equal(InputContext.Exploration, input.Context);
                Assert.Equal(CursorLockMode.Locked, Cursor.lockState);
                Assert.True(gsm.IsMovementAllowed);

                gsm.SetUiBlock(true);
                Assert.Equal(InputContext.UI, input.Context);
                Assert.Equal(CursorLockMode.None, Cursor.lockState);
                Assert.False(gsm.IsMovementAllowed);
                gsm.SetUiBlock(false);
                Assert.Equal(InputContext.Exploration, input.Context);
                // Digging keeps the exploration input context.
                Assert.True(gsm.ChangeState(GameState.Digging));
                Assert.Equal(InputContext.Exploration, input.Context);
            }
            finally { GameStateMachine.OnAnyStateChanged -= record; }
        }

        [Fact]
        public void EconomyRefusesSpendingWhatItHasNot()
        {
            var economy = new GameObject("Managers").AddComponent<EconomyManager>();
            var deltas = new List<int>();
            economy.OnLikesChanged += (now, delta) => deltas.Add(delta);
            economy.Init(10);
            Assert.False(economy.SpendLikes(11));
            Assert.Equal(10, economy.CurrentLikes);
            Assert.True(economy.SpendLikes(10));
            Assert.False(economy.CanAfford(1));
            economy.AddLikes(-5);
            // Init reports a delta of 0 and the spend reports -10. The refused spend and the
            // negative AddLikes report nothing.
            Assert.Equal(new[] { 0, -10 }, deltas);
            Assert.Equal(15, economy.KillReward(MemType.Evil));
            Assert.Equal(20, economy.ReviveCost(MemType.Good));
        }

        [Fact]
        public void ZonesUnlockForLikesAndALockedZoneIsNotEnteredOnFoot()
        {
            StartGravedigger();
            Play("click Новая игра");
            var zones = ZoneManager.Instance;
            var player = zones.playerRoot;
            // The player stands inside zone 1, which is still locked, so the index must stay 0.
            player.position = new Vector3(0, 0, 30);
            Play("wait 0.5");
            Assert.Equal(0, zones.CurrentIndex);
            Assert.False(zones.TryUnlock(1));
            Assert.Equal(25, EconomyManager.Instance.CurrentLikes);

            EconomyManager.Instance.AddLikes(20);
            Assert.True(zones.TryUnlock(1));
            // The unlock costs 40: 25 + 20 − 40 = 5.
            Assert.Equal(5, EconomyManager.Instance.CurrentLikes);
            Play("wait 0.5");
            Assert.Equal(1, zones.CurrentIndex);
            Assert.Equal(new[] { "cemetery", "crypt" }, zones.ToSaveList());
            // Find sees only active objects, so the bars may be either destroyed or hidden.
            Assert.Null(GameObject.Find("Locked bars"));
        }

        [Fact]
        public void GravesRespawnAndTakeLoadedDugStateAndSeals()
        {
            var root = new GameObject("Graves");
            // The root stays inactive until both graves and the manager are configured.
            root.SetActive(false);
            GraveDigging Grave(string id, bool sealed_)
            {
                var g = new GameObject(id);
                g.transform.SetParent(root.transform);
                var grave = g.AddComponent<GraveDigging>();
                grave.graveId = id;
                grave.requiresUnlock = sealed_;
                return grave;
            }
            var open = Grave("A", false);
            var seal = Grave("B", true);
            var manager = root.AddComponent<GraveManager>();
            // A null entry in the list is allowed. The unknown id below is ignored as well.
            manager.graves = new List<GraveDigging> { open, seal, null };
            manager.respawnDelay = 5f;
            root.SetActive(true);
            manager.ApplyLoadedDugState(new[] { "A", "unknown" });
            manager.ApplyOpenedSeals(new[] { "B" });
            Play("wait 0.1");
            Assert.True(open.IsDug);
            Assert.True(seal.IsSealPaid);
            Assert.Equal(new[] { "A" }, manager.GetDugIds());
            Assert.Equal(new[] { "B" }, manager.GetOpenedSealIds());
            // After the 5 s respawn delay the grave fills again and drops out of the save list.
            Play("wait 5");
            Assert.False(open.IsDug);
            Assert.Empty(manager.GetDugIds());

            // With no respawn a dug grave is still saved.
            manager.respawnDelay = 0f;
            manager.ApplyLoadedDugState(new[] { "A" });
            Assert.Equal(new[] { "A" }, manager.GetDugIds());
        }
    }
}
