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

    public struct EnemyIntent
    {
        public int Damage;
        public bool IsCharge;
        public string Text;
    }
}
