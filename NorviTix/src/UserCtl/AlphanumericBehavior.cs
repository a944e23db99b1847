/*
 * Restricts an Entry to ASCII letters and digits by putting back the previous text whenever an
 * edit adds any other character. Attaching subscribes to TextChanged and detaching unsubscribes.
 */
using System.Text.RegularExpressions;

namespace NorviTix.UserCtl
{
    public class AlphanumericBehavior : Behavior<Entry>
    {
        protected override void OnAttachedTo(Entry entry)
        {
            entry.TextChanged += OnEntryTextChanged;
            base.OnAttachedTo(entry);
        }

        protected override void OnDetachingFrom(Entry entry)
        {
            entry.TextChanged -= OnEntryTextChanged;
            base.OnDetachingFrom(entry);
        }

        void OnEntryTextChanged(object sender, TextChangedEventArgs args)
        {
            var entry = (Entry)sender;

            // Empty text skips the check, so the field can always be cleared.
            if (string.IsNullOrEmpty(args.NewTextValue))
                return;

            var r = new Regex("^[a-zA-Z0-9]*$");
            // For example, typing "-" after "ab" fails the pattern, so the text returns to "ab";
            // that reset raises TextChanged again and passes.
            if (!r.IsMatch(args.NewTextValue))
                entry.Text = args.OldTextValue ?? string.Empty;
        }
    }
}
