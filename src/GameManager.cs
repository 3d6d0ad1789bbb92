public enum GameState
{
    Playing,
    Tutorial,
    Paused,
    Over
}

public enum GameMode
{
    Normal,
    SuddenDeath
}

public enum MissileType
{
    Slow,
    Medium,
    Fast,
    Laser
}

public enum LeaderboardState
{
    Global,
    Player,
    Friend
}
