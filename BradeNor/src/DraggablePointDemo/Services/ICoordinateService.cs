/*
 * Interface for converting points between screen and control coordinates and values between scaled
 * and unscaled forms, with a display density and an Initialize call.
 */
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;

namespace DraggablePointDemo.Services
{
    public interface ICoordinateService
    {
        float DisplayDensity { get; }
        PointF ScreenToControlCoordinates(VisualElement control, Point screenPoint);
        Point ControlToScreenCoordinates(VisualElement control, PointF controlPoint);
        float GetScaledValue(float value);
        float GetUnscaledValue(float value);
        void Initialize();
    }
}
