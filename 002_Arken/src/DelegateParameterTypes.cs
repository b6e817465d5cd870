/// <summary>
/// Types that only the older delegates of Delegates.cs name (walls, teleporters, abilities, tokens,
/// beat maps); nothing raises those delegates, so the types carry no members.
/// </summary>
public class ArkenWallTile { }

public class TeleportTile { }

public class Ability { }

public class Token { }

public class Beatmap
{
    public class BeatInfo { }
}
