/*
 * Holds shared read-only UI colors as static fields, each an opaque RGBA value with every channel
 * in the 0 to 1 range.
 */
using UnityEngine;

namespace Valtanex
{
    public static class UiColors
    {
        /// <summary>
        /// Every alpha channel here is 1, so none of these colors makes text translucent.
        /// </summary>
        public static readonly Color Text = new Color(0.92f, 0.92f, 0.95f, 1f);
        public static readonly Color Dim = new Color(0.65f, 0.66f, 0.72f, 1f);

        public static readonly Color LikesHot = new Color(1f, 0.82f, 0.3f, 1f);
        public static readonly Color Damage = new Color(1f, 0.42f, 0.38f, 1f);
        public static readonly Color Heal = new Color(0.5f, 0.95f, 0.55f, 1f);
        public static readonly Color Armor = new Color(0.55f, 0.75f, 1f, 1f);
        public static readonly Color Legendary = new Color(1f, 0.84f, 0.2f, 1f);
    }
}
