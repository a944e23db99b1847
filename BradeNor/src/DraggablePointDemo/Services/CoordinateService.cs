/*
 * Converts points between screen space and a control's local space by summing the layout offsets
 * of the control and its visual ancestors and scaling by a density factor that starts at 1 and is
 * not changed by any shown code. Both conversions swallow any exception and fall back to passing
 * the coordinates through unchanged.
 */
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;

namespace DraggablePointDemo.Services
{
    public class CoordinateService : ICoordinateService
    {
        private float _displayDensity = 1;

        public float DisplayDensity => _displayDensity;

        public PointF ScreenToControlCoordinates(VisualElement control, Point screenPoint)
        {
            try
            {
                // 获取控件在屏幕上的位置
                var controlPosition = GetControlScreenPosition(control);

                // 计算相对于控件的坐标（考虑DP转换）
                var x = (float)(screenPoint.X - controlPosition.X) / _displayDensity;
                // Example: offset (50, 30), screen point (120, 80) and density 1 give (70, 50);
                // ControlToScreenCoordinates undoes this.
                var y = (float)(screenPoint.Y - controlPosition.Y) / _displayDensity;

                return new PointF(x, y);
            }
            catch (Exception)
            {
                // 回退到简单转换
                return new PointF(
                    (float)screenPoint.X,
                    (float)screenPoint.Y
                );
            }
        }

        public Point ControlToScreenCoordinates(VisualElement control, PointF controlPoint)
        {
            try
            {
                // 获取控件在屏幕上的位置
                var controlPosition = GetControlScreenPosition(control);

                // 计算屏幕坐标（考虑DP转换）
                var x = controlPosition.X + controlPoint.X * _displayDensity;
                var y = controlPosition.Y + controlPoint.Y * _displayDensity;

                return new Point(x, y);
            }
            catch (Exception)
            {
                // 回退到简单转换
                return new Point(
                    controlPoint.X,
                    controlPoint.Y
                );
            }
        }

        public float GetScaledValue(float value)
        {
            return value * _displayDensity;
        }

        /// <summary>
        /// Inverse of GetScaledValue; with density 1 both return the input.
        /// </summary>
        public float GetUnscaledValue(float value)
        {
            return value / _displayDensity;
        }

        public void Initialize()
        {
        }

        /// <summary>
        /// Walks up Parent while it is a VisualElement, adding each X and Y; a child at (10, 5)
        /// inside a layout at (20, 40) yields (30, 45).
        /// </summary>
        private Point GetControlScreenPosition(VisualElement element)
        {
            double x = 0;
            double y = 0;

            var currentElement = element;
            while (currentElement != null)
            {
                x += currentElement.X;
                y += currentElement.Y;

                currentElement = currentElement.Parent as VisualElement;
            }

            return new Point(x, y);
        }
    }
}
