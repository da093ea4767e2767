/*
 * Holds one zone's unlock cost, reward and enemy multipliers, loot bonuses and lighting colours as
 * an asset created from the editor's asset menu. OnValidate fills in a blank id and clamps a
 * negative cost.
 */
using UnityEngine;

namespace Valtanex
{
    [CreateAssetMenu(menuName = "Гробовщик/Зона", fileName = "Zone_New")]
    public class ZoneData : ScriptableObject
    {
        [Header("Идентификация")]
        public string zoneId = "cemetery";
        public string zoneName = "Кладбище";

        [Header("Доступ")]
        [Tooltip("Сколько лайков стоит открыть зону. У стартовой — 0.")]
        public int unlockCost;

        public bool isStartZone;

        [Header("Награды (чем глубже зона, тем щедрее)")]
        [Tooltip("Множитель лайков за победу в бою.")]
        public float likesMultiplier = 1f;

        [Tooltip("Насколько сильнее мемы в этой зоне (множитель HP), 1 = как в первой.")]
        public float enemyHpMultiplier = 1f;

        [Header("Контент")]
        [Tooltip("Зона с боссом «Забвение».")]
        public bool isBossZone;

        [Tooltip("Прибавка к шансу выпадения карты, 0..1. В склепе +0.25 = 55% вместо 30%.")]
        public float cardDropBonus;

        [Tooltip("Прибавка к весу редких и легендарных карт в дропе.")]
        public int rarityBonus;

        [Header("Настроение")]
        public Color lightTint = new Color(0.7f, 0.78f, 1f);
        public Color fogTint = new Color(0.05f, 0.06f, 0.1f);
        public Color ambientTint = new Color(0.22f, 0.24f, 0.32f);
        public Color groundColor = new Color(0.13f, 0.16f, 0.13f);

        private void OnValidate()
        {
            if (string.IsNullOrWhiteSpace(zoneId))
            {
                // A blank or whitespace id falls back to the asset's name in lower case, so an
                // asset named Zone_Crypt gets zone_crypt.
                zoneId = name.ToLowerInvariant();
            }

            // OnValidate runs in the editor when values change, so a negative cost typed in is
            // reset to 0 right away.
            if (unlockCost < 0)
            {
                unlockCost = 0;
            }
        }
    }
}
