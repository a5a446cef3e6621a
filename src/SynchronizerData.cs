// The beat values and types that MessagingService.SyncBeat sends.
// Each beat value is its length in sixteenths.
public class SynchronizerData
{
    public enum BeatValue
    {
        SixteenthBeat = 1,
        QuarterBeat = 4,
        WholeBeat = 16
    }

    public enum BeatType
    {
        OnBeat
    }
}
