/*
 * A GraphicsView for Android that registers a native touch listener once its handler exists,
 * converts each down, move and up from pixels to logical units by dividing by display density,
 * clamps the point to the view's size and raises the matching TouchDown, TouchMove or TouchUp
 * event. Control goes from OnHandlerChanged to TouchListener.OnTouch, then to InvokeTouchEvent.
 */
using Android.Views;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Platform;

namespace Filter
{
    public class TouchGraphicsView : GraphicsView
    {
        // 声明触摸动作枚举
        private enum TouchAction
        {
            Down,
            Move,
            Up
        }

        // 自定义事件
        public event EventHandler<Point> TouchDown;
        public event EventHandler<Point> TouchMove;
        public event EventHandler<Point> TouchUp;

        // 重写处理器连接逻辑（确保 Handler 就绪后注册触摸监听）
        protected override void OnHandlerChanged()
        {
            base.OnHandlerChanged();

            // 获取原生 View（类型为 Android.Views.View）
            var nativeView = Handler?.PlatformView as Android.Views.View;
            // SetOnTouchListener replaces any earlier listener, so a handler change does not stack
            // listeners; with no handler, or a platform view that is not an Android view, nothing
            // is attached.
            nativeView?.SetOnTouchListener(new TouchListener(this));
        }

        // 自定义触摸监听器
        private class TouchListener : Java.Lang.Object, Android.Views.View.IOnTouchListener
        {
            private readonly TouchGraphicsView _view;

            public TouchListener(TouchGraphicsView view)
            {
                _view = view;
            }

            public bool OnTouch(Android.Views.View v, Android.Views.MotionEvent e)
            {
                // Returning false tells Android the listener did not consume the event, so the
                // platform view's own touch handling runs instead.
                if (e == null || _view.Width <= 0 || _view.Height <= 0)
                    return false;

                // 1. 获取设备像素密度（从 MainDisplayInfo 获取当前屏幕的密度因子）
                var density = DeviceDisplay.Current.MainDisplayInfo.Density; // 设备→逻辑单位的像素比（如1.5表示1dp=1.5px）

                // 2. 用 density 计算逻辑单位下的坐标（与 Grid 尺寸一致）
                var rawPoint = new Point(
                    e.GetX() / density,  // 屏幕X ÷ density = 逻辑X
                    e.GetY() / density   // 屏幕Y ÷ density = 逻辑Y
                );

                // 3. 根据动作类型触发对应事件
                switch (e.ActionMasked)
                {
                    case MotionEventActions.Down:
                        _view.InvokeTouchEvent(rawPoint, TouchAction.Down);
                        break;
                    case MotionEventActions.Move:
                        _view.InvokeTouchEvent(rawPoint, TouchAction.Move);
                        break;
                    case MotionEventActions.Up:
                        _view.InvokeTouchEvent(rawPoint, TouchAction.Up);
                        break;
                }

                // Cancel and secondary-pointer actions are still consumed but raise no event, so a
                // cancelled drag gets no TouchUp.
                return true;
            }
        }

        // 统一处理坐标与事件
        private void InvokeTouchEvent(Point rawPoint, TouchAction action)
        {
            // MAUI reports Width and Height as -1 before layout; this check keeps Math.Clamp's
            // upper bound from falling below 0, which would throw.
            if (Width <= 0 || Height <= 0)
                return;

            // 计算相对 GraphicsView 的坐标（限制在控件范围内）
            var relativePoint = new Point(
                Math.Clamp(rawPoint.X, 0, Width),
                Math.Clamp(rawPoint.Y, 0, Height)
            );

            // 触发对应事件
            switch (action)
            {
                case TouchAction.Down:
                    TouchDown?.Invoke(this, relativePoint);
                    break;
                case TouchAction.Move:
                    TouchMove?.Invoke(this, relativePoint);
                    break;
                case TouchAction.Up:
                    TouchUp?.Invoke(this, relativePoint);
                    break;
            }
        }

        // 坐标转换：像素与MAUI单位互转
        private void ConvertCoordinates(Microsoft.Maui.Controls.View mauiView, double relativeX, double relativeY)
        {
            // 获取View的左上角坐标（相对于屏幕）
            var nativeView = mauiView.Handler?.PlatformView as Android.Views.View;
            int[] location = new int[2];
            nativeView.GetLocationOnScreen(location);
            int screenX = location[0];
            int screenY = location[1];

            // 获取View在窗口中的位置
            int[] containerLocation = new int[2];
            nativeView.GetLocationInWindow(containerLocation);
            int containerX = containerLocation[0];
            int containerY = containerLocation[1];

            // 计算View的绝对坐标（像素）
            float absoluteX = screenX + (float)relativeX;
            float absoluteY = screenY + (float)relativeY;

            // 转换为MAUI的dp单位
            var metrics = Android.App.Application.Context.Resources.DisplayMetrics;
            // Pixel origin plus relative offset, divided by DisplayMetrics density: origin 100 px,
            // offset 50 and density 2 give 75 dp.
            float dpX = absoluteX / metrics.Density;
            float dpY = absoluteY / metrics.Density;
        }
    }
}
