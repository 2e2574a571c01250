/*
 * Flashes this object's tint while any live enemy is within 5 units of the world point (0, 0, 10),
 * and hides the tint otherwise.
 */
using UnityEngine;

public class Danger : MonoBehaviour {
	
	private bool flashing;
	
	// Check for enemies and flash if one is nearby.
	private void Update () {
		flashing = false;
		foreach(GameObject e in GameObject.FindGameObjectsWithTag("Enemy"))
		{
			if(!e.GetComponent<Enemy>().killed)
			{
				Vector3 ePos = e.transform.position;
				Vector3 dangerPoint = new Vector3(0, 0, 10);
				if(Vector3.Distance(ePos, dangerPoint) < 5)
					flashing = true;
			}
		}
		if(flashing)
			renderer.material.SetColor("_TintColor", new Color(.5f, .5f, .5f, Mathf.Sin(Time.time * 20.0f) / 2.0f + 0.5f));
		else
			renderer.material.SetColor("_TintColor", new Color(.5f, .5f, .5f, 0));
	}
}
