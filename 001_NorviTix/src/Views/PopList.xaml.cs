using System.Collections.ObjectModel;
using CommunityToolkit.Maui.Views;

namespace NorviTix.Views;

/// <summary>The filter-type pick list: like PopMem, and hands back the view that opened it.</summary>
public partial class PopList : Popup
{
    private ObservableCollection<object> _items;

    public PopList()
    {
        InitializeComponent();
    }

    public event EventHandler<SelectedChangedEventArgs> SelectedItemChanged;

    /// <summary>The view that opened the list, passed on in the event args.</summary>
    public IView TriView { get; set; }

    public ObservableCollection<object> ItemList
    {
        get { return _items; }
        set
        {
            _items = value;
            vsl.Children.Clear();
            if (_items == null) return;
            for (int i = 0; i < _items.Count; i++)
            {
                object item = _items[i];
                int idx = i;
                var btn = new Button
                {
                    StyleId = "item_" + i,
                    Text = (item as Modes.HlpType)?.Text,
                    TextColor = Colors.Black,
                    Background = Colors.White,
                    CornerRadius = 0,
                    HeightRequest = 50,
                    HorizontalOptions = LayoutOptions.Fill,
                };
                btn.Clicked += (s, e) =>
                {
                    Close(item);
                    SelectedItemChanged?.Invoke(this, new SelectedChangedEventArgs(item, idx, TriView));
                };
                vsl.Children.Add(btn);
            }
        }
    }
}
