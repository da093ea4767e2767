using System;
using System.Collections.Generic;

namespace Valtanex
{
    /// <summary>
    /// Карточка в сохранении: level и сколько копий мема в коллекции.
    /// </summary>
    [Serializable]
    public class CardSaveData
    {
        public string memId;
        public int level = 1;
        /// <summary>Копии мема в коллекции (≥1). 2 = уровень 2, 3 = уровень 3.</summary>
        public int copies = 1;
    }

    /// <summary>
    /// Корень сохранения (версия 2). Старые сейвы нормализуются через MigrateFrom1.
    /// </summary>
    [Serializable]
    public class SaveData
    {
        public const int CurrentVersion = 2;

        /// <summary>Нормализует старый сейв (v1) в модель копить копии (v2).</summary>
        public void MigrateFrom1()
        {
            if (cards == null) cards = new List<CardSaveData>();
            for (int i = 0; i < cards.Count; i++)
                if (cards[i] != null)
                {
                    if (cards[i].copies < 1) cards[i].copies = 1;
                    if (cards[i].level < 1) cards[i].level = 1;
                }
            if (deckIds == null) deckIds = new List<string>();
            if (unlockedZones == null) unlockedZones = new List<string>();
            if (timeOfDay <= 0f) timeOfDay = 0.25f;
            saveVersion = CurrentVersion;
        }
        public int saveVersion = CurrentVersion;
        public int likes = 25;
        public int playerHp = 30;
        public string zone = "Cemetery";
        public float playerX;
        public float playerY;
        public float playerZ;

        public float playerYaw;
        public List<string> dugGraveIds = new List<string>();
        public List<string> openedSealIds = new List<string>();
        public List<CardSaveData> cards = new List<CardSaveData>();
        public List<string> deckIds = new List<string>();

        /// <summary>Ключи разблокированных зон (v2).</summary>
        public List<string> unlockedZones = new List<string>();

        /// <summary>Открытые стили склепа (индексы, v2).</summary>
        public List<int> graveStyleIds = new List<int>();
        /// <summary>Стиль склепа. Запоминается между заходами.</summary>
        public int graveStyle;
        /// <summary>Доля дневного цикла; запоминается между заходами.</summary>
        public float timeOfDay = 0.25f;

        /// <summary>v2 — основная модель прогрессии; v1 грузится через MigrateFrom1.</summary>
        public bool IsSupportedVersion => saveVersion == CurrentVersion;
    }
}
