/*
 * Declares the kinds of battle events, including armor blocks and double damage, and the straight,
 * heavy and boss enemy patterns.
 */
using UnityEngine;

namespace Valtanex
{
    public enum BattleEventType
    {
        DamageEnemy,
        DamagePlayer,
        HealPlayer,
        DoubleDamage,
        EnemyDefeated,
        PlayerDefeated,
        ArmorBlocked
    }

    public enum EnemyPattern { Straight, Heavy, Boss }
}
