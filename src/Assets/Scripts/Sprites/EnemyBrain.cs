namespace Valtanex
{
    /// <summary>
    /// Намерение врага на один ход (урон 0 — копит силы без атаки).
    /// </summary>
    public struct EnemyIntent
    {
        public int Damage;
        public bool IsCharge;
        public string Text;
    }

    /// <summary>
    /// Паттерн атаки врага: ровный / тяжёлый / босс. Чистая логика без Unity.
    /// </summary>
    public class EnemyBrain
    {
        public int Turn { get; private set; }

        private readonly EnemyPattern _pattern;
        private readonly int _baseDamage;

        public EnemyBrain(EnemyPattern pattern, int baseDamage)
        {
            _pattern = pattern;
            _baseDamage = baseDamage < 0 ? 0 : baseDamage;
        }

        /// <summary>Следующее намерение врага (счётчик хода растёт каждый вызов).</summary>
        public EnemyIntent Next()
        {
            Turn++;
            switch (_pattern)
            {
                case EnemyPattern.Heavy:
                    return Heavy();
                case EnemyPattern.Boss:
                    return Boss();
                case EnemyPattern.Straight:
                default:
                    return new EnemyIntent { Damage = _baseDamage, IsCharge = false, Text = $"Атака: {_baseDamage}" };
            }
        }

        /// <summary>Чередует две фазы: накопление и двойной удар.</summary>
        private EnemyIntent Heavy()
        {
            if (Turn % 2 == 1)
                return new EnemyIntent { Damage = 0, IsCharge = true, Text = "Копит силы..." };

            int dmg = _baseDamage * 2;
            return new EnemyIntent { Damage = dmg, IsCharge = false, Text = $"Тяжёлый удар: {dmg}" };
        }

        /// <summary>Босс: удар → накопление → обрушение ×3.</summary>
        private EnemyIntent Boss()
        {
            int phase = (Turn - 1) % 3;
            if (phase == 1)
                return new EnemyIntent { Damage = 0, IsCharge = true, Text = "Забвение сгущается..." };
            if (phase == 2)
            {
                int dmg = _baseDamage * 3;
                return new EnemyIntent { Damage = dmg, IsCharge = false, Text = $"Обрушение: {dmg}" };
            }
            return new EnemyIntent { Damage = _baseDamage, IsCharge = false, Text = $"Атака: {_baseDamage}" };
        }

        /// <summary>Описание паттерна для экрана выбора (подсказка перед боем).</summary>
        public static string Describe(EnemyPattern pattern, int baseDamage)
        {
            switch (pattern)
            {
                case EnemyPattern.Heavy: return "Чередует накопление и двойной удар";
                case EnemyPattern.Boss: return "Босс: удар → накопление → обрушение ×3";
                default: return "Бьёт каждый ход";
            }
        }
    }
}
