/*
 * A composite button whose public properties read and write straight through to one of three named
 * children from the XAML (ima, lbl_Text and btn), and whose click is re-raised with the view
 * itself as sender.
 */
using System;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
#nullable disable
namespace BradeNor;
public partial class DownButton : ContentView
{
    public DownButton()
    {
        // Must run before any property is touched, because every accessor below reads or writes
        // ima, lbl_Text or btn, which this call creates.
        InitializeComponent();
    }
    public ImageSource Source
    {
        get => ima.Source;
        set => ima.Source = value;
    }
    public double ScaleEx
    {
        // Scales only the image, so the label and border keep their size; 0.5 halves just the
        // picture.
        get => ima.Scale;
        set => ima.Scale = value;
    }
    public string Text
    {
        get => lbl_Text.Text;
        set => lbl_Text.Text = value;
    }
    /// <summary>
    /// TextColorEx and TextColor write the same label property, so whichever is assigned last wins.
    /// </summary>
    public Color TextColorEx
    {
        get => lbl_Text.TextColor;
        set => lbl_Text.TextColor = value;
    }
    public TextAlignment VerticalTextAlignment
    {
        get => lbl_Text.VerticalTextAlignment;
        set => lbl_Text.VerticalTextAlignment = value;
    }
    public TextAlignment HorizontalTextAlignment
    {
        get => lbl_Text.HorizontalTextAlignment;
        set => lbl_Text.HorizontalTextAlignment = value;
    }
    public Thickness TextPadding
    {
        get => lbl_Text.Padding;
        set => lbl_Text.Padding = value;
    }
    public double BorderWidth
    {
        get => btn.BorderWidth;
        set => btn.BorderWidth = value;
    }
    public int CornerRadius
    {
        get => btn.CornerRadius;
        set => btn.CornerRadius = value;
    }
    public Brush BackgroundEx
    {
        get => btn.Background;
        set => btn.Background = value;
    }
    public Color BorderColor
    {
        get => btn.BorderColor;
        set => btn.BorderColor = value;
    }
    /// <summary>
    /// Writes the inner button's padding rather than this view's own ContentView padding.
    /// </summary>
    public Thickness Padding
    {
        get => btn.Padding;
        set => btn.Padding = value;
    }
    public Color TextColor
    {
        get => lbl_Text.TextColor;
        set => lbl_Text.TextColor = value;
    }
    public Thickness ImaMargin
    {
        get => ima.Margin;
        set => ima.Margin = value;
    }
    public LayoutOptions ImaHorizontalOptions
    {
        get => ima.HorizontalOptions;
        set => ima.HorizontalOptions = value;
    }
    public Aspect Aspect
    {
        get => ima.Aspect;
        set => ima.Aspect = value;
    }
    public object Par { get; set; }
    public event EventHandler<EventArgs> Clicked;
    /// <summary>
    /// Replaces the sender with this view so that handlers receive the DownButton, not btn; when no
    /// handler is attached, nothing is raised.
    /// </summary>
    private void btn_Clicked(object sender, EventArgs e)
        => Clicked?.Invoke(this, e);
}
