/*
 * Declares enums for rarity tiers, MemType categories and the Kill or Revive MemAction.
 */
using UnityEngine;

namespace Valtanex
{
    public enum Rarity { Common, Rare, Legendary }

    public enum MemType { Good, Evil, Neutral, Legendary }

    public enum MemAction { Kill, Revive }
}
