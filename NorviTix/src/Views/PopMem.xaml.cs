/*
 * Builds a pick list of buttons from ItemList, one per item, labelled with its LstItem or HlpType
 * text. A tap closes the popup with the item as its result, then raises SelectedItemChanged with
 * the item, its position and the view from Opener, which subclasses such as PopList override.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Maui.Views;

namespace NorviTix.Views;

/// <summary>A pick list: one button per item; a pick raises SelectedItemChanged and closes.</summary>
public partial class PopMem : Popup
{
    private ObservableCollection<object> _items;

    public PopMem()
    {
        InitializeComponent();
    }

    public event EventHandler<SelectedChangedEventArgs> SelectedItemChanged;

    /// <summary>The view handed back in the event args.</summary>
    protected virtual IView Opener => null;

    public ObservableCollection<object> ItemList
    {
        get { return _items; }
        set
        {
            _items = value;
            // Each set rebuilds the buttons from scratch. Later changes to the same collection are
            // not shown until ItemList is set again.
            vsl.Children.Clear();
            if (_items == null) return;
            for (int i = 0; i < _items.Count; i++)
            {
                object item = _items[i];
                // This is a per-pass copy, so each button's handler reports its own position
                // rather than the loop's final count.
                int idx = i;
                var btn = new Button
                {
                    StyleId = "item_" + i,
                    Text = (item as Modes.LstItem)?.Text ?? (item as Modes.HlpType)?.Text,
                    TextColor = Colors.Black,
                    Background = Colors.White,
                    CornerRadius = 0,
                    HeightRequest = 50,
                    HorizontalOptions = LayoutOptions.Fill,
                };
                btn.Clicked += (s, e) =>
                {
                    Close(item);
                    SelectedItemChanged?.Invoke(this, new SelectedChangedEventArgs(item, idx, Opener));
                };
                vsl.Children.Add(btn);
            }
        }
    }
}
