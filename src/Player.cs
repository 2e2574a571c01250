/*
 * Drives one player avatar on a tile grid shared over the network. The local instance turns input
 * into tile steps, facing and shots in its State message and broadcasts it through UdpSend. Remote
 * instances get their State from OnMessage instead. Both then run UpdateFromState each frame,
 * which eases the avatar toward its State tile, lays a wall on each tile left behind, retires
 * walls by count and age, and fires lasers at the enemies named in the shot ids. Remote avatars
 * that go quiet for DropTimeout seconds are destroyed with their walls, and FindNewPlayerInfo
 * picks a new local Id from the players already in the scene.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

internal class Player : MonoBehaviour
{
    /// <summary>
    /// Seconds a direction must be held before one tile step; the hold timer resets after each
    /// step, so holding a key steps about every 0.4 seconds.
    /// </summary>
    private const float MoveTimeout = 0.4f;
    private const float RotationSpeed = 10f;
    private const float MovementSpeed = 8f;
    /// <summary>
    /// Walls kept per player; laying a ninth kills the oldest.
    /// </summary>
    private const int MaxWalls = 8;
    /// <summary>
    /// Seconds without a datagram before a remote avatar is destroyed.
    /// </summary>
    private const int DropTimeout = 2;

    public GameObject WallPrefab;
    public GameObject WallEdgePrefab;
    public GameObject LaserPrefab;

    public List<GameObject> UpgradePrefabs;

    /// <summary>
    /// The local instance fills this from input and sends it, a remote one has it overwritten by
    /// OnMessage, and UpdateFromState reads it in both cases; X and Y hold tile offsets from the
    /// centre plus 127.
    /// </summary>
    public readonly Message State = new Message();

    private UdpSend Sender;
    public bool IsLocal = false;
    public byte Id = 0;

    /// <summary>
    /// Time of the last send; Update sends at most every 0.1 seconds unless a shot is active.
    /// </summary>
    private float lastUpdateTimestamp = 0;

    /// <summary>
    /// Walls this player laid, oldest first, used as a queue for the MaxWalls cap and scanned each
    /// frame for age.
    /// </summary>
    private readonly List<GameObject> walls = new List<GameObject>();
    /// <summary>
    /// Stays true until the first datagram arrives, so OnMessage places that avatar directly
    /// instead of treating the jump as a step.
    /// </summary>
    private bool firstMsg = true;

    #region Input
    /// <summary>
    /// Per-direction hold timers, reset when their axis changes value or a step is taken.
    /// </summary>
    private float sinceHeldLeft = 0;
    private float sinceHeldRight = 0;
    private float sinceHeldUp = 0;
    private float sinceHeldDown = 0;

    /// <summary>
    /// Last raw axis values, compared each frame to notice a change and clear the hold timers.
    /// </summary>
    private float lastH = 0;
    private float lastV = 0;

    /// <summary>
    /// Tile step taken this frame, from input locally or from a datagram remotely; a nonzero value
    /// makes UpdateFromState lay a wall on the tile just left.
    /// </summary>
    private Vector2 positionDelta;
    /// <summary>
    /// Previous step and its axis, compared with the current step to choose a straight wall or a
    /// corner piece and to orient the corner.
    /// </summary>
    private Vector2 lastPositionDelta;
    private bool lastWallWasX = false;
    #endregion

    /// <summary>
    /// Seconds since the last datagram; the local instance zeroes it every frame, so it never times
    /// out.
    /// </summary>
    private float sinceMessage = 0;
    /// <summary>
    /// Starts at zero, so the first shot is possible only after two seconds.
    /// </summary>
    private float sinceShot = 0;
    
    /// <summary>
    /// Level whose upgrade model is shown; starting at zero means level 0 shows none.
    /// </summary>
    private int lastLevel = 0;
    private GameObject currentUpgrade;

    private GameObject LawnHead;
    private GameObject BeamStable;
    private GameObject Ui;
    private GameObject UiBar;

    void Start() 
    {
        var go = GameObject.Find("Server");
        // A "Server" object carrying UdpSend must exist, since Update sends through it for the
        // local player.
        Sender = go.GetComponent<UdpSend>();

        // transitioning from idle & walk cycle :D hack
        animation["idle"].speed = 0.25f;
        animation["walk"].speed = 2;

        LawnHead = Util.FindChild(gameObject, "LawnHead");
        BeamStable = Util.FindChild(LawnHead, "BeamStable");
        
        Ui = Util.FindChild(gameObject, "UI");
        // UI is missing on remote avatars because UdpReceive destroys it, which leaves UiBar null;
        // only the local path of Update uses them.
        if (Ui != null)
            UiBar = Util.FindChild(Ui, "ExpBar");

        SyncLevel();
    }

    /// <summary>
    /// Takes tile offsets from the centre: State stores them plus 127, for example (4, -4) stores X
    /// 131 and Y 123, and the transform goes straight to that tile's world position.
    /// </summary>
    public void StartAt(int x, int y)
    {
        State.X = (byte)(127 + x);
        State.Y = (byte)(127 + y);

        transform.position = new Vector3(x * GameData.TileSize, 0, y * GameData.TileSize);
    }

    void Update()
    {
        sinceMessage += Time.deltaTime;

        if (IsLocal)
        {
            ParseInput();
            Targeting();

            sinceMessage = 0;

            State.PlayerId = Id;

            // Sends once 0.1 seconds have passed since the last send, or on every frame while a
            // shot is active, so the shot ids go out repeatedly.
            if (Time.time - lastUpdateTimestamp > 0.1 || State.IsShooting)
            {
                // Cleared first, so a synced enemy id goes out in one send only.
                State.LastGeneratedEnemyId = 0;
                // Only the player with the lowest Id in the scene passes on the factory's last
                // enemy id, for example player 1 when players 1 and 3 exist. Every instance still
                // clears the factory's value, so each id is offered once.
                if (EnemyFactory.LastGeneratedEnemyId != 0)
                {
                    var min = 99;
                    foreach (var obj in GameObject.FindGameObjectsWithTag("Player"))
                    {
                        var player = obj.GetComponent<Player>();
                        min = Math.Min(min, player.Id);
                    }

                    if (Id == min)
                    {
                        State.LastGeneratedEnemyId = EnemyFactory.LastGeneratedEnemyId;
                        Debug.Log("Player #" + Id + " will attempt to sync enemy counter @ " + State.LastGeneratedEnemyId);
                    }
                    
                    EnemyFactory.LastGeneratedEnemyId = 0;
                }

                lastUpdateTimestamp = Time.time;
                Sender.Send(State);
            }
        }
        else if (sinceMessage > DropTimeout)
        {
            // Removes a remote avatar that stopped sending, together with its walls; the return
            // skips UpdateFromState for the destroyed object.
            Debug.Log("Player #" + Id + " has been inactive for too long (" + sinceMessage + "), destroying");
            Destroy(gameObject);
            foreach (var wall in walls)
                Destroy(wall);
            return;
        }

        UpdateFromState();

        // Remote avatars stop here. Their step is cleared so one datagram lays one wall, and they
        // have no UI to update.
        if (!IsLocal)
        {
            positionDelta = Vector2.zero;
            return;
        }

        Ui.transform.LookAt(Camera.main.transform.position);

        // Levels 0 to 6 show progress within the current level; from level 7 the bar is full.
        if (State.Level < 7)
        {
            float lastLevelExperience = (State.Level != 0) ? GameData.LevelExperience[State.Level - 1] : 0;
            // Fraction of the way from the previous level's threshold to the next, with level 0
            // starting from zero; for example thresholds 100 and 250 with 175 experience give 0.5.
            float ratio = (State.Experience - lastLevelExperience) / (GameData.LevelExperience[State.Level] - lastLevelExperience);
            // Floored so the bar's scale never reaches zero.
            if (ratio < 0.001f) ratio = 0.001f;
            // Eases the width by 10% of the remaining gap each frame, and the position is
            // recomputed from the current width: x is 0 at full width and 0.5 at half width.
            UiBar.transform.localScale = new Vector3(Mathf.Lerp(UiBar.transform.localScale.x, ratio * 0.2092277f, .1f), 0.0137903f, 0.008856604f);
            UiBar.transform.localPosition = new Vector3(-UiBar.transform.localScale.x / 0.2092277f + 1, 0.3858342f, 0.02075794f);
        }
        else
        {
            UiBar.transform.localScale = new Vector3(Mathf.Lerp(UiBar.transform.localScale.x, 0.2092277f, .1f), 0.0137903f, 0.008856604f);
            UiBar.transform.localPosition = new Vector3(-UiBar.transform.localScale.x / 0.2092277f + 1, 0.3858342f, 0.02075794f);
        }
    }

    private void ParseInput()
    {
        // Both axes are negated, so the sign tests below run opposite to the raw axis values.
        var horizontal = -Input.GetAxisRaw("Horizontal");
        var vertical = -Input.GetAxisRaw("Vertical");

        // Any change of an axis value restarts that axis's hold timers, so a new press waits a
        // full MoveTimeout.
        if (horizontal != lastH)
        {
            sinceHeldRight = sinceHeldLeft = 0;
            lastH = horizontal;
        }
        if (vertical != lastV)
        {
            sinceHeldUp = sinceHeldDown = 0;
            lastV = vertical;
        }

        var wasMoving = State.IsMoving;
        // Recomputed every frame; the previous value lets ChooseAnimation react only to a change.
        State.IsMoving = false;

        // Zeroed every frame, so one frame lays at most one wall.
        positionDelta = Vector2.zero;

        if (horizontal > 0.5f)
        {
            State.LooksRight = true;
            State.LooksDown = State.LooksUp = State.LooksLeft = false;
            State.IsMoving = true;

            sinceHeldRight += Time.deltaTime;
            if (sinceHeldRight > MoveTimeout)
            {
                // Steps stop at offset 6 on either side of the centre, which keeps the map index
                // (offset plus 6) between 0 and 12.
                if (State.X - 127 != 6)
                {
                    sinceHeldRight = 0;
                    State.X++;
                    positionDelta.x++;
                }
            }
        }
        if (horizontal < -0.5f)
        {
            State.LooksLeft = true;
            State.LooksDown = State.LooksUp = State.LooksRight = false;
            State.IsMoving = true;

            sinceHeldLeft += Time.deltaTime;
            if (sinceHeldLeft > MoveTimeout)
            {
                if (State.X - 127 != -6)
                {
                    sinceHeldLeft = 0;
                    State.X--;
                    positionDelta.x--;
                }
            }
        }

        // The vertical branches run after the horizontal ones, so with both axes held the facing
        // ends up up or down.
        if (vertical > 0.5f)
        {
            State.LooksUp = true;
            State.LooksDown = State.LooksRight = State.LooksLeft = false;
            State.IsMoving = true;
            
            sinceHeldUp += Time.deltaTime;
            // A vertical step needs the horizontal axis at rest, so holding a diagonal steps only
            // horizontally.
            if (horizontal == 0 && sinceHeldUp > MoveTimeout)
            {
                if (State.Y - 127 != 6)
                {
                    sinceHeldUp = 0;
                    State.Y++;
                    positionDelta.y++;
                }
            }
        }
        if (vertical < -0.5f)
        {
            State.LooksDown = true;
            State.LooksRight = State.LooksUp = State.LooksLeft = false;
            State.IsMoving = true;
           
            sinceHeldDown += Time.deltaTime;
            if (horizontal == 0 && sinceHeldDown > MoveTimeout)
            {
                if (State.Y - 127 != -6)
                {
                    sinceHeldDown = 0;
                    State.Y--;
                    positionDelta.y--;
                }
            }
        }

        // The first movement destroys the "Splash" object and clears CamLock; this happens only
        // once.
        if (State.IsMoving && !hasHadInput)
        {
            Destroy(GameObject.Find("Splash"));
            GameData.CamLock = false;
            hasHadInput = true;
        }

        ChooseAnimation(wasMoving, State.IsMoving);
    }

    // Targeting logic for the turret (beam & shot)
    private void Targeting()
    {
        // Beam opacity is the cube of the time since the last shot over two seconds: one second
        // gives 0.125, and two seconds or more gives 1.
        var colorAlpha = (float)Math.Pow(Mathf.Clamp01(sinceShot / 2f), 3);
        BeamStable.renderer.material.SetColor("_TintColor", new Color(0.5f, 0.5f, 0.5f, colorAlpha));

        sinceShot += Time.deltaTime;
        // A shot needs both the two-second cooldown and a fresh Space press in this frame.
        if (sinceShot > 2f && Input.GetKeyDown(KeyCode.Space))
        {
            // if delay & input, start looking for enemy
            var playerPosition = new Vector2((State.X - 127) * GameData.TileSize, (State.Y - 127) * GameData.TileSize);

            var marked = new List<GameObject>();
            // Each shot picks the nearest enemy not already marked, hit or killed; LevelShots sets
            // how many per level, up to the ids that a message carries.
            for (var s = 0; s < GameData.LevelShots[State.Level] && s < State.ShotEnemyIds.Length; s++)
            {
                var minDistance = float.MaxValue;
                GameObject target = null;

                foreach (var obj in GameObject.FindGameObjectsWithTag("Enemy"))
                {
                    // Compares enemy x and z against the player's State tile in world units; the
                    // player's eased transform position is not used.
                    var enemyPosition = new Vector2(obj.transform.position.x, obj.transform.position.z);
                    var distance = Vector2.Distance(enemyPosition, playerPosition);
                    if (distance < minDistance && !marked.Contains(obj) && !obj.GetComponent<Enemy>().killed && !obj.GetComponent<Enemy>().hit)
                    {
                        minDistance = distance;
                        target = obj;
                    }
                }

                // Targets four tiles or farther are skipped. The cooldown restarts only if some
                // shot found a target, and a shot that finds none leaves its slot in ShotEnemyIds
                // as it was.
                if (target != null && minDistance / GameData.TileSize < 4)
                {
                    sinceShot = 0;
                    var enemy = target.GetComponent<Enemy>();

                    State.IsShooting = true;
                    State.ShotEnemyIds[s] = enemy.Id;
                    Debug.Log("Local player's shot #" + s + " attacked enemy #" + enemy.Id);

                    marked.Add(target);
                }
            }
        }
    }

    private void UpdateFromState()
    {
        var deltaTime = Time.deltaTime;

        // Turns toward the facing by deltaTime times 10 of the remaining angle each frame; LooksUp
        // and no facing at all both aim at 0 degrees.
        if (State.LooksRight)
            transform.rotation = Quaternion.Slerp(transform.rotation, Quaternion.AngleAxis(90, Vector3.up), deltaTime * RotationSpeed);
        else if (State.LooksLeft)
            transform.rotation = Quaternion.Slerp(transform.rotation, Quaternion.AngleAxis(-90, Vector3.up), deltaTime * RotationSpeed);
        else if (State.LooksDown)
            transform.rotation = Quaternion.Slerp(transform.rotation, Quaternion.AngleAxis(180, Vector3.up), deltaTime * RotationSpeed);
        else
            transform.rotation = Quaternion.Slerp(transform.rotation, Quaternion.AngleAxis(0, Vector3.up), deltaTime * RotationSpeed);

        // Distance in tiles between where the avatar is and its State tile; for example, at 2
        // tiles with a State offset of 3 this gives -1.
        float x = transform.position.x / GameData.TileSize + 127 - State.X,
              y = transform.position.z / GameData.TileSize + 127 - State.Y;

        // Each axis moves at 8 units per second on its own until it is within 0.1 tile.
        if (Math.Abs(x) > 0.1f)
            transform.position -= Math.Sign(x) * MovementSpeed * deltaTime * Vector3.right;
        if (Math.Abs(y) > 0.1f)
            transform.position -= Math.Sign(y) * MovementSpeed * deltaTime * Vector3.forward;

        if (positionDelta.x != 0 || positionDelta.y != 0)
        {
            // The tile just left is the State tile minus the step.
            var leftTile = new Vector2(State.X - positionDelta.x, State.Y - positionDelta.y);
            {
                // The map index is the offset plus 6; the home tile and the tile below it never
                // get walls.
                var actualTile = new Vector2(leftTile.x - 127 + 6, leftTile.y - 127 + 6);
                if (actualTile.x != GameData.HomeTile.x || actualTile.y != GameData.HomeTile.y)
                {
                    if (actualTile.x != GameData.HomeTile.x || actualTile.y != GameData.HomeTile.y - 1)
                    {
                        GameObject wall;

                        // A corner piece replaces the straight wall when the step changes axis
                        // from the previous wall's step.
                        if (positionDelta.sqrMagnitude >= 1 && lastWallWasX != !(positionDelta.x == 0))
                        {
                            wall = Instantiate(WallEdgePrefab) as GameObject;
                            var cyl1 = Util.FindChild(wall, "Cylinder");
                            var cube1 = Util.FindChild(cyl1, "Cube");
                            // Tint is chosen by Id, cycling every four players, so Id 5 shares Id
                            // 1's colour.
                            cube1.renderer.material.SetColor("_TintColor", GameData.PlayerColors[(Id - 1) % 4]);

                            var cyl2 = Util.FindChild(wall, "Cylinder.2");
                            var cube2 = Util.FindChild(cyl2, "Cube.2");
                            cube2.renderer.material.SetColor("_TintColor", GameData.PlayerColors[(Id - 1) % 4]);

                            var wallComponent = wall.GetComponent<Wall>();
                            wallComponent.TileX = (int)leftTile.x;
                            wallComponent.TileY = (int)leftTile.y;

                            // Corner orientation comes from the turn: a step of (0,1) followed by
                            // (1,0) gives difference (1,-1) and 0 degrees, while (1,0) followed by
                            // (0,1) gives (-1,1) and -180 degrees.
                            var difference = positionDelta - lastPositionDelta;
                            wall.transform.position = new Vector3((leftTile.x - 127) * GameData.TileSize, 1.5f, (leftTile.y - 127) * GameData.TileSize);

                            if (difference.x == 1 && difference.y == 1)
                                wall.transform.rotation = Quaternion.AngleAxis(-90, Vector3.up);
                            else if (difference.x == -1 && difference.y == 1)
                                wall.transform.rotation = Quaternion.AngleAxis(-180, Vector3.up);
                            else if (difference.x == 1 && difference.y == -1)
                                wall.transform.rotation = Quaternion.AngleAxis(0, Vector3.up);
                            else
                                wall.transform.rotation = Quaternion.AngleAxis(90, Vector3.up);
                        }
                        else
                        {
                            wall = Instantiate(WallPrefab) as GameObject;

                            var cyl = Util.FindChild(wall, "WallPrefab");
                            var cube = Util.FindChild(cyl, "Cube");
                            cube.renderer.material.SetColor("_TintColor", GameData.PlayerColors[(Id - 1) % 4]);

                            var wallComponent = wall.GetComponent<Wall>();
                            wallComponent.TileX = (int)leftTile.x;
                            wallComponent.TileY = (int)leftTile.y;
                            wall.transform.position = new Vector3((leftTile.x - 127) * GameData.TileSize, 1.5f, (leftTile.y - 127) * GameData.TileSize);

                            // Straight walls are turned 90 degrees when the step was along x.
                            if (positionDelta.x != 0)
                                wall.transform.rotation = Quaternion.AngleAxis(90, Vector3.up);
                        }

                        lastWallWasX = positionDelta.x != 0;
                        lastPositionDelta = positionDelta;

                        GameData.Map.GetNode(actualTile.x, actualTile.y).obstacleCount++;
                        walls.Add(wall);
                        // Once the count passes MaxWalls, the oldest wall is killed first.
                        if (walls.Count > MaxWalls)
                        {
                            var wallComponent = walls[0].GetComponent<Wall>();
                            wallComponent.Kill();
                            walls.RemoveAt(0);
                        }
                        if (GameData.Map.GetNode(actualTile.x, actualTile.y).obstacleCount > 0)
                        {
                            GameData.Map.GetNode(actualTile.x, actualTile.y).obstacleCount--;
                        }

                        // The tile now occupied is counted as an obstacle as well, except for the
                        // home tile and the tile below it.
                        var currentTileX = State.X - 127 + 6;
                        var currentTileY = State.Y - 127 + 6;
                        if (currentTileX != GameData.HomeTile.x || currentTileY != GameData.HomeTile.y)
                        {
                            if (currentTileX != GameData.HomeTile.x || currentTileY != GameData.HomeTile.y - 1)
                            {
                                GameData.Map.GetNode(currentTileX, currentTileY).obstacleCount++;
                            }
                        }
                    }
                }
            }
        }

        // Kills walls older than seven seconds; walking the list backwards keeps RemoveAt from
        // skipping entries.
        for (int i = walls.Count - 1; i >= 0; i--)
        {
            var wallComponent = walls[i].GetComponent<Wall>();
            if (wallComponent.sinceAlive > 7)
            {
                wallComponent.Kill();
                walls.RemoveAt(i);
            }
        }

        if (State.IsShooting)
        {
            Debug.Log("Player #" + Id + " is shooting (as per state) enemies #" + State.ShotEnemyIds[0] + ", #" + State.ShotEnemyIds[1] + ", #" + State.ShotEnemyIds[2]);
            // Each enemy named in the first three shot ids gets one laser; its hit flag stops a
            // repeat when the same shot state is seen on later frames.
            foreach (var obj in GameObject.FindGameObjectsWithTag("Enemy"))
            {
                var enemy = obj.GetComponent<Enemy>();
                if (enemy.Id == State.ShotEnemyIds[0] || enemy.Id == State.ShotEnemyIds[1] || enemy.Id == State.ShotEnemyIds[2])
                {
                    if (!enemy.hit)
                    {
                        Debug.Log("Found shot enemy #" + enemy.Id + ", laserizing");
                        enemy.hit = true;
                        var laser = Instantiate(LaserPrefab) as GameObject;
                        var laserComponent = laser.GetComponent<Laser>();
                        laserComponent.Level = State.Level;
                        laserComponent.OriginT = transform;
                        laserComponent.DestT = enemy.transform;
                        laserComponent.ShotBy = this;
                    }
                    else
                    {
                        Debug.Log("Found shot enemy #" + enemy.Id + ", but it was already lazerized");
                    }
                }
            }
        }

        // Points the beam at the camera, then tilts it 90 degrees about x.
        BeamStable.transform.LookAt(Camera.main.transform.position);
        BeamStable.transform.rotation *= Quaternion.AngleAxis(90, Vector3.right);

        if (State.IsShooting)
        {
            sinceStartedShooting += Time.deltaTime;
            // Remote shot state is cleared on the frame it is applied. The local one stays for a
            // quarter second, during which Update sends it every frame.
            if (!IsLocal || sinceStartedShooting > 0.25f)
            {
                State.IsShooting = false;
                State.ShotEnemyIds[0] = State.ShotEnemyIds[1] = State.ShotEnemyIds[2] = 0;
                sinceStartedShooting = 0;
            }
        }
    }

    /// <summary>
    /// A remote player's datagram becomes its State. The first one puts the avatar on its tile at
    /// once; later ones leave the tile change in positionDelta, so UpdateFromState lays the walls.
    /// </summary>
    public void OnMessage(Message message)
    {
        sinceMessage = 0;
        // Computed before X and Y are overwritten; the bytes subtract as ints, so X going from 130
        // to 131 gives (1, 0).
        if (!firstMsg)
            positionDelta = new Vector2(message.X - State.X, message.Y - State.Y);

        var wasMoving = State.IsMoving;
        State.X = message.X;
        State.Y = message.Y;
        State.LooksUp = message.LooksUp;
        State.LooksDown = message.LooksDown;
        State.LooksLeft = message.LooksLeft;
        State.LooksRight = message.LooksRight;
        State.IsMoving = message.IsMoving;
        State.Experience = message.Experience;
        State.IsShooting = message.IsShooting;
        // Copies the values into State's own array, so State keeps its array rather than the
        // message's.
        message.ShotEnemyIds.CopyTo(State.ShotEnemyIds, 0);

        if (firstMsg)
        {
            // Removes the 127 offset, because StartAt adds it back.
            StartAt(message.X - 127, message.Y - 127);
            firstMsg = false;
        }

        ChooseAnimation(wasMoving, State.IsMoving);
        // Before Start has run there is no head to put the upgrade on; Start syncs the level.
        if (LawnHead != null)
            SyncLevel();
    }

    private bool hasHadInput = false;
    private float sinceStartedShooting = 0;

    /// <summary>
    /// Rebuilds the head upgrade only when the level changed: the old model is destroyed, level n
    /// takes UpgradePrefabs[n-1], and level 0 has none.
    /// </summary>
    public void SyncLevel()
    {
        if (State.Level != lastLevel)
        {
            if (currentUpgrade != null)
                Destroy(currentUpgrade);

            if (State.Level == 0)
                currentUpgrade = null;
            else
            {
                currentUpgrade = Instantiate(UpgradePrefabs[State.Level - 1]) as GameObject;

                // The head's rotation is reset before parenting, because assigning a parent keeps
                // world rotation. The upgrade then sits at its prefab rotation relative to the
                // head, centred on x and z at its own height.
                LawnHead.transform.rotation = Quaternion.identity;
                currentUpgrade.transform.parent = LawnHead.transform;
                currentUpgrade.transform.localPosition = new Vector3(0, currentUpgrade.transform.localPosition.y, 0);
            }

            lastLevel = State.Level;
        }
    }

    private void ChooseAnimation(bool wasMoving, bool isMoving)
    {
        // Cross-fades only when the avatar switches between moving and standing still.
        if (wasMoving != isMoving)
        {
            string animation = !isMoving ? "idle" : "walk";
            this.animation.Stop();
            this.animation.CrossFade(animation);
        }
    }

    /// <summary>
    /// Takes the lowest Id missing between the smallest and largest Ids in the scene, or else the
    /// largest plus one. For example, {1,3} gives 2, {1,2} gives 3 and {2,3} gives 4. An empty
    /// scene gives 1, because min 255 and max 0 skip the loop.
    /// </summary>
    public static void FindNewPlayerInfo(out byte id)
    {
        var list = new List<byte>();

        byte playerMax = 0;
        byte playerMin = 255;

        foreach (var obj in GameObject.FindGameObjectsWithTag("Player"))
        {
            var player = obj.GetComponent<Player>();
            list.Add(player.Id);
            playerMin = Math.Min(playerMin, player.Id);
            playerMax = Math.Max(playerMax, player.Id);
        }

        id = 0;
        bool found = false;
        for (byte n = playerMin; n <= playerMax; n++)
        {
            if (!list.Contains(n))
            {
                found = true;
                id = n;
                break;
            }
        }

        if (!found)
            id = (byte)(playerMax + 1);
    }
}
