using System.Collections.Generic;

namespace Valtanex
{
    /// <summary>
    /// Чистый граф допустимых переходов между состояниями игры. Без Unity.
    /// </summary>
    public static class StateTransitions
    {
        private static readonly Dictionary<GameState, GameState[]> Map = new Dictionary<GameState, GameState[]>
        {
            { GameState.MainMenu,    new[] { GameState.Exploration } },
            { GameState.Exploration, new[] { GameState.MainMenu, GameState.Digging, GameState.Combat } },
            { GameState.Digging,     new[] { GameState.Exploration, GameState.Choice, GameState.Combat } },
            { GameState.Choice,      new[] { GameState.Exploration } },
            { GameState.Combat,      new[] { GameState.Result, GameState.Exploration } },
            { GameState.Result,      new[] { GameState.Exploration, GameState.MainMenu } },
        };

        /// <summary>Можно ли переключиться из <paramref name="from"/> в <paramref name="to"/>.</summary>
        public static bool Can(GameState from, GameState to)
        {
            if (from == to) return false;                    // переход в то же состояние не нужен
            if (!Map.TryGetValue(from, out var targets)) return false;
            return System.Array.IndexOf(targets, to) >= 0;
        }

        /// <summary>Персонаж движется только в исследовании.</summary>
        public static bool MovementAllowed(GameState state) => state == GameState.Exploration;

        /// <summary>Курсор захвачен в исследовании и при копании лопатой (wipe работает с мыши).</summary>
        public static bool CursorLocked(GameState state)
            => state == GameState.Exploration || state == GameState.Digging;
    }
}
