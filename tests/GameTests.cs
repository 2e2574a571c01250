/*
 * Every test but the first hands its body to InChild, so it runs in a fresh process on a newly
 * built example scene. A body advances the game in one of two ways: Frames steps fixed 1/60 s
 * frames without waiting, and Until paces frames to the clock so that datagrams can arrive. The
 * body then reads the result through GameObject.Find, GameData's statics and the Local player.
 * Most bodies open with Frames(0.6f), which is past the point, between 0.45 and 0.55 s of frames,
 * at which the local player appears.
 */
using System;
using System.Linq;
using System.Net.Sockets;
using UnityEngine;
using Xunit;
using static Child;

/// <summary>
/// One test a job of shared/JOBS.md, each on the example's scene in a process of its own.
/// </summary>
public class GameTests
{
    /// <summary>
    /// Assumes the local player is Player1, which holds only when no peer has taken that Id; before
    /// the player appears this throws.
    /// </summary>
    private static Player Local => GameObject.Find("Player1").GetComponent<Player>();

    /// <summary>
    /// Counts WallEdge objects too, since both prefabs carry a Wall; the prefabs themselves are not
    /// in the scene and are not counted.
    /// </summary>
    private static int Walls => GameObject.Scene().Count(go => go.GetComponent<Wall>() != null);

    private static GameObject[] Enemies => GameObject.FindGameObjectsWithTag("Enemy");

    /// <summary>
    /// Makes an enemy outside the factory's timing, with the next Id from GameData.EnemyCounter,
    /// and places it only after one frame, once its Start and first Update have run.
    /// </summary>
    private static Enemy NewEnemyAt(Vector3 position)
    {
        var factory = GameObject.Find("EnemyFactory").GetComponent<EnemyFactory>();
        var enemy = ((GameObject)UnityEngine.Object.Instantiate(factory.EnemyPrefab)).GetComponent<Enemy>();
        enemy.Id = GameData.EnemyCounter++;
        Frames(1 / 60f);
        enemy.transform.position = position;
        return enemy;
    }

    /// <summary>
    /// A second player: the test's own socket, sending to the group over MULTICAST_INTERFACE.
    /// </summary>
    private static UdpClient Peer()
    {
        var peer = new UdpClient();
        peer.Client.SetSocketOption(SocketOptionLevel.IP, SocketOptionName.MulticastInterface, UdpConstants.Interface.GetAddressBytes());
        return peer;
    }

    [Fact]
    public void TheExampleTakesTypedCommandsUntilEscape()
    {
        // The input is a one-second wait, one second of DownArrow, then Escape. The trailing
        // 30-second wait can pass only if Escape has ended the run, because the run is killed at
        // 20 s and its exit code is then not 0.
        var output = Run("\"" + AppContext.BaseDirectory + "example.dll\"", "1\nDownArrow 1\nEscape 0.1\n30\n", 20);
        Assert.StartsWith("exit 0", output);
        Assert.Contains("Local player ended up with #1", output);
    }

    [Fact]
    public void StartCreatesTheLocalPlayer() => InChild(() =>
    {
        Frames(0.45f);
        Assert.Null(GameObject.Find("Player1"));
        Frames(0.1f);
        Assert.True(Local.IsLocal);
        Assert.Equal(1, Local.Id);
        Assert.Equal(new Vector3(8, 0, 8), Local.transform.position);
        var textures = GameObject.Find("Server").GetComponent<UdpReceive>().PlayerTextures;
        Assert.Same(textures[0], Util.FindChild(Local.gameObject, "LawnHead").renderer.material.GetTexture("_MainTex"));
        Assert.False(Screen.showCursor);
        // sinceGameStarted is under 0.1 s although 0.55 s of frames have run, so it does not count
        // from the first frame.
        Assert.True(EnemyFactory.sinceGameStarted < 0.1f);
    });

