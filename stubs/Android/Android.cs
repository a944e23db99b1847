// Stand-in for the Android host API (Mono.Android) that the app calls. No Android workload is
// served here, so these few types do what the platform would do for the calls the app makes;
// the host program (stubs/Host) sets the current activity and delivers touches.
namespace Android.App
{
    public class Activity
    {
        public Android.Views.Window Window { get; } = new Android.Views.Window();
    }

    public class Application
    {
        /// <summary>The application context; the host sets its display density.</summary>
        public static Android.Content.Context Context { get; } = new Android.Content.Context();
    }
}

namespace Android.Content
{
    public class Context
    {
        public Android.Content.Res.Resources Resources { get; } = new Android.Content.Res.Resources();
    }
}

namespace Android.Content.Res
{
    public class Resources
    {
        public Android.Util.DisplayMetrics DisplayMetrics { get; } = new Android.Util.DisplayMetrics();
    }
}

namespace Android.Util
{
    public class DisplayMetrics
    {
        public float Density { get; set; } = 1f;
    }
}

namespace Android.Views
{
    [Flags]
    public enum WindowManagerFlags
    {
        LayoutNoLimits = 0x200,
    }

    public enum MotionEventActions
    {
        Down = 0,
        Up = 1,
        Move = 2,
        Cancel = 3,
    }

    public class Window
    {
        public WindowManagerFlags Flags { get; private set; }

        public void SetFlags(WindowManagerFlags flags, WindowManagerFlags mask)
        {
            Flags = (Flags & ~mask) | (flags & mask);
        }
    }

    public class MotionEvent
    {
        private readonly float _x, _y;

        public MotionEvent(MotionEventActions action, float x, float y)
        {
            ActionMasked = action;
            _x = x;
            _y = y;
        }

        public MotionEventActions ActionMasked { get; }
        public float GetX() => _x;
        public float GetY() => _y;
    }

    /// <summary>A platform view: it keeps its touch listener and hands it the touches the host delivers.</summary>
    public class View : Java.Lang.Object
    {
        private IOnTouchListener _listener;

        public interface IOnTouchListener
        {
            bool OnTouch(View v, MotionEvent e);
        }

        public void SetOnTouchListener(IOnTouchListener listener) => _listener = listener;

        public bool DispatchTouchEvent(MotionEvent e) => _listener?.OnTouch(this, e) ?? false;

        public void GetLocationOnScreen(int[] location) => location[0] = location[1] = 0;

        public void GetLocationInWindow(int[] location) => location[0] = location[1] = 0;
    }
}

namespace Java.Lang
{
    public class Object
    {
    }
}

namespace Microsoft.Maui.ApplicationModel
{
    /// <summary>Platform.CurrentActivity, which MAUI has only on Android; the host sets it.</summary>
    public static class AndroidPlatform
    {
        public static Android.App.Activity Activity { get; set; }

        extension(Platform)
        {
            public static Android.App.Activity CurrentActivity => Activity;
        }
    }
}
