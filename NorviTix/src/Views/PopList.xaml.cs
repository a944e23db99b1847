namespace NorviTix.Views;

/// <summary>The filter-type pick list: a PopMem that hands back the view that opened it.</summary>
public class PopList : PopMem
{
    public IView TriView { get; set; }

    protected override IView Opener => TriView;
}
