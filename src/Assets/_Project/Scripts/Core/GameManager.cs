namespace Valtanex
{
    public enum GameState { MainMenu, Exploration, Digging, Choice, Combat, Result }

    public enum SoundGroup { Music, Sfx, UI, Ambience }
}