    [Fact]
    public void ArrowsMoveOneTileAtATime() => InChild(() =>
    {
        Frames(0.6f);
        Frames(0.3f, KeyCode.DownArrow);
        // After 0.3 s of DownArrow the step has not landed: Y is still the starting 127+4, though
        // the walk clip already plays.
        Assert.Equal(127 + 4, Local.State.Y);
        Assert.True(Local.animation.IsPlaying("walk"));
        Assert.Null(GameObject.Find("Splash"));
        Assert.False(GameData.CamLock);
        Frames(0.15f, KeyCode.DownArrow);
        Assert.Equal(127 + 5, Local.State.Y);
        Frames(0.1f);
        Assert.True(Local.animation.IsPlaying("idle"));

        // The board's edge stops it, and a held horizontal key keeps the vertical one still.
        Frames(2, KeyCode.DownArrow);
        Assert.Equal(127 + 6, Local.State.Y);
        Frames(0.45f, KeyCode.LeftArrow, KeyCode.UpArrow);
        Assert.Equal(127 + 5, Local.State.X);
        Assert.Equal(127 + 6, Local.State.Y);
        // The held UpArrow changed neither Y nor the facing.
        Assert.True(Local.State.LooksDown);
        Frames(1);
        // Tiles map to world units as 2 × (tile − 127): X 127+5 gives x 10, and Y 127+6 gives z
        // 12.
        Assert.True(Vector3.Distance(new Vector3(10, 0, 12), Local.transform.position) < 0.3f);
        Assert.True((Local.transform.rotation * Vector3.forward).z < -0.99f);
    });

    [Fact]
    public void StepsLeaveWallsThatDie() => InChild(() =>
    {
        Frames(0.6f);
        Frames(0.45f, KeyCode.DownArrow);
        var first = GameObject.Find("Wall");
        Assert.Equal(new Vector3(8, 1.5f, 8), first.transform.position);
        var cube = first.transform.Find("WallPrefab/Cube").gameObject;
        Assert.Equal(GameData.PlayerColors[0], cube.renderer.material.GetColor("_TintColor"));
        Assert.Equal(1, GameData.Map.GetNode(10, 11).obstacleCount);

        Frames(0.45f, KeyCode.LeftArrow);
        Assert.NotNull(GameObject.Find("WallEdge"));

        // Seven more steps make nine walls: the oldest fades out and goes.
        for (var i = 0; i < 7; i++)
            Frames(0.45f, i < 6 ? KeyCode.UpArrow : KeyCode.LeftArrow);
        Assert.Equal(9, Walls);
        Frames(0.25f);
        // Within 0.25 s the oldest wall's tint alpha has fallen below 0.6, and 0.3 s later the
        // wall is gone.
        Assert.True(cube.renderer.material.GetColor("_TintColor").a < 0.6f);
        Frames(0.3f);
        Assert.True(first == null);
        Assert.Equal(8, Walls);
        Frames(7.5f);
        Assert.Equal(0, Walls);
    });

    [Fact]
    public void TheFactorySpawnsEnemiesFasterWithExperience() => InChild(() =>
    {
        Frames(0.6f);
        Frames(4.9f);
        // No enemy after 5.5 s of frames, and one after 5.7 s.
        Assert.Empty(Enemies);
        Frames(0.2f);
        var enemy = Assert.Single(Enemies).GetComponent<Enemy>();
        Assert.Equal(1u, enemy.Id);
        Assert.True(Vector3.Distance(new Vector3(20, 0, 18), enemy.transform.position) < 1);

        // With Experience 10, a second enemy follows within 2.55 s.
        Local.State.Experience = 10;
        Frames(2.55f);
        Assert.Equal(2, Enemies.Length);
    });

    [Fact]
    public void AnEnemyAtHomeDropsEveryPlayerALevel() => InChild(() =>
    {
        Frames(0.6f);
        Local.State.Experience = 3;
        Frames(5.1f);
        var enemy = Enemies[0].GetComponent<Enemy>();
        // Until runs frames until the enemy reaches HomeTile and is marked killed.
        Until(() => enemy.killed);
        Assert.Equal(GameData.HomeTile, enemy.Position);
        Assert.True(Vector3.Distance(new Vector3(4, 0, 18), enemy.transform.position) < 0.5f);
        Assert.Equal(1, Local.State.Experience);
        // Reaching home cost 2 experience, from 3 down to 1, leaving level 2.
        Assert.Equal(2, Local.State.Level);
        Frames(1.6f);
        Assert.True(enemy == null);
    });

