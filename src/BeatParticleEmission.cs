using UnityEngine;
// Very similar to the ParticleEmission script except that it only happens
// once, and right on the beat instead of the whole quarter beat
public class BeatParticleEmission : MonoBehaviour
{
    ParticleSystem particles;
    public Color startColor;
    bool dirty;

    private void Awake()
    {
        particles = GetComponent<ParticleSystem>();
    }

    private void OnEnable()
    {
        MessagingService.SyncBeat += OnBeat;
    }

    private void OnDisable()
    {
        MessagingService.SyncBeat -= OnBeat;
    }

    /// <summary>
    /// Setting dirty here arms one play. The first on-beat quarter beat after Start clears it, so
    /// the system never plays again.
    /// </summary>
    private void Start()
    {
        var psMain = particles.main;
        psMain.startColor = startColor;
        dirty = true;
    }

    void OnBeat(SynchronizerData.BeatValue bv, SynchronizerData.BeatType bt)
    {
        // Only an on-beat quarter beat counts, and only while dirty is set.
        if (bv == SynchronizerData.BeatValue.QuarterBeat && bt == SynchronizerData.BeatType.OnBeat && dirty)
        {
            dirty = false;
            particles.Play();
        }
    }
}
