namespace NorviTix.UserCtl;

/// <summary>
/// A timer that also carries the key (e.g. "Out2") of what its debounced handler should send.
/// </summary>
public class TimerEx : System.Timers.Timer
{
    public string Output { get; set; } = "";
}
