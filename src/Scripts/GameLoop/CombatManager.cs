/*
 * Runs a card battle from request to result. A CombatRequested event either opens the deck screen,
 * parking the meme in _pendingMem until the player confirms or cancels, or goes straight to
 * StartCombat. StartCombat builds the hand and draw pile, sizes the enemy and starts the
 * BattleLoop coroutine. Each round that loop shows the enemy intent and waits for a
 * HandleCardClicked index through the _chosen and _waitingForCard pair. CombatResolver turns the
 * move into events, which are replayed as UI before the enemy turn. EndBattle settles likes, the
 * card drop or the penalty, then hands off to the result panel, whose Continue and Heal callbacks
 * finish the cycle.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Valtanex
{
    /// <summary>
    /// Главный цикл режима «Бой»: меняет состояние игры, дирижирует боем,
    /// рисует результат и проводит награду / штраф.
    /// </summary>
    public class CombatManager : MonoBehaviour
    {
        /// <summary>
        /// Assigned in Awake; OnDestroy clears it only if it still points at this object.
        /// </summary>
        public static CombatManager Instance { get; private set; }

        [Header("Ссылки")]
        public CombatPanel panel;
        public ResultPanel resultPanel;
        public EnemyController enemy;
        public CardPool cardPool;
        public PlayerProfile profile;
        public MemDatabase database;
        public EconomyManager economy;
        public DeckManager deckManager;
        public DeckScreen deckScreen;
        public ZoneManager zones;
        public Transform playerRoot;          // корень @Player — телепортируем при поражении
        public Vector3 spawnPoint = new Vector3(0f, 0.2f, 0f); // запасная точка спавна

        [Header("Настройки боя")]
        [Tooltip("HP врага по умолчанию (мем может переопределить своим battleHp).")]
        public int enemyMaxHp = 20;
        [Tooltip("Базовый урон врага по умолчанию.")]
        public int enemyBaseDamage = 5;
        public int handSize = 3;
        public int defeatPenalty = 10;
        public int healCost = 10;             // цена лечения за лайки
        public string fillerMemId = "kamen";

        [Header("Колода и награды")]
        [Tooltip("Открывать сбор колоды перед боем.")]
        public bool openDeckBeforeCombat = true;
        [Tooltip("Шанс найти карту после победы (0–1).")]
        [Range(0f, 1f)] public float cardDropChance = 0.3f;
        [Tooltip("Дополнительные лайки за победу над боссом.")]
        public int bossBonusLikes = 25;

        public bool InCombat { get; private set; }

        readonly System.Random _rng = new System.Random();
        CombatResolver _resolver;
        DeckCycle _deck;
        EnemyBrain _brain;
        MemData _mem;

        /// <summary>
        /// HandleCardClicked writes this and clears _waitingForCard, while BattleLoop polls both
        /// once per frame. This pair is the only channel from the card UI into the running
        /// coroutine.
        /// </summary>
        int _chosen = -1;                      // индекс карты, которую выбрал игрок (читает корутина)
        /// <summary>
        /// While this is set, HandleCombatRequest ignores further requests, so a second meme cannot
        /// open another deck screen.
        /// </summary>
        MemData _pendingMem;                   // мем ждёт, пока игрок соберёт колоду
        bool _waitingForCard;
        /// <summary>
        /// Tracks whether this manager turned on the state machine's UI block, so StartCombat can
        /// release it.
        /// </summary>
        bool _blockingUi;

        void Awake() { Instance = this; }

        /// <summary>
        /// The panel click handler is tied to enable and disable, while the result panel handlers
        /// are tied to Start and OnDestroy, so result callbacks still arrive while this component
        /// is disabled.
        /// </summary>
        void OnEnable()
        {
            MemSpawner.CombatRequested += HandleCombatRequest;
            if (panel != null) panel.CardClicked += HandleCardClicked;
        }

        void OnDisable()
        {
            MemSpawner.CombatRequested -= HandleCombatRequest;
            if (panel != null) panel.CardClicked -= HandleCardClicked;
        }

        void HandleCardClicked(int index)
        {
            // Clicks outside the player's turn, or with an index past the current hand, are
            // dropped.
            if (!InCombat || !_waitingForCard) return;
            if (_deck == null || index < 0 || index >= _deck.Hand.Count) return;
            _chosen = index;
            _waitingForCard = false;
        }

        void Start()
        {
            if (resultPanel != null)
            {
                resultPanel.OnContinue += HandleResultContinue;
                resultPanel.OnHeal += HandleResultHeal;
            }
        }

        void OnDestroy()
        {
            if (resultPanel != null)
            {
                resultPanel.OnContinue -= HandleResultContinue;
                resultPanel.OnHeal -= HandleResultHeal;
            }
            if (Instance == this) Instance = null;
        }

        // ---------------- Запуск ----------------

        void HandleCombatRequest(MemData mem)
        {
            if (InCombat || _pendingMem != null) return;

            // The deck screen opens only when the pool holds more than one card. With one card or
            // none, or with the screen turned off, combat starts at once.
            if (openDeckBeforeCombat && deckScreen != null && cardPool != null && cardPool.Count > 1)
            {
                _pendingMem = mem;
                SetUiBlock(true);
                // The screen calls back into BeginPendingCombat on confirm and CancelPendingCombat
                // on cancel; until then the UI stays blocked.
                deckScreen.Show(mem != null ? mem.memName : null, BeginPendingCombat, CancelPendingCombat);
                return;
            }

            StartCombat(mem);
        }

        void CancelPendingCombat()
        {
            _pendingMem = null;
            SetUiBlock(false);
            // Cancelling removes the spawned meme and returns to exploration, so the request is
            // dropped rather than retried.
            if (MemSpawner.Instance != null) MemSpawner.Instance.DespawnCurrent();
            if (GameStateMachine.Instance != null)
                GameStateMachine.Instance.ChangeState(GameState.Exploration);
        }

        void BeginPendingCombat()
        {
            // The meme is read before the field is cleared, because StartCombat needs it and
            // HandleCombatRequest stays locked out only while the field is set.
            MemData mem = _pendingMem;
            _pendingMem = null;
            SetUiBlock(false);
            StartCombat(mem);
        }

        void SetUiBlock(bool value)
        {
            _blockingUi = value;
            if (GameStateMachine.Instance != null)
                GameStateMachine.Instance.SetUiBlock(value);
        }

        public void StartCombat(MemData mem)
        {
            if (InCombat) return;
            // Any of these four missing stops the battle before InCombat is set, so later requests
            // can still try again.
            if (panel == null || enemy == null || cardPool == null || profile == null)
            {
                Debug.LogError("[CombatManager] Не хватает ссылок для боя — бой не начат.");
                return;
            }
            if (_blockingUi) SetUiBlock(false);
            InCombat = true;
            _pendingMem = null;
            _mem = mem;
            _chosen = -1;

            // 1) собрать колоду: карта врага + боевые карты пула + затычка до HandBuilder.MinHand
            PlayerCard filler = MakeFiller();
            // The draw pile is the battle pool minus every card whose memId appears in the opening
            // hand, so a memId is never both in hand and waiting to be drawn.
            List<PlayerCard> pool = cardPool.GetBattleCards(deckManager);
            List<PlayerCard> initial = HandBuilder.Build(pool, filler, _rng);
            _deck = new DeckCycle(initial, filler, _rng, BuildDrawPile(pool, initial));

            // 2) враг
            int hp = mem != null && mem.battleHp > 0 ? mem.battleHp : enemyMaxHp;
            ZoneData zone = ZoneManager.Instance != null ? ZoneManager.Instance.Current : null;
            if (zone != null && zone.enemyHpMultiplier > 1f)
                hp = Mathf.RoundToInt(hp * zone.enemyHpMultiplier);

            int dmg = mem != null && mem.battleDamage > 0 ? mem.battleDamage : enemyBaseDamage;
            EnemyPattern pattern = mem != null ? mem.pattern : EnemyPattern.Straight;
            _brain = new EnemyBrain(pattern, dmg);

            // The player enters with profile.CurrentHp rather than full HP, so damage carries
            // between battles until a heal or a defeat resets it.
            _resolver = new CombatResolver(profile.CurrentHp, profile.MaxHp, hp, hp);

            // 3) UI
            enemy.Setup(mem, hp, hp);
            panel.Show(mem);
            panel.SetInteractable(true);
            panel.SetPlayerHp(_resolver.PlayerHp, _resolver.PlayerMaxHp);
            panel.RenderHand(_deck.Hand);
            panel.SetLog(mem != null && mem.isBoss
                ? mem.memName + " преграждает путь!"
                : "Мем вылез из могилы");
            if (mem != null && mem.isBoss)
            {
                panel.ShowBanner(mem.memName.ToUpperInvariant(), 1.8f);
                CameraShake.Shake(0.55f, 0.6f);
            }

            if (GameStateMachine.Instance != null)
                GameStateMachine.Instance.ChangeState(GameState.Combat);
            if (AudioManager.Instance != null)
                AudioManager.Instance.PlayMusic("combat", 1f);

            // Everything after setup happens in BattleLoop; StartCombat returns straight after
            // launching it.
            StartCoroutine(BattleLoop());
        }

        /// <summary>
        /// Compares every pool card against the hand by memId, so the cost grows with pool size
        /// times hand size. Null cards on either side are ignored.
        /// </summary>
        List<PlayerCard> BuildDrawPile(List<PlayerCard> pool, List<PlayerCard> hand)
        {
            List<PlayerCard> rest = new List<PlayerCard>();
            if (pool == null || hand == null) return rest;
            for (int i = 0; i < pool.Count; i++)
            {
                PlayerCard card = pool[i];
                if (card == null) continue;
                bool inHand = false;
                for (int h = 0; h < hand.Count; h++)
                {
                    if (hand[h] != null && hand[h].memId == card.memId)
                    {
                        inHand = true;
                        break;
                    }
                }

                if (!inHand) rest.Add(card);
            }

            return rest;
        }

        /// <summary>Нейтральная затычка — берём из базы, иначе собираем встроенный вариант.</summary>
        PlayerCard MakeFiller()
        {
            // A database entry under fillerMemId is preferred. The built-in card is used only when
            // the database is missing or has no such entry.
            MemData data = database != null ? database.Get(fillerMemId) : null;
            if (data != null) return new PlayerCard(data);
            Debug.LogWarning($"[CombatManager] Затычка '{fillerMemId}' не найдена в базе — создаю встроенную.");
            return new PlayerCard
            {
                memId = "kamen_builtin", memName = "Камень с могилы",
                type = MemType.Neutral, rarity = Rarity.Common, damage = 2, hp = 1
            };
        }

        // ---------------- Петля боя ----------------

        IEnumerator BattleLoop()
        {
            yield return new WaitForSeconds(0.2f);

            // One pass is a round: the enemy intent is picked and shown before the player's move,
            // so the player sees what is coming.
            while (!_resolver.BattleOver)
            {
                EnemyIntent intent = _brain != null ? _brain.Next() : new EnemyIntent { Damage = enemyBaseDamage };
                panel.SetIntent(intent.Text);

                // Below 35% of max HP the heartbeat plays each round, for example at 6 of 20 HP
                // (0.3). A ratio of 0 is excluded, so a dead player gets no heartbeat.
                float hp01 = _resolver.PlayerMaxHp > 0 ? (float)_resolver.PlayerHp / _resolver.PlayerMaxHp : 1f;
                if (InCombat && hp01 > 0f && hp01 < 0.35f)
                    StartCoroutine(Heartbeat());

                // Reset before waiting so a stale index from the previous round cannot be played.
                _chosen = -1;
                _waitingForCard = true;
                panel.SetInteractable(true);
                panel.SetLog(intent.IsCharge ? "Твой ход: враг копит силы" : "Твой ход: выбери карту");

                // Yields one frame at a time until a valid click arrives or the resolver reports
                // the battle over.
                while (_waitingForCard && !_resolver.BattleOver)
                    yield return null;

                // No valid choice, such as the battle ending during the wait, leaves the loop.
                // EndBattle then decides the outcome from EnemyDead alone.
                if (_chosen < 0 || _chosen >= _deck.Hand.Count) break;

                // The card is read from the hand before PlayCardAt is called, so the resolver and
                // the log get the card that was clicked.
                PlayerCard card = _deck.Hand[_chosen];

                // применить + заменить карту + обновить руку
                _deck.PlayCardAt(_chosen);
                List<BattleEvent> events = _resolver.PlayCard(card, _deck.CountNeutralInHand());
                yield return PlayEvents(events, card);

                // A killing blow plays the death animation and ends the loop at once, skipping the
                // refill and the enemy turn.
                if (_resolver.EnemyDead)
                {
                    CameraShake.Shake(0.4f, 0.35f);
                    yield return enemy.PlayDeath(0.55f);
                    break;
                }

                _deck.Refill(handSize);
                panel.RenderHand(_deck.Hand);
                yield return new WaitForSeconds(0.2f);

                // ход врага: зарядка или атака
                panel.SetInteractable(false);
                // On a charge round the enemy deals no damage; only the intent text is shown and
                // the loop pauses briefly.
                if (intent.IsCharge)
                {
                    panel.SetLog(intent.Text);
                    yield return new WaitForSeconds(0.45f);
                }
                else
                {
                    panel.SetLog("Ход врага...");
                    yield return enemy.PlayAttack();
                    // The neutral-card count is taken after the refill, so it reflects the hand
                    // the player holds during the enemy attack.
                    List<BattleEvent> enemyEvents = _resolver.EnemyAttack(intent.Damage, _deck.CountNeutralInHand());
                    yield return PlayEvents(enemyEvents, null);
                    if (_resolver.PlayerDead) break;
                    _deck.Refill(handSize);
                    panel.RenderHand(_deck.Hand);
                    yield return new WaitForSeconds(0.2f);
                }
            }

            // Only a dead enemy counts as a win; a dead player or a loop exit without a choice are
            // both treated as defeat.
            EndBattle(_resolver != null && _resolver.EnemyDead);
        }

        /// <summary>
        /// Runs as its own coroutine, so the double beat does not delay the turn.
        /// </summary>
        IEnumerator Heartbeat()
        {
            PlaySfx("heartbeat");
            yield return new WaitForSeconds(0.19f);
            PlaySfx("heartbeat");
        }

        /// <summary>
        /// The resolver has already applied the events. Each case therefore shows the resolver's
        /// current HP rather than adding ev.Amount, so with several damage events the bar already
        /// shows the post-turn value at the first one.
        /// </summary>
        IEnumerator PlayEvents(List<BattleEvent> events, PlayerCard sourceCard)
        {
            if (events == null) yield break;

            for (int i = 0; i < events.Count; i++)
            {
                BattleEvent ev = events[i];
                switch (ev.Type)
                {
                    case BattleEventType.DamageEnemy:
                        enemy.SetHp(_resolver.EnemyHp);
                        panel.SetLog($"{(sourceCard?.memName ?? "Удар")} → {ev.Amount} урона");
                        // Enemy numbers float above the centre (y 210) and player numbers below (y
                        // -210), each shifted sideways by a random offset.
                        panel.SpawnFloatingText($"−{ev.Amount}", UiColors.Damage, new Vector2(NextFloatOffset(), 210f));
                        PlaySfx("enemy_hit");
                        yield return enemy.PlayHit();
                        break;

                    case BattleEventType.DamagePlayer:
                        profile.SetHp(_resolver.PlayerHp);
                        panel.SetPlayerHp(_resolver.PlayerHp, _resolver.PlayerMaxHp);
                        panel.SetLog($"Ты получил {ev.Amount} урона");
                        panel.PlayHitShake(14f, 0.25f);
                        panel.Flash(new Color(0.9f, 0.15f, 0.2f), 0.25f);
                        CameraShake.Shake(0.35f, 0.22f);
                        panel.SpawnFloatingText($"−{ev.Amount}", new Color(1f, 0.35f, 0.35f, 1f), new Vector2(NextFloatOffset(), -210f));
                        PlaySfx("player_hit");
                        yield return new WaitForSeconds(0.15f);
                        break;

                    case BattleEventType.HealPlayer:
                        profile.SetHp(_resolver.PlayerHp);
                        panel.SetPlayerHp(_resolver.PlayerHp, _resolver.PlayerMaxHp);
                        panel.SetLog($"Мем подлечил тебя на {ev.Amount}");
                        panel.SpawnFloatingText($"+{ev.Amount}", UiColors.Heal, new Vector2(NextFloatOffset(), -210f));
                        yield return new WaitForSeconds(0.15f);
                        break;

                    case BattleEventType.ArmorBlocked:
                        panel.SetLog("Нейтральные мемы блокировали 1 урона");
                        panel.SpawnFloatingText("броня", UiColors.Armor, new Vector2(NextFloatOffset(), -150f));
                        yield return new WaitForSeconds(0.15f);
                        break;

                    case BattleEventType.DoubleDamage:
                        panel.SetLog($"Легендарный эффект: урон ×2 ({ev.Amount})");
                        panel.Flash(new Color(1f, 0.75f, 0.2f), 0.2f);
                        panel.SpawnFloatingText("×2", UiColors.Legendary, new Vector2(0f, 300f));
                        yield return new WaitForSeconds(0.2f);
                        break;
                }
            }

            // A short pause after the batch, even an empty one, before the loop continues.
            yield return new WaitForSeconds(0.1f);
        }

        // ---------------- Финал ----------------

        void EndBattle(bool victory)
        {
            // Cleared first so clicks or handlers arriving during the wrap-up see the battle as
            // over.
            InCombat = false;
            _waitingForCard = false;

            bool boss = _mem != null && _mem.isBoss;
            // A defeat first sets the profile's HP to 0, and the defeat branch below then restores
            // full HP.
            if (!victory && profile != null) profile.SetHp(0);
            int amount = 0;
            string cardMsg = string.Empty;

            if (victory)
            {
                // The reward is KillReward for the meme type, scaled by the zone multiplier (never
                // below 1), plus the boss bonus. For example, 10 likes at 1.5 gives 15, and a boss
                // adds 25 for 40.
                amount = economy != null && _mem != null ? economy.KillReward(_mem.type) : 0;
                ZoneData zone = ZoneManager.Instance != null ? ZoneManager.Instance.Current : null;
                if (zone != null)
                    amount = Mathf.RoundToInt(amount * Mathf.Max(1f, zone.likesMultiplier));
                if (boss) amount += bossBonusLikes;
                if (economy != null && amount > 0) economy.AddLikes(amount);
                cardMsg = RollCardDrop();
                PlaySfx("victory");
                panel.SetLog(boss ? "Босс повержен!" : "Победа!");
            }
            else
            {
                // The penalty is capped at the current likes: with 6 likes and a penalty of 10,
                // only 6 are taken. Without an economy it is 0, which also keeps the SpendLikes
                // call from running.
                int penalty = economy != null ? Mathf.Min(defeatPenalty, economy.CurrentLikes) : 0;
                amount = penalty;
                if (penalty > 0) economy.SpendLikes(penalty);
                if (profile != null) profile.ResetToMax();
                TeleportToSpawn();
                PlaySfx("defeat");
                panel.SetLog("Поражение...");
            }

            panel.Hide();

            if (GameStateMachine.Instance != null)
                GameStateMachine.Instance.ChangeState(GameState.Result);

            // Without a result panel the player goes straight back to exploration. The early
            // return skips the MarkDirty below, and HandleResultContinue already marks the save
            // dirty itself.
            if (resultPanel != null) ShowResult(victory, amount, cardMsg);
            else
            {
                Debug.LogError("[CombatManager] Не назначен ResultPanel — возвращаю игрока в игру.");
                HandleResultContinue();
                return;
            }

            if (SaveSystem.Instance != null) SaveSystem.Instance.MarkDirty();
        }

        string RollCardDrop()
        {
            if (cardPool == null || database == null) return string.Empty;
            ZoneData zone = ZoneManager.Instance != null ? ZoneManager.Instance.Current : null;
            // The zone bonus is added to the base chance and clamped to 0..1. With a chance of
            // 0.3, a drop happens when NextDouble returns 0.3 or less.
            float chance = cardDropChance + (zone != null ? zone.cardDropBonus : 0f);
            chance = Mathf.Clamp01(chance);
            if (_rng.NextDouble() > chance) return string.Empty;

            MemData mem = PickDropMem();
            if (mem == null) return string.Empty;

            // The string that AddOrUpgrade returns becomes the card message on the result panel.
            string result = cardPool.AddOrUpgrade(mem);
            if (AudioManager.Instance != null) AudioManager.Instance.PlayUI("ui_confirm");
            return result;
        }

        MemData PickDropMem()
        {
            if (database == null || database.all == null) return null;
            ZoneData zone = ZoneManager.Instance != null ? ZoneManager.Instance.Current : null;
            List<MemData> candidates = new List<MemData>();
            List<int> weights = new List<int>();
            int totalWeight = 0;
            for (int i = 0; i < database.all.Count; i++)
            {
                MemData m = database.all[i];
                // Bosses and the filler card never drop.
                if (m == null || m.isBoss || m.memId == fillerMemId) continue;
                int rarityBonus = (zone != null ? Mathf.Max(0, zone.rarityBonus) : 0);
                // Legendary cards weigh 1 plus the zone bonus, Rare cards 3 plus the bonus, and
                // all others 6. The bonus is floored at 0, so every weight is at least 1 and the
                // total is positive.
                int weight = m.rarity == Rarity.Legendary ? 1 + rarityBonus : m.rarity == Rarity.Rare ? 3 + rarityBonus : 6;
                candidates.Add(m);
                weights.Add(weight);
                totalWeight += weight;
            }

            if (candidates.Count == 0) return null;

            // Subtracts the weights in order until the roll goes negative. With weights 3, 5 and 6
            // (total 14), rolls 0–2 pick the first card, 3–7 the second and 8–13 the third.
            int roll = _rng.Next(totalWeight);
            for (int i = 0; i < candidates.Count; i++)
            {
                roll -= weights[i];
                if (roll < 0) return candidates[i];
            }
            return candidates[candidates.Count - 1];
        }

        void ShowResult(bool victory, int amount, string cardMessage)
        {
            if (resultPanel == null) return;
            // The heal button is offered only when the likes cover healCost. A missing profile is
            // treated as already full.
            bool canHeal = economy != null && economy.CanAfford(healCost);
            bool hpFull = profile == null || profile.IsFull;
            resultPanel.Show(victory, amount, healCost, canHeal, hpFull, cardMessage);
        }

        void HandleResultHeal()
        {
            if (economy == null || profile == null) return;
            int cost = healCost;
            // Checks the balance and the result of SpendLikes, so a failed payment never restores
            // HP.
            if (economy.CurrentLikes < cost) return;

            bool paid = economy.SpendLikes(cost);
            if (!paid) return;

            profile.ResetToMax();
            // Refreshes the heal button after the purchase, since both affordability and full HP
            // have changed.
            if (resultPanel != null) resultPanel.RefreshHeal(economy.CanAfford(cost), profile.IsFull);
            PlaySfx("ui_confirm");
            if (SaveSystem.Instance != null) SaveSystem.Instance.MarkDirty();
        }

        void HandleResultContinue()
        {
            if (resultPanel != null) resultPanel.Hide();
            // Removes the defeated or victorious meme before switching back to exploration and its
            // music.
            if (MemSpawner.Instance != null) MemSpawner.Instance.DespawnCurrent();
            if (GameStateMachine.Instance != null)
                GameStateMachine.Instance.ChangeState(GameState.Exploration);
            if (AudioManager.Instance != null)
                AudioManager.Instance.PlayMusic("exploration", 1f);
            if (SaveSystem.Instance != null) SaveSystem.Instance.MarkDirty();
        }

        void TeleportToSpawn()
        {
            if (playerRoot == null) return;
            Vector3 target = spawnPoint;
            // The current zone's spawn point is used only when the zone index is in range and the
            // point is set; otherwise the fixed spawnPoint is used.
            if (zones != null && zones.CurrentIndex >= 0 && zones.CurrentIndex < zones.zones.Count)
            {
                ZoneManager.ZoneRuntime z = zones.zones[zones.CurrentIndex];
                if (z != null && z.spawnPoint != null) target = z.spawnPoint.position;
            }
            CharacterController cc = playerRoot.GetComponent<CharacterController>();
            if (cc != null) cc.enabled = false;          // иначе CC сам вернёт на место
            playerRoot.position = target;
            // The controller is turned back on after the move so normal movement resumes from the
            // new position.
            if (cc != null) cc.enabled = true;
        }

        /// <summary>
        /// Random.Next excludes its upper bound, so offsets range from -120 to 120 inclusive.
        /// </summary>
        int NextFloatOffset() => _rng.Next(-120, 121);

        /// <summary>
        /// Sounds are skipped without error when no AudioManager exists.
        /// </summary>
        static void PlaySfx(string key)
        {
            if (AudioManager.Instance != null) AudioManager.Instance.PlaySFX(key);
        }
    }
}