    [Fact]
    public void SpaceShootsTheNearestEnemiesAndLevelsUp() => InChild(() =>
    {
        Frames(0.6f);
        var far = NewEnemyAt(new Vector3(-10, 0, 18));
        Frames(1.5f);
        // Created in the order z 10, 9, 11, 12, which puts them at distances 2, 1, 3 and 4 from
        // the player at (8, 8).
        var near = new[] { 10, 9, 11, 12 }.Select(z => NewEnemyAt(new Vector3(8, 0, z))).ToArray();
        Frames(0.1f, KeyCode.Space);
        Assert.False(near[0].hit);

        // After the cooldown three of the four in range are shot, the farthest left.
        Frames(0.3f);
        Frames(0.1f, KeyCode.Space);
        // The three nearest, at distances 1, 2 and 3, are hit, each with its own laser; the one at
        // distance 4 is not.
        Assert.Equal(new[] { true, true, true, false }, near.Select(e => e.hit));
        Assert.False(far.hit);
        Assert.Equal(3, GameObject.Scene().Count(go => go.GetComponent<Laser>() != null));
        Frames(1.1f);
        Assert.True(near[0].killed);
        // Three kills give Experience 3 and level 3, and the LawnHead then carries Upgrade3 in
        // place of Upgrade1.
        Assert.Equal(3, Local.State.Experience);
        Assert.Equal(3, Local.State.Level);
        Assert.NotNull(Util.FindChild(Local.gameObject, "LawnHead/Upgrade3"));
        Assert.Null(Util.FindChild(Local.gameObject, "LawnHead/Upgrade1"));
        // Guard prints script exceptions to the console, which the child process redirects into
        // Log.
        Assert.DoesNotContain("Exception", Log.ToString());
    });

    [Fact]
    public void TheExpBarShowsProgressWithinTheLevel() => InChild(() =>
    {
        Frames(0.6f);
        Local.State.Experience = 2;
        Frames(2);
        var bar = Util.FindChild(Local.gameObject, "UI/ExpBar").transform;
        // At Experience 2 the bar is half full: its x scale is half the full value and its x
        // position is 0.5, checked to 3 and 2 decimals.
        Assert.Equal(0.5f * 0.2092277f, bar.localScale.x, 3);
        Assert.Equal(0.5f, bar.localPosition.x, 2);
    });

    [Fact]
    public void DatagramsDriveARemotePlayer() => InChild(() =>
    {
        Frames(0.6f);
        using var peer = Peer();
        var state = new Message { PlayerId = 2, X = 127 - 4, Y = 127 + 4 };
        // Sends the first 21 bytes of the serialized message to the multicast group on the game's
        // port.
        void Send() => peer.Send(state.Serialize(), 21, "224.0.0.1", UdpConstants.Port);

        // The game's own state comes back to it.
        Until(() => Log.ToString().Contains("Recieved a enemy counter sync from #1"), 12);
        Assert.NotEmpty(Enemies);
        Send();
        Until(() => GameObject.Find("Player2") != null);
        var remote = GameObject.Find("Player2").GetComponent<Player>();
        Assert.False(remote.IsLocal);
        Assert.Equal(new Vector3(-8, 0, 8), remote.transform.position);
        Assert.Null(Util.FindChild(remote.gameObject, "UI"));
        Frames(1 / 60f);
        Assert.Empty(Enemies);
        // Within a frame of Player2 joining, the local enemies are gone and the counter is back at
        // 1.
        Assert.Equal(1u, GameData.EnemyCounter);

        // A step lays the remote player's wall in its colour; a shot lasers the enemy it names.
        state.Y++;
        state.IsMoving = state.LooksUp = true;
        Send();
        Until(() => GameObject.Find("Wall") != null);
        Assert.True(remote.animation.IsPlaying("walk"));
        var cube = GameObject.Find("Wall").transform.Find("WallPrefab/Cube").gameObject;
        Assert.Equal(GameData.PlayerColors[1], cube.renderer.material.GetColor("_TintColor"));
        var enemy = NewEnemyAt(new Vector3(-8, 0, 14));
        state.IsShooting = true;
        state.ShotEnemyIds[0] = enemy.Id;
        Send();
        Until(() => enemy.hit);

        // A counter from another player resyncs this one.
        state.IsShooting = false;
        state.LastGeneratedEnemyId = 40;
        Send();
        Until(() => GameData.EnemyCounter == 41);

        // 2.3 s of frames with no new datagram remove the remote player and its wall.
        Frames(2.3f);
        Assert.True(remote == null);
        Assert.Null(GameObject.Find("Wall"));

        // A peer whose Id is not the next free one keeps its own.
        state.PlayerId = 3;
        Send();
        Until(() => GameObject.Find("Player3") != null);
        Assert.Null(GameObject.Find("Player2"));
    });

