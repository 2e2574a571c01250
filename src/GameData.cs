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
        new Color(1f/0xFF*0xCB, 1f/0xFF*0x3F, 1f/0xFF*0x3F, 1f),
        new Color(1f/0xFF*0x3F, 1f/0xFF*0xCB, 1f/0xFF*0x5A, 1f),
        new Color(1f/0xFF*0xCB, 1f/0xFF*0xB4, 1f/0xFF*0x3F, 1f),
    };

    /// <summary>
    /// The board's tiles 0 to 12 each way, with the factory and home tiles beyond it.
    /// </summary>
    public static TileMap Map = new TileMap(17, 16);

    public static readonly Vector2 HomeTile = new Vector2(8, 15);
    public static readonly Vector2 FactoryTile = new Vector2(16, 15);

    /// <summary>
    /// Holds the camera still until the local player's first move.
    /// </summary>
    public static bool CamLock = true;
    /// <summary>
    /// Enemies count from 1, as after a join: 0 stands for no enemy in a message's ids.
    /// </summary>
    public static uint EnemyCounter = 1;
}
