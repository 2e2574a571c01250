/*
 * Waits half a second, so that avatars UdpReceive has created by then are counted. It then picks
 * the local Id with Player.FindNewPlayerInfo, spawns and textures the local player, places Ids 1
 * to 4 on the four corner tiles, and resets the enemy factory.
 */
using System.Collections;
using UnityEngine;

internal class Startup : MonoBehaviour 
{
    public GameObject PlayerPrefab;
    public Texture2D[] PlayerTextures;

    private void Start()
    {
        // hide the cursor, we don't use it
        Screen.showCursor = false;
        
        // wait some time for a server ping response
        StartCoroutine(WaitForId());
    }

    private IEnumerator WaitForId()
    {
        yield return new WaitForSeconds(0.5f);
        
        byte id;
        Player.FindNewPlayerInfo(out id);
        Debug.Log("Local player ended up with #" + id);

        var go = Instantiate(PlayerPrefab) as GameObject;
        go.name = "Player" + id;
        var player = go.GetComponent<Player>();
        player.Id = id;
        player.IsLocal = true;
        var partLawnhead = Util.FindChild(go, "LawnHead");
        // The texture is picked by (id - 1) % 4, so Id 6 uses the second one; Ids outside 1 to 4
        // skip StartAt below.
        partLawnhead.renderer.material.SetTexture("_MainTex", PlayerTextures[(id - 1) % 4]);
        switch (id)
        {
            case 1:
                player.StartAt(4, 4);
                break;
            case 2:
                player.StartAt(-4, 4);
                break;
            case 3:
                player.StartAt(4, -4);
                break;
            case 4:
                player.StartAt(-4, -4);
                break;
        }

        EnemyFactory.Reset();

        // Removes only this component, so the startup runs once.
        Destroy(this);
    }
}
