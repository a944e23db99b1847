// Stand-in for CommunityToolkit.Maui, which the package registry here does not serve: only the
// members the app calls. A popup is shown through the host (stubs/Host), which listens to
// Popup.Opened/Popup.Dismissed, and a toast's text goes to Toast.Shown.
using System.Threading;
using System.Threading.Tasks;
using CommunityToolkit.Maui.Core;

[assembly: XmlnsDefinition("http://schemas.microsoft.com/dotnet/2022/maui/toolkit", "CommunityToolkit.Maui.Views")]

namespace CommunityToolkit.Maui.Core
{
    public enum ToastDuration
    {
        Short,
        Long,
    }
}

namespace CommunityToolkit.Maui.Views
{
    public class Popup : ContentView
    {
        private TaskCompletionSource<object> _result = new();

        /// <summary>Raised when a page shows a popup, and when one closes.</summary>
        public static event Action<Popup> Opened, Dismissed;

        public Size Size { get; set; }
        public Color Color { get; set; }
        public bool CanBeDismissedByTappingOutsideOfPopup { get; set; }

        internal Task<object> Show(Page page)
        {
            _result = new TaskCompletionSource<object>();
            Parent = page;
            Opened?.Invoke(this);
            return _result.Task;
        }

        public void Close(object result = null)
        {
            if (_result.TrySetResult(result))
                Dismissed?.Invoke(this);
        }

        public Task CloseAsync(object result = null, CancellationToken token = default)
        {
            Close(result);
            return Task.CompletedTask;
        }
    }

    public static class PopupExtensions
    {
        /// <summary>Shows the popup over the page; completes with the value given to Close.</summary>
        public static Task<object> ShowPopupAsync<T>(this Page page, T popup) where T : Popup => popup.Show(page);
    }
}

namespace CommunityToolkit.Maui.Alerts
{
    public class Toast
    {
        public static event Action<string> Shown;

        public string Text { get; private init; }

        public static Toast Make(string text, ToastDuration duration = ToastDuration.Short, double textSize = 14) =>
            new Toast { Text = text };

        public Task Show(CancellationToken token = default)
        {
            Shown?.Invoke(Text);
            return Task.CompletedTask;
        }
    }
}
