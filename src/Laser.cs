/*
 * Draws a beam between OriginT and DestT, restretching it each frame. After a level-dependent time
 * it kills the target Enemy and gives the shooter one experience point, then fades out and
 * destroys itself.
 */
using UnityEngine;

class Laser : MonoBehaviour {

	private const float MaxKillTime = 1.0f; // seconds
	
	private const float FadeoutTime = 0.25f;

    private Renderer[] rs;

	private float sinceDead;

	public Transform OriginT;
	
	public Transform DestT;

	public Player ShotBy;
	
	public int Level;
	
	private bool doneXp;
	
	private void Start () {
        rs = new Renderer[]{ gameObject.GetComponent<Renderer>() };
        if(rs[0] == null)
			rs = gameObject.GetComponentsInChildren<Renderer>();
		
		// Calling Update here places and scales the beam in the frame it starts.
		Update();
	}

	// Update is called once per frame
	private void Update () {
		// If the target is already gone, the beam is removed with no kill and no XP.
		if(DestT == null || DestT.transform == null)
		{
			Destroy(gameObject);
			return;
		}
	
		Vector3 from = Vector3.up * 3.75f + OriginT.position;
		Vector3 to = Vector3.up * 1.5f + DestT.position;
		transform.position = (from + to)/2;
		
		Vector3 distVec = to - from;
		// The z scale follows the endpoint distance, so the beam stretches to span both ends.
		transform.localScale = new Vector3(.5f, .5f, distVec.magnitude)*.1f;
		
		transform.LookAt(to);
        
        sinceDead += Time.deltaTime;
        
        // Integer division: levels 1–2 take 1 s, levels 3–4 take 0.5 s, and levels 5–6 take 1/3 s.
        float maxTime = 1.0f / ((Level-1)/2+1);
        // Alpha stays at 1 until maxTime, then falls to 0 over FadeoutTime.
        float alpha = 1 - Mathf.Clamp01((sinceDead - maxTime)/Laser.FadeoutTime);
		
        foreach(Renderer r in rs) {
            r.material.SetColor("_TintColor", new Color(.5f, .5f, .5f, alpha));
			r.material.mainTextureOffset = new Vector2(0, Time.time*10);
        }
		
        if (sinceDead >= Laser.FadeoutTime + maxTime)
        {
            Destroy(gameObject);
            return;
        }
		// doneXp makes the kill and the XP gain happen once per beam.
		if (sinceDead >= maxTime && !doneXp)
		{
			doneXp = true;
			DestT.gameObject.GetComponent<Enemy>().Kill();
            ShotBy.State.Experience++;
            Debug.Log("Player #" + ShotBy.Id + " gained XP, now " + ShotBy.State.Experience);
            ShotBy.SyncLevel();
		}
	}
}
