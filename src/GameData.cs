using UnityEngine;

public static class GameData
{
    public const float TileSize = 2;

    /// <summary>
    /// Experience needed for each level, from level 0 upward; a byte caps it at 255.
    /// </summary>
    public static readonly byte[] LevelExperience =
    {
        0,
        1,
        3,
        10,
        20,
        100,
        255
    };

    /// <summary>
    /// Shot counts indexed by level, parallel to LevelExperience.
    /// </summary>
    public static readonly int[] LevelShots =
    {
        15,
        11,
        9,
        7,
        5,
        5,
        3
    };

    public static readonly Color[] PlayerColors =
    {
        new Color(1f/0xFF*0x3F, 1f/0xFF*0x6D, 1f/0xFF*0xCB, 1f),
    };

    public static TileMap Map;

    public static readonly Vector2 HomeTile = new Vector2(8, 15);
    public static readonly Vector2 FactoryTile = new Vector2(16, 15);

    public static bool CamLock;
    public static uint EnemyCounter;
}
