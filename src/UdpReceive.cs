using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using UnityEngine;

internal class UdpReceive : MonoBehaviour
{
    public GameObject PlayerPrefab;
    public Texture2D[] PlayerTextures;

    private UdpClient client;
    private Thread receiveThread;
    /// <summary>
    /// Cleared at quit to end the receive loop.
    /// </summary>
    private bool doLoop = true;

    /// <summary>
    /// Used as a lock: WaitOne takes it and resets it, Set gives it back.
    /// </summary>
    private readonly AutoResetEvent Mutex = new AutoResetEvent(true);
    private readonly Queue<Message> MessageQueue = new Queue<Message>();

    void Start()
    {
        receiveThread = new Thread(ReceiveData) { IsBackground = true };
        receiveThread.Start();

        Debug.Log("Started UDP receiver");
    }

    void OnApplicationExit()
    {
        OnApplicationQuit();
    }

    void OnApplicationQuit()
    {
        // Closing the client makes a blocked Receive throw; the loop catches that, then sees
        // doLoop false and exits.
        doLoop = false;
        if (client != null)
            client.Close();
        try { receiveThread.Abort(); }
        catch { }
    }

    private void ReceiveData()
    {
        // Binds the game port; the endpoint passed by ref receives each sender's address.
        client = new UdpClient(UdpConstants.Port);
        var anyIP = new IPEndPoint(IPAddress.Any, UdpConstants.Port);
        // Joins on the configured interface, or lets the system choose when none is set.
        client.JoinMulticastGroup(new IPAddress(new byte[] { 224, 0, 0, 1 }), UdpConstants.Interface ?? IPAddress.Any);

        while (doLoop)
        {
            byte[] data = null;
            try
            {
                // Receive errors, including the close at quit, leave data null and the loop
                // continues.
                data = client.Receive(ref anyIP);
            }
            catch
            { }

            if (data != null)
            {
                var message = new Message(data);
                if (message.WellFormed)
                {
                    Mutex.WaitOne();
                    MessageQueue.Enqueue(message);
                    Mutex.Set();
                }
            }

            // Yields the rest of the time slice between receives.
            Thread.Sleep(0);
        }
    }

    private void Update()
    {
        // Holds the lock for the whole drain, so the receiver thread waits until the queue is
        // empty.
        Mutex.WaitOne();
        while (MessageQueue.Count > 0)
        {
            ApplyToPlayer(MessageQueue.Dequeue());
        }
        Mutex.Set();
    }

    private void ApplyToPlayer(Message message)
    {
        // Avatars are found by name, so every Player must be named "Player" plus its Id, as it is
        // here and in Startup.
        var go = GameObject.Find("Player" + message.PlayerId);
        Player player;
        if (go == null)
        {
            // The new player keeps the Id its own game chose, so later messages find it by name.
            byte id = message.PlayerId;

            go = Instantiate(PlayerPrefab) as GameObject;
            go.name = "Player" + id;
            player = go.GetComponent<Player>();
            player.Id = id;
            // A joining player restarts the enemies: the counter goes back to 1 and every enemy is
            // destroyed.
            GameData.EnemyCounter = 1;
            EnemyFactory.Reset();

            Debug.Log("Creating non-local player #" + message.PlayerId);
            Debug.Log("Reset enemy count + destroy all enemies");
            foreach (var obj in GameObject.FindGameObjectsWithTag("Enemy"))
            {
                Destroy(obj);
            }
            
            // DestroyImmediate removes each RangePrefab child at once, so the next lookup finds
            // the following child rather than the same one.
            var range = Util.FindChild(go, "RangePrefab");
            while (range != null)
            {
                DestroyImmediate(range);
                try { range = Util.FindChild(go, "RangePrefab"); }
                catch { range = null; }
            }

            var ui = Util.FindChild(go, "UI");
            DestroyImmediate(ui);

            var partLawnhead = Util.FindChild(go, "LawnHead");
            partLawnhead.renderer.material.SetTexture("_MainTex", PlayerTextures[(id - 1) % 4]);
        }
        else
        {
            player = go.GetComponent<Player>();
        }

        // A datagram carrying the local player's Id never overwrites the local State.
        if (!player.IsLocal && player.Id == message.PlayerId)
        {
            player.OnMessage(message);
        }

        // Counter sync moves the enemy with the sent id back to the factory tile and continues the
        // counter after it; for example, id 12 leaves EnemyCounter at 13, and the spawn timer
        // restarts.
        if (message.LastGeneratedEnemyId != 0)
        {
            foreach (var obj in GameObject.FindGameObjectsWithTag("Enemy"))
            {
                var enemy = obj.GetComponent<Enemy>();
                if (enemy.Id == message.LastGeneratedEnemyId)
                {
                    enemy.Position = GameData.FactoryTile;
                    // The factory tile index minus 6 follows the same offset scheme Player uses
                    // for tiles.
                    enemy.transform.position = new Vector3((GameData.FactoryTile.x - 6) * GameData.TileSize, 0, (GameData.FactoryTile.y - 6) * GameData.TileSize);
                }
            }

            GameData.EnemyCounter = message.LastGeneratedEnemyId + 1;
            EnemyFactory.sinceSpawn = 0;
            Debug.Log("Recieved a enemy counter sync from #" + message.PlayerId + " : " + message.LastGeneratedEnemyId);
        }
    }
}
