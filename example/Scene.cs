/*
 * Build makes three kinds of object: prefabs from Host.Prefab, which stay out of Host.Roots; scene
 * objects from new GameObject, which join the roots and whose scripts start on the next frame; and
 * children from Child. The prefabs are handed to the scene scripts' public fields, so each later
 * Instantiate copies them into the scene. Textures, materials and clips are blank, so only names,
 * tags and the set of components on each object matter here.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The scene that Unity would load for the game, with blank placeholders for its art: the objects
/// that the scripts look up, and the prefabs kept out of the scene until they are instantiated.
/// </summary>
internal static class Scene
{
    public static void Build()
    {
        // The same array of four textures goes to both UdpReceive and Startup below.
        var textures = new Texture2D[4];
        for (var i = 0; i < 4; i++)
            textures[i] = new Texture2D(1, 1) { name = "Player" + (i + 1) };

        var wall = Host.Prefab("Wall");
        wall.AddComponent<Wall>();
        // Child names nest into paths such as WallPrefab/Cube, which the tests look up with
        // Transform.Find.
        Child(Child(wall, "WallPrefab"), "Cube").AddComponent<Renderer>();

        var wallEdge = Host.Prefab("WallEdge");
        wallEdge.AddComponent<Wall>();
        Child(Child(wallEdge, "Cylinder"), "Cube").AddComponent<Renderer>();
        Child(Child(wallEdge, "Cylinder.2"), "Cube.2").AddComponent<Renderer>();

        var laser = Host.Prefab("Laser");
        laser.AddComponent<Laser>();
        laser.AddComponent<Renderer>();

        var upgrades = new List<GameObject>();
        // Upgrade1 to Upgrade7 go into the list in that order.
        for (var i = 1; i <= 7; i++)
            upgrades.Add(Host.Prefab("Upgrade" + i));

        var player = Host.Prefab("Player");
        player.tag = "Player";
        var script = player.AddComponent<Player>();
        script.WallPrefab = wall;
        script.WallEdgePrefab = wallEdge;
        script.LaserPrefab = laser;
        script.UpgradePrefabs = upgrades;
        Clips(player, "idle", "walk");
        var lawnHead = Child(player, "LawnHead");
        lawnHead.AddComponent<Renderer>();
        Child(lawnHead, "BeamStable").AddComponent<Renderer>();
        Child(Child(player, "UI"), "ExpBar");
        Child(player, "RangePrefab");

        var enemy = Host.Prefab("Enemy");
        enemy.tag = "Enemy";
        enemy.AddComponent<Enemy>();
        enemy.AddComponent<Renderer>();
        Clips(enemy, "die");
        Child(enemy, "Particle System").AddComponent<ParticleEmitter>();

        var server = new GameObject("Server");
        server.AddComponent<UdpSend>();
        var receive = server.AddComponent<UdpReceive>();
        receive.PlayerPrefab = player;
        receive.PlayerTextures = textures;

        var startup = new GameObject("Startup").AddComponent<Startup>();
        startup.PlayerPrefab = player;
        startup.PlayerTextures = textures;

        // Camera.main needs both this tag and a Camera component on the object.
        var camera = new GameObject("Main Camera") { tag = "MainCamera" };
        camera.transform.position = new Vector3(0, 24, -24);
        camera.AddComponent<Camera>();
        camera.AddComponent<CameraControl>();

        new GameObject("EnemyFactory").AddComponent<EnemyFactory>().EnemyPrefab = enemy;

        var danger = new GameObject("Danger");
        danger.AddComponent<Danger>();
        danger.AddComponent<Renderer>();

        // An empty object that the tests expect to be gone once the player has moved.
        new GameObject("Splash");
    }

    /// <summary>
    /// The parent setter removes the new object from Host.Roots, so a child of a prefab stays out
    /// of the scene along with it.
    /// </summary>
    private static GameObject Child(GameObject parent, string name)
    {
        var child = new GameObject(name);
        child.transform.parent = parent.transform;
        return child;
    }

    /// <summary>
    /// One empty clip per name, so that animation[name] gives a state for each.
    /// </summary>
    private static void Clips(GameObject go, params string[] names)
    {
        var animation = go.AddComponent<Animation>();
        foreach (var name in names)
            animation.AddClip(new AnimationClip(), name);
    }
}
