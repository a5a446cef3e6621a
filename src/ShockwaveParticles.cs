/*
 * Drives a shockwave shader's time value from the beat. While active, Update advances TimePass and
 * writes TimePass * waveSpeed to _TimePass. The timeReset beat sets TimePass back to zero, and the
 * colorChange beat copies GameManager's active aura into the material. The play event activates
 * the wave; the stop-all event deactivates it and stops the particles. Handlers attach on enable
 * and detach on disable.
 */
using UnityEngine;
public class ShockwaveParticles : MonoBehaviour
{
    ParticleSystem particles;
    public SynchronizerData.BeatValue timeReset;
    public SynchronizerData.BeatValue colorChange;
    public float waveSpeed;
    public float maxTime;
    float time;
    bool active;
    ParticleSystemRenderer render;
    public float TimePass { get { return time; } set { time = value; } }
    private void Awake()
    {
        particles = GetComponent<ParticleSystem>();
        render = GetComponent<ParticleSystemRenderer>();
    }

    private void OnEnable()
    {
        // Particles start playing on enable, but the shader time only advances after Activate.
        particles.Play();
        MessagingService.SyncBeat += OnBeat;
        MessagingService.PlayThisSynchronizedBeat += Activate;
        MessagingService.StopAllSynchronizedBeats += Deactivate;
    }

    private void OnDisable()
    {
        MessagingService.SyncBeat -= OnBeat;
        MessagingService.PlayThisSynchronizedBeat -= Activate;
        MessagingService.StopAllSynchronizedBeats -= Deactivate;
    }

    void Activate(string beatSourceName, double syncTime)
    {
        // Adapts the event's signature; both arguments are ignored.
        Activate();
    }

    public void Activate()
    {
        active = true;
    }

    public void Deactivate()
    {
        active = false;
        particles.Stop();

    }

    void Update()
    {
        if (active)
        {
            TimePass += Time.deltaTime;
            // Reading render.material gives this renderer its own material instance, so the value
            // does not reach other renderers sharing the asset.
            render.material.SetFloat("_TimePass", TimePass * waveSpeed);
        }
    }

    void OnBeat(SynchronizerData.BeatValue bv, SynchronizerData.BeatType bt)
    {
        if (bv == timeReset && bt == SynchronizerData.BeatType.OnBeat)
        {
            TimePass = 0;
        }
        if(bv == colorChange && bt == SynchronizerData.BeatType.OnBeat)
        {
            render.material.SetColor("Color", Singleton<GameManager>.Instance.activeAuraColor);
        }
    }

}
