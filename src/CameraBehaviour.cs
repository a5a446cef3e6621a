/*
 * Pulses the main camera's orthographic size on a chosen beat and shakes the camera sideways when
 * asked. While shaking is true, each OnBeat matching beatShake snaps the size to onBeatSize and
 * resets a timer, and Update eases it back to startSize over resizeTime. Other code raises
 * screenShake; Update consumes it and starts at most one shake coroutine at a time, which plays a
 * hit sound, jitters the position and then restores it.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
// This script is for camera zoom behaviour (for when standing on beat)
// as well as camera shake when player is hit
public class CameraBehaviour : MonoBehaviour
{
    public bool shaking; // determines if the camera is shaking or not
    Camera cam;
    public float startSize;
    public float onBeatSize;
    public float resizeTime;
    public SynchronizerData.BeatValue beatShake;
    [SerializeField]
    float screenShakeTime;
    [SerializeField]
    float screenShakeOffset;


    float time;
    public bool screenShake;
    Coroutine screenShakeCoroutine;
    private void Start()
    {
        shaking = false;
        cam = Camera.main;
        // The inspector value is overwritten by the camera's size at startup.
        startSize = cam.orthographicSize;
        MessagingService.SyncBeat += OnBeat;
    }

    private void OnDestroy()
    {
        MessagingService.SyncBeat -= OnBeat;
    }

    void Update()
    {
        time += Time.deltaTime;
        // Lerp clamps its factor to 0..1, so once time passes resizeTime the size rests at
        // startSize; with resizeTime 0.2, a frame 0.1 s after a beat is halfway back.
        cam.orthographicSize = Mathf.Lerp(onBeatSize, startSize, time / resizeTime);

        ScreenShake();
    }

    void OnBeat(SynchronizerData.BeatValue bv, SynchronizerData.BeatType bt)
    {
        if(shaking)
        {
            if(bv == beatShake && bt == SynchronizerData.BeatType.OnBeat)
            {
                Debug.Log("CameraShake");
                time = 0;
                cam.orthographicSize = onBeatSize;
            }
        }
    }

    void ScreenShake()
    {
        if(screenShake)
        {
            // The flag is cleared even while a shake is running, so a hit during a shake is
            // dropped rather than queued.
            screenShake = false;
            if(screenShakeCoroutine == null)
            {
                screenShakeCoroutine = StartCoroutine(ScreenShakeCoroutine());
            }
        }
    }

    IEnumerator ScreenShakeCoroutine()
    {
        // The integer Range excludes its maximum, so one of three clips numbered 1 to 3 is picked.
        MessagingService.Instance.PlayAudioSource("GotHit" + Random.Range(1, 4));
        float timePassed = 0;
        Vector3 startPos = transform.position;
        int leftRight = 1;
        int frameCount = 0;
        while (timePassed < screenShakeTime)
        {
            // The first two frames keep the start position; from the third frame on, the camera
            // alternates between +offset and -offset on the x axis.
            if (++frameCount > 2)
            {
                transform.position = startPos + new Vector3(leftRight * screenShakeOffset, 0f, 0f);
                leftRight *= -1;
            }
            timePassed += Time.deltaTime;
            yield return null;
        }

        transform.position = startPos;
        screenShakeCoroutine = null;
    }
}
