/*
 * Checks three pieces of game logic directly: a message round-trip through Serialize and the
 * byte-array constructor, A* search on a small grid, and picking a free player id. The A* test
 * replaces the static GameData.Map, and the id test creates scene objects and then destroys them.
 */
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>
/// The rules that the jobs rest on, in the test process itself: none of them starts the game.
/// </summary>
public class RuleTests
{
    [Fact]
    public void MessagesKeepTheirFieldsOnTheWireAndRejectOtherLengths()
    {
        var sent = new Message { PlayerId = 3, X = 130, Y = 122, Experience = 20, LastGeneratedEnemyId = 70000, IsShooting = true, LooksLeft = true, IsMoving = true };
        sent.ShotEnemyIds[2] = 9;
        var got = new Message(sent.Serialize());
        Assert.True(got.WellFormed);
        // Flags left unset in the sent message, LooksUp, LooksDown and LooksRight, must come back
        // false.
        Assert.Equal(new object[] { 3, 130, 122, 20, 70000u, 9u, true, false, false, true, false, true },
            new object[] { (int)got.PlayerId, (int)got.X, (int)got.Y, (int)got.Experience, got.LastGeneratedEnemyId, got.ShotEnemyIds[2], got.IsShooting, got.LooksUp, got.LooksDown, got.LooksLeft, got.LooksRight, got.IsMoving });
        // A 20-byte zero buffer must be reported as not well formed.
        Assert.False(new Message(new byte[20]).WellFormed);
    }

    [Theory]
    [InlineData(0, 1)]
    [InlineData(255, 7)]
    public void ExperienceSetsTheLevel(byte experience, int level) =>
        Assert.Equal(level, new Message { Experience = experience }.Level);

    [Fact]
    public void AStarGoesAroundBlockedTilesAndFindsNoWayIntoAWalledGoal()
    {
        GameData.Map = new TileMap(5, 5);
        // A wall across x = 2 but for its top tile.
        for (var y = 0; y < 4; y++)
            GameData.Map.GetNode(2, y).obstacleCount = 1;
        var path = AStar.Search(GameData.Map.GetNode(0, 0), GameData.Map.GetNode(4, 0));
        // The only gap is (2,4). Going there from (0,0) takes 6 steps and going on to (4,0) takes
        // 6 more, so the path has 13 nodes.
        Assert.Equal(13, path.Count);
        Assert.Equal(new Vector2(0, 0), path[0].position);
        // Index 6 is the gap tile.
        Assert.Equal(new Vector2(2, 4), path[6].position);
        // Following the parent links, each node sits exactly one orthogonal tile from the one
        // before it.
        Assert.All(path.Skip(1), n => Assert.Equal(1, Mathf.Abs(n.position.x - n.parent.position.x) + Mathf.Abs(n.position.y - n.parent.position.y)));
        // When start and goal are the same node, the path is that single node.
        Assert.Single(AStar.Search(GameData.Map.GetNode(4, 0), GameData.Map.GetNode(4, 0)));

        GameData.Map.GetNode(2, 4).obstacleCount = 1;
        // Once the gap is closed the goal cannot be reached, and the search returns an empty list.
        Assert.Empty(AStar.Search(GameData.Map.GetNode(0, 0), GameData.Map.GetNode(4, 0)));
    }

    [Fact]
    public void ANewPlayerTakesTheLowestFreeId()
    {
        var players = new byte[] { 1, 3 }.Select(id =>
        {
            var go = new GameObject("Player" + id) { tag = "Player" };
            go.AddComponent<Player>().Id = id;
            return go;
        }).ToArray();
        Player.FindNewPlayerInfo(out var id);
        // Ids 1 and 3 are taken, so 2 is the lowest free id.
        Assert.Equal(2, id);
        Object.DestroyImmediate(players[0]);
        Player.FindNewPlayerInfo(out id);
        Assert.Equal(4, id);
        Object.DestroyImmediate(players[1]);
    }
}
