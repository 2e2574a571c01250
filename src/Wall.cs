/*
 * Fades a wall out over half a second once it is killed, then removes it and lowers the obstacle
 * count on its board tile. Start caches the child renderers and their starting tint colors, which
 * Update then scales down each frame after Kill.
 */
using System;
using UnityEngine;

internal class Wall : MonoBehaviour
{
    private const float FadeoutTime = 0.5f;

    public int TileX;
    public int TileY;

    private bool dead;
    private float sinceDead;

    public bool visualOnly;

    public float sinceAlive;

    private Color[] originColor;
    private Renderer[] rs;

    private void Start()
    {
        rs = gameObject.GetComponentsInChildren<Renderer>();

        // Renderers without _TintColor keep a default all-zero entry here, so their faded color is
        // black.
        originColor = new Color[rs.Length];
        for (int i = 0; i < rs.Length; ++i)
        {
            if (rs[i].material.HasProperty("_TintColor"))
                originColor[i] = rs[i].material.GetColor("_TintColor");
        }
    }

    public void Kill()
    {
        dead = true;
    }

    private void Update()
    {
        sinceAlive += Time.deltaTime;

        if (dead)
        {
            // This is computed before sinceDead grows, so the first dead frame shows full
            // strength; at sinceDead 0.25, fade is 0.5.
            var fade = 1f - Mathf.Clamp01(sinceDead/FadeoutTime);
            sinceDead += Time.deltaTime;
            for (int i = 0; i < rs.Length; ++i)
            {
                var r = rs[i];
                try
                {
                    var mat = r.material;
                    mat.color = new Color(originColor[i].r*fade, originColor[i].g*fade, originColor[i].b*fade, fade);
                    r.material.SetColor("_TintColor", originColor[i]*fade);
                }
                catch (Exception)
                {
                }
            }

            if (sinceDead >= FadeoutTime)
            {
                Destroy(gameObject);
                // Destroy takes effect only at the frame's end, so this line still runs. Tile
                // coordinates shift by 121, so TileX 127 maps to node 6.
                GameData.Map.GetNode(TileX - 127 + 6, TileY - 127 + 6).obstacleCount--;
            }
        }
    }
}
