/*
 * Handles the quit and mute keys each frame. While players exist and GameData.CamLock is off, the
 * camera eases its aim toward the players' average position and shifts from a stored origin.
 * Otherwise it records its current position as that origin for the next follow phase.
 */
using UnityEngine;
using System.Collections.Generic;

class CameraControl : MonoBehaviour {
	
	private List<Player> players = new List<Player>();
	private Vector3 currentCenter;
	private Vector3 currentOffset;
	private Vector3 origin;
	private float zoom;
    /// <summary>
    /// Set on the M press and cleared on release, so one press toggles the volume once.
    /// </summary>
    private bool wasDown;
	
	void Start()
	{
	}

	void Update()
	{
        if (Input.GetKeyDown(KeyCode.Escape))
            Application.Quit();

        if (Input.GetKeyDown(KeyCode.M) && !wasDown)
        {
            // Any volume other than exactly 1 becomes 1.
            AudioListener.volume = AudioListener.volume == 1 ? 0 : 1;
            wasDown = true;
        }

        if(Input.GetKeyUp(KeyCode.M) && wasDown)
        {
            wasDown = false;
        }

		players.Clear();
		foreach(GameObject p in GameObject.FindGameObjectsWithTag("Player"))
		{
			players.Add(p.GetComponent<Player>());
		}
		
		if(players.Count != 0 && !GameData.CamLock)
		{
			Vector3 averagePosition = Vector3.zero;
			foreach(Player p in players)
			{
				averagePosition += p.transform.position;
			}
			averagePosition = averagePosition / players.Count;
			
			// A zero vector counts as "not yet set", so the first follow frame snaps to the
			// average instead of easing.
			if(currentCenter.sqrMagnitude == 0)
				currentCenter = averagePosition;
			else
				currentCenter = Vector3.Lerp(currentCenter, averagePosition, 0.025f);
			// The offset eases toward minus half the average position, moving the camera against
			// the players' drift. A fixed 2.5% per frame makes the speed depend on frame rate.
			currentOffset = Vector3.Lerp(currentOffset, -averagePosition/2, 0.025f);
			Quaternion prevRot = Camera.main.transform.rotation;
			Camera.main.transform.LookAt(currentCenter);
			Camera.main.transform.rotation = Quaternion.Slerp(prevRot, Camera.main.transform.rotation, 0.025f);
			Camera.main.transform.position = origin + currentOffset;
		}
		else
		{
			// Re-anchoring here means follow mode starts from wherever the camera was left.
			origin = Camera.main.transform.position;
			currentCenter = Camera.main.transform.position;
		}
	}
}
