/*
 * Simulates one fight between the player and a meme enemy as pure HP state. The constructor clamps
 * the starting HP. PlayCard applies a card's damage from CardProgression.DamageOf, plus an
 * optional heal. EnemyAttack applies the enemy's hit minus armor. Both methods return BattleEvent
 * lists in the order the effects happened, so the UI can replay them. Once either side reaches 0
 * HP, BattleOver makes both methods return empty lists and leave HP untouched.
 */
using System.Collections.Generic;

namespace Valtanex
{
    /// <summary>
    /// Чистая симуляция боя с мемом (без Unity). Применяет урон/эффекты и возвращает
    /// события для UI.
    /// </summary>
    public class CombatResolver
    {
        public int PlayerHp { get; private set; }
        public int PlayerMaxHp { get; private set; }
        public int EnemyHp { get; private set; }
        public int EnemyMaxHp { get; private set; }

        public bool EnemyDead { get { return EnemyHp <= 0; } }
        public bool PlayerDead { get { return PlayerHp <= 0; } }
        public bool BattleOver { get { return EnemyDead || PlayerDead; } }

        /// <summary>
        /// Set by the first Legendary card played on this resolver. Only that card gets double
        /// damage; later Legendary cards hit normally.
        /// </summary>
        private bool _legendaryUsed;

        public CombatResolver(int playerHp, int playerMaxHp, int enemyHp, int enemyMaxHp)
        {
            // Max HP below 1 is raised to 1 so the clamp range is valid. Current HP is then
            // clamped into 0..max, so 40 HP with max 30 starts at 30.
            PlayerMaxHp = playerMaxHp < 1 ? 1 : playerMaxHp;
            PlayerHp = Clamp(playerHp, 0, PlayerMaxHp);
            EnemyMaxHp = enemyMaxHp < 1 ? 1 : enemyMaxHp;
            EnemyHp = Clamp(enemyHp, 0, EnemyMaxHp);
        }

        /// <summary>Игрок разыгрывает карту. Возвращает события для UI.</summary>
        public List<BattleEvent> PlayCard(PlayerCard card, int neutralInHand)
        {
            var ev = new List<BattleEvent>();
            if (card == null || BattleOver) return ev;

            int dmg = CardProgression.DamageOf(card);
            if (card.type == MemType.Legendary && !_legendaryUsed)
            {
                _legendaryUsed = true;
                // Example: a Legendary card with base 4 at level 2 has DamageOf 4 + 1×3 = 7,
                // doubled to 14. The DoubleDamage event, carrying 14, comes before DamageEnemy.
                dmg *= 2; // первая легендарка — двойной урон
                ev.Add(BattleEvent.Make(BattleEventType.DoubleDamage, dmg, card.memId));
            }

            // HP is floored at 0, but the DamageEnemy event reports the full dmg even when it
            // overkills.
            EnemyHp = Clamp(EnemyHp - dmg, 0, EnemyMaxHp);
            ev.Add(BattleEvent.Make(BattleEventType.DamageEnemy, dmg, card.memId));

            // Добрый мем: лёгкий отклик до +2 HP.
            if (card.type == MemType.Good)
            {
                // The heal is the missing HP capped at 2: at 29/30 it heals 1. At full HP it is 0,
                // and no event is added.
                int heal = Clamp(PlayerMaxHp - PlayerHp, 0, 2);
                if (heal > 0)
                {
                    PlayerHp += heal;
                    ev.Add(BattleEvent.Make(BattleEventType.HealPlayer, heal, card.memId));
                }
            }

            // EnemyDefeated is appended last, after any heal event, so the UI sees the hit resolve
            // first.
            if (EnemyDead) ev.Add(BattleEvent.Make(BattleEventType.EnemyDefeated, 0, card.memId));
            return ev;
        }

        /// <summary>Враг атакует. Нейтральные мемы в руке поглощают часть (armor).</summary>
        public List<BattleEvent> EnemyAttack(int baseDamage, int neutralInHand)
        {
            var ev = new List<BattleEvent>();
            if (BattleOver) return ev;

            // Две и более нейтральные карты в руке поглощают 1 урона удара.
            int armor = neutralInHand >= 2 ? 1 : 0;
            // With two neutrals in hand, a base of 5 deals 4 and a base of 1 deals 0. Negative
            // base damage clamps to 0, so an attack never heals.
            int taken = Clamp(baseDamage - armor, 0, 999);
            // The event reports the armor value, not what was actually absorbed; a base of 0 still
            // reports 1.
            if (armor > 0) ev.Add(BattleEvent.Make(BattleEventType.ArmorBlocked, armor));

            PlayerHp = Clamp(PlayerHp - taken, 0, PlayerMaxHp);
            ev.Add(BattleEvent.Make(BattleEventType.DamagePlayer, taken));

            if (PlayerDead) ev.Add(BattleEvent.Make(BattleEventType.PlayerDefeated, 0));
            return ev;
        }

        private static int Clamp(int value, int min, int max) => value < min ? min : (value > max ? max : value);
    }

    /// <summary>
    /// Amount's meaning depends on Type (damage, heal or blocked armor). CardId stays null for
    /// enemy-side events.
    /// </summary>
    public struct BattleEvent
    {
        public BattleEventType Type;
        public int Amount;
        public string CardId;

        public static BattleEvent Make(BattleEventType type, int amount, string cardId = null)
        {
            return new BattleEvent { Type = type, Amount = amount, CardId = cardId };
        }
    }
}
