/*
 * Passes calls on to static events, so senders and listeners only need this singleton and never
 * refer to each other. Each public method raises its matching event with the same arguments. The
 * null checks make a call with no subscribers do nothing. Listeners subscribe on the class itself,
 * since the events are static.
 */
using UnityEngine;
// This is the global class that sends information between classes without them
// needing to have specific references to each other
public class MessagingService : Singleton<MessagingService>
{
    public static event System.Action<string> PlayThisAudioSource;
    public void PlayAudioSource(string audioSourceName)
    {
        if (PlayThisAudioSource != null)
        {
            PlayThisAudioSource(audioSourceName);
        }
    }
    public static event System.Action<string, double> PlayThisSynchronizedBeat;
    /// <summary>
    /// syncTime is passed on unchanged as a double.
    /// </summary>
    public void PlaySynchronizedBeat(string beatSourceName, double syncTime)
    {
        if (PlayThisSynchronizedBeat!= null)
        {
            PlayThisSynchronizedBeat(beatSourceName, syncTime);
        }
    }

    public static event System.Action StopAllSynchronizedBeats;
    public void StopAllSyncBeats()
    {
        if (StopAllSynchronizedBeats != null)
        {
            StopAllSynchronizedBeats();
        }
    }

        /// <summary>
        /// Carries the beat value and type from SynchronizerData to every subscriber.
        /// </summary>
        public static event System.Action<SynchronizerData.BeatValue, SynchronizerData.BeatType> SyncBeat;
    public void Beat(SynchronizerData.BeatValue bv, SynchronizerData.BeatType bt)
    {
        if (SyncBeat != null)
        {
            SyncBeat(bv, bt);
        }
    }
}