    [Fact]
    public void AJoiningGameTakesTheNextIdAndLeavesTheCounterToTheLowest() => InChild(() =>
    {
        using var peer = Peer();
        var state = new Message { PlayerId = 1, X = 127 + 4, Y = 127 + 4 }.Serialize();
        // Sends Player1's state every 20 ms from the start, both before and while the game starts
        // up.
        using var timer = new System.Threading.Timer(_ => peer.Send(state, 21, "224.0.0.1", UdpConstants.Port), null, 0, 20);

        Until(() => GameObject.Find("Player1") != null);
        Until(() => GameObject.Find("Player2") != null);
        // With Id 1 taken by the peer, the local player becomes Player2, at world (−8, 8) and with
        // the second texture.
        var local = GameObject.Find("Player2").GetComponent<Player>();
        Assert.True(local.IsLocal);
        Assert.Equal(new Vector3(-8, 0, 8), local.transform.position);
        var textures = GameObject.Find("Server").GetComponent<UdpReceive>().PlayerTextures;
        Assert.Same(textures[1], Util.FindChild(local.gameObject, "LawnHead").renderer.material.GetTexture("_MainTex"));

        Until(() => Log.ToString().Contains("Enemy #1 generated"));
        Frames(0.2f);
        // Once enemies are generated, this game, with the higher Id, never logs that it will try
        // to sync.
        Assert.DoesNotContain("will attempt to sync", Log.ToString());
    });

    [Fact]
    public void TheCameraFollowsAndKeysMuteAndQuit() => InChild(() =>
    {
        Frames(0.6f);
        var camera = Camera.main.transform;
        var origin = camera.position;
        Frames(0.1f, KeyCode.M);
        Assert.Equal(0, AudioListener.volume);
        // A frame with M released is needed between the presses. GetKeyDown needs the key up in
        // the previous frame, and a second Frames call with M would begin with M still held.
        Frames(0.1f);
        Frames(0.1f, KeyCode.M);
        Assert.Equal(1, AudioListener.volume);

        Frames(0.45f, KeyCode.DownArrow);
        Frames(3);
        // After one step down and 3 s, the camera has moved more than a unit below its start in
        // both x and z.
        Assert.True(camera.position.x < origin.x - 1 && camera.position.z < origin.z - 1);
        Frames(0.1f, KeyCode.Escape);
        Assert.False(Host.Running);
    });

    [Fact]
    public void DangerFlashesWhileAnEnemyIsNear() => InChild(() =>
    {
        Frames(0.6f);
        var material = GameObject.Find("Danger").renderer.material;
        var enemy = NewEnemyAt(new Vector3(0, 0, 10));
        var alphas = Enumerable.Range(0, 20).Select(_ =>
        {
            Frames(1 / 60f);
            return material.GetColor("_TintColor").a;
        }).ToArray();
        Assert.True(alphas.Max() > 0.6f);
        enemy.Kill();
        Frames(1 / 60f);
        Assert.Equal(0, material.GetColor("_TintColor").a);
    });
}
