/*
 * Turns the scheduled start of the music into a stream of beats timed by AudioSettings.dspTime.
 * Start hands the music's name and start time to MessagingService, and PlaySynchronizedBeat,
 * subscribed to its PlayThisSynchronizedBeat event, records that time and resets the count that
 * Update advances. Handlers are added in OnEnable and removed in OnDisable, so turning the object
 * off and on leaves each one registered once.
 */
using System.Collections.Generic;
using UnityEngine;
// This script plays the audio sources that MessagingService asks for by name,
// and counts the beats of the synchronized music, sending each one through
// MessagingService so the other scripts can follow the song
public class AudioManager : MonoBehaviour
{
    [SerializeField]
    AudioSource[] audioSources;
    [SerializeField]
    string musicName;
    [SerializeField]
    double startDelay;
    [SerializeField]
    float bpm;

    List<AudioSource> synchronizedSources = new List<AudioSource>();
    bool counting;
    double syncTime;
    int sixteenthCount;

    private void OnEnable()
    {
        MessagingService.PlayThisAudioSource += PlayAudioSource;
        MessagingService.PlayThisSynchronizedBeat += PlaySynchronizedBeat;
        MessagingService.StopAllSynchronizedBeats += StopAllSynchronizedBeats;
    }

    private void OnDisable()
    {
        MessagingService.PlayThisAudioSource -= PlayAudioSource;
        MessagingService.PlayThisSynchronizedBeat -= PlaySynchronizedBeat;
        MessagingService.StopAllSynchronizedBeats -= StopAllSynchronizedBeats;
    }

    private void Start()
    {
        MessagingService.Instance.PlaySynchronizedBeat(musicName, AudioSettings.dspTime + startDelay);
    }

    void Update()
    {
        // At 140 bpm a sixteenth is 60 / 140 / 4, about 0.107 s.
        double sixteenthLength = 60.0 / bpm / 4;
        // A loop, not an if, so a frame longer than a sixteenth sends every sixteenth it passed;
        // count 0 falls at syncTime itself, so nothing goes out before the scheduled start.
        while (counting && AudioSettings.dspTime >= syncTime + sixteenthCount * sixteenthLength)
        {
            foreach (SynchronizerData.BeatValue bv in System.Enum.GetValues(typeof(SynchronizerData.BeatValue)))
            {
                // Count 4 sends SixteenthBeat and QuarterBeat, while counts 0 and 16 send all
                // three, in ascending order of value.
                if (sixteenthCount % (int)bv == 0)
                {
                    MessagingService.Instance.Beat(bv, SynchronizerData.BeatType.OnBeat);
                }
            }
            sixteenthCount++;
        }
    }

    AudioSource FindSource(string sourceName)
    {
        return System.Array.Find(audioSources, source => source.name == sourceName);
    }

    void PlayAudioSource(string sourceName)
    {
        FindSource(sourceName).Play();
    }

    void PlaySynchronizedBeat(string sourceName, double time)
    {
        AudioSource source = FindSource(sourceName);
        source.PlayScheduled(time);
        synchronizedSources.Add(source);
        syncTime = time;
        sixteenthCount = 0;
        counting = true;
    }

    void StopAllSynchronizedBeats()
    {
        synchronizedSources.ForEach(source => source.Stop());
        synchronizedSources.Clear();
        counting = false;
    }
}
