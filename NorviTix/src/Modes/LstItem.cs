namespace NorviTix.Modes;

/// <summary>A row of a pick list: its text and the index it stands for.</summary>
public class LstItem
{
    public string Text { get; set; }
    public byte Idx { get; set; }
}

/// <summary>A crossover filter type: its name, its index on the device and its curve code.</summary>
public class HlpType
{
    public string Text { get; set; }
    public byte McuIdx { get; set; }
    public byte EqIdx { get; set; }
}
