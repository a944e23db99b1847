namespace NorviTix;

/// <summary>A page shown in MainPage's grid: built for the current model, then redrawn from it.</summary>
public interface IVew
{
    void InitilCtr();
    void RefreshPage();
}
