/*
 * Each frame, finds a path from the enemy's rounded current tile to GameData.HomeTile with
 * AStar.Search and targets the next tile on it. It then steps toward that tile along x and z at a
 * fixed speed. Stopping on the home tile marks it killed and drops every player a level. Kill, the
 * home arrival and DieSlowly share the killed flag: once it is set, Update only fades the enemy
 * out and destroys it.
 */
using UnityEngine;
using System.Collections.Generic;

// Tower defense enemy that walks along a path.
class Enemy : MonoBehaviour {

	private const float MovementSpeed = 3; // 3 units per second
	
	/// <summary>
	/// Alpha reaches 0 after this time, and the object is destroyed after three times this, 1.5 s.
	/// </summary>
	private const float FadeoutTime = 0.5f;
	
	/// <summary>
	/// The tile the enemy is heading for, not the tile it stands on.
	/// </summary>
	public Vector2 Position;
	public uint Id;
	
	public bool killed;
	public bool hit;
	private float sinceDead;
	private Renderer[] rs;
	
	private void Start () {
		Position = GameData.FactoryTile;
        
        // Tile to world is (tile - 6) * 2, so tile (6, 6) maps to the world origin. Update
        // inverts this.
        transform.position = new Vector3((Position.x - 6) * GameData.TileSize, 0, (Position.y - 6) * GameData.TileSize);
        
        // Uses its own renderer if present, otherwise all child renderers. DieSlowly fades these.
        rs = new Renderer[]{ gameObject.GetComponent<Renderer>() };
        if(rs[0] == null)
			rs = gameObject.GetComponentsInChildren<Renderer>();
		
		animation["die"].speed = .05f;
	}
	
	// Update is called once per frame
	private void Update () {

		if (killed)
		{
			DieSlowly();
			return;
		}
		
		float dt = Time.deltaTime;

		// The inverse of the mapping in Start. With a TileSize of 2, world x = 4 gives tile 4/2 +
		// 6 = 8.
		Vector2 curSpot = new Vector2(transform.position.x / GameData.TileSize + 6, transform.position.z / GameData.TileSize + 6);
		List<Node> toGoal = AStar.Search(GameData.Map.GetNode((int)Mathf.Round(curSpot.x), (int)Mathf.Round(curSpot.y)), GameData.Map.GetNode((int)GameData.HomeTile.x,(int) GameData.HomeTile.y));
		// A one-node path means the enemy already stands on home. An empty path keeps the previous
		// target.
		if(toGoal.Count == 1)
			    Position = GameData.HomeTile;
		else if(toGoal.Count > 0)
			Position = toGoal[1].position;
		
		// Horizontal movement
		float xDiff = transform.position.x/GameData.TileSize + 6 - Position.x;
		float zDiff = transform.position.z/GameData.TileSize + 6 - Position.y;
		
		bool moved = false;
		// The 0.1-tile dead zone stops jitter around the target. The two axes move independently,
		// so the enemy can move diagonally.
		if (Mathf.Abs(xDiff) > 0.1f)
		{
			transform.position -= (Mathf.Sign(xDiff) * MovementSpeed * dt) * Vector3.right;
			moved = true;
		}

        if (Mathf.Abs(zDiff) > 0.1f)
        {
			transform.position -= (Mathf.Sign(zDiff) * MovementSpeed * dt) * Vector3.forward;
            moved = true;
        }
		
		// Home counts as reached only when both axes are within the dead zone in the same frame.
		if(!moved && Position == GameData.HomeTile)
		{
			killed = true;
			Debug.Log("Enemy #" + Id + " reached base, all players down 1 lvl!");
			foreach(GameObject p in GameObject.FindGameObjectsWithTag("Player"))
			{
				Player player = p.GetComponent<Player>();
				Debug.Log("Player #" + player.Id + " went from Level " + player.State.Level + " to " + (player.State.Level-1));
					// Sets experience to the threshold of the level below, so level 3 gets
					// LevelExperience[1]. Players below level 2 drop to 0. SyncLevel then applies
					// the change.
					if(player.State.Level < 2)
						player.State.Experience = 0;
					else
						player.State.Experience = GameData.LevelExperience[player.State.Level - 2];
					player.SyncLevel();
			}
		}
	}
	
	public void Kill()
	{
		killed = true;
		animation.Play("die");
		Util.FindChild(gameObject, "Particle System").particleEmitter.emit = true;
        
    }

	private void DieSlowly()
	{
		sinceDead += Time.deltaTime;
		float alpha = 1 - Mathf.Clamp01(this.sinceDead / Enemy.FadeoutTime);
		foreach(Renderer r in rs)
		{
			// Renderers whose object has a particle emitter keep their colour while the body
			// fades.
			if(r.gameObject.particleEmitter == null)
				r.material.color = new Color(r.material.color.r, r.material.color.g, r.material.color.b, alpha);
		}
		if(sinceDead >= Enemy.FadeoutTime*3)
			Destroy(gameObject);
	}
}
