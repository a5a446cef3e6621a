/*
 * Grows this object's sprite each frame until its x scale reaches maxExpand, then gives its colour
 * to the object named "BackgroundCircle" and destroys itself. Awake caches both renderers and the
 * player. Expand starts the coroutine, which holds the player's expanding flag true for the whole
 * growth.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// This script controls the background circle Expand, and notifies certain
/// game objects when it's expanding
/// </summary>
public class BackgroundExpand : MonoBehaviour
{
    [SerializeField]
    private float expandSpeed;

    [SerializeField]
    private float maxExpand;

    private SpriteRenderer backgroundSpriteRenderer;
    private SpriteRenderer ownSpriteRenderer;
    private PlayerControl player;

    private void Start()
    {
        
    }

    private void Awake()
    {
        ownSpriteRenderer = GetComponent<SpriteRenderer>();
        backgroundSpriteRenderer = GameObject.Find("BackgroundCircle").GetComponent<SpriteRenderer>();
        player = FindObjectOfType<PlayerControl>();
    }

    public void Expand()
    {
        StartCoroutine(ExpandCoroutine());
    }

    IEnumerator ExpandCoroutine()
    {
        player.expanding = true;
        // Only x is checked because x and y grow by the same amount each frame; if x already
        // starts at or above maxExpand, the swap happens at once.
        while (transform.localScale.x < maxExpand)
        {
            // Scaled by frame time, so at expandSpeed 2 and 60 fps each frame adds about 0.033.
            float amount = Time.deltaTime * expandSpeed;
            transform.localScale = new Vector3(transform.localScale.x + amount,
                                               transform.localScale.y + amount,
                                               transform.localScale.z);
            yield return null;
        }
        player.expanding = false;
        // The background only changes colour once growth ends, just before this object goes away.
        backgroundSpriteRenderer.color = ownSpriteRenderer.color;
        Destroy(gameObject);
    }
}
