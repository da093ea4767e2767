using System;
using System.Collections.Generic;
using UnityEngine;

namespace Valtanex
{
    /// <summary>
    /// Скин интерфейса — ассет-файл (пресет), который перетаскивается в слот
    /// окна 12 «Скин интерфейса» и применяется кнопкой «Применить».
    /// Создание пресета: Assets ▸ Create ▸ Гробовщик ▸ Скин интерфейса.
    /// В код ничего не зашито: все картинки назначаются в ассете.
    /// </summary>
    [CreateAssetMenu(menuName = "Гробовщик/Скин интерфейса", fileName = "UiSkin")]
    public class UiSkinData : ScriptableObject
    {
        [Header("Основа интерфейса")]
        [Tooltip("Фон панелей и плашек.")] public Sprite panel;
        [Tooltip("Фон кнопок.")] public Sprite button;
        [Tooltip("Рамка поверх кнопки или карты.")] public Sprite outline;
        [Tooltip("Рамка карты мема.")] public Sprite cardFrame;
        [Tooltip("Иконка лайка.")] public Sprite heart;
        [Tooltip("Фон экрана боя.")] public Sprite combatBackground;

        [Header("Иконки типов карт")]
        public Sprite iconEvil;
        public Sprite iconNeutral;
        public Sprite iconGood;
        public Sprite iconLegendary;

        [Serializable]
        public class StatusIcon
        {
            public string key;
            public Sprite sprite;
        }

        [Header("Статусы (по именам файлов)")]
        public List<StatusIcon> statuses = new List<StatusIcon>();

        [Header("Служебное (окно 12 запоминает применённое)")]
        [Tooltip("Имя спрайта, последнее применённое на панели — чтобы «Применить» обновлял картинки при смене слота.")]
        public string appliedPanel;
        public string appliedButton;
        public string appliedOutline;
        public string appliedHeart;

        public Sprite IconFor(MemType type)
        {
            switch (type)
            {
                case MemType.Evil: return iconEvil;
                case MemType.Good: return iconGood;
                case MemType.Legendary: return iconLegendary;
                default: return iconNeutral;
            }
        }

        public Sprite StatusIconFor(string key)
        {
            if (string.IsNullOrEmpty(key) || statuses == null) return null;
            for (int i = 0; i < statuses.Count; i++)
            {
                StatusIcon s = statuses[i];
                if (s == null) continue;
                if (string.IsNullOrEmpty(s.sprite?.name)) continue;
                if (s.key == key) return s.sprite;
            }
            return null;
        }

        // Применённый скин — любой код, который сам создаёт UI, читает его
        // через Instance, чтобы рисовать всё то же, что выбрано в окне 12.
        public static UiSkinData Instance { get; set; }
    }
}
