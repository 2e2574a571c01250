/*
 * Spawns enemies from a prefab at (0, 0, -12), faster as the players' total experience grows, and
 * numbers each one from GameData.EnemyCounter. Its timers are static, so every factory instance
 * shares them, and Reset zeroes them.
 */
using UnityEngine;

class EnemyFactory : MonoBehaviour {
	
	public GameObject EnemyPrefab; // An instance of a tower defense enemy.
	
	private float spawnInterval;
	public static float sinceSpawn;
	public static float sinceGameStarted;
	public static uint LastGeneratedEnemyId = 0;
	// Update is called once per frame
	private void Update () {
		float sumXP  = 0;
		int numPlayers = 0;
		
		foreach(GameObject p in GameObject.FindGameObjectsWithTag("Player"))
		{
			Player player = p.GetComponent<Player>();
            sumXP += player.State.Experience;
			numPlayers++;
		}
		// With no experience enemies come every 5 s; at a total of 30 XP the interval is 5/(3+1) =
		// 1.25 s.
		spawnInterval = 5/(sumXP/10 + 1);
		
		sinceGameStarted += Time.deltaTime;
		sinceSpawn += Time.deltaTime;
		if (sinceSpawn > spawnInterval)
		{
			// Subtracting instead of zeroing carries leftover time into the next interval. At most
			// one enemy spawns per frame.
			sinceSpawn -= spawnInterval;
			GameObject spawn = Instantiate(EnemyPrefab) as GameObject;
			spawn.transform.position = new Vector3(0, 0, -12);
            Enemy enemy = spawn.GetComponent<Enemy>();
            enemy.Id = GameData.EnemyCounter++;
            Debug.Log("Enemy #" + enemy.Id + " generated @ " + sinceGameStarted);
            LastGeneratedEnemyId = enemy.Id;
		}
	}
	
	public static void Reset()
	{
		sinceSpawn = 0;
		sinceGameStarted = 0;
	}
}
