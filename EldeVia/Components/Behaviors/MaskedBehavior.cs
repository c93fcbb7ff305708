using System.Linq;
using System.Text;
using Xamarin.Forms;

namespace EldeVia.Components.Behaviors
{
    /// <summary>
    /// Masks an entry's text as it is typed. In <see cref="Mask"/> an 'X' (or 'x') takes one typed character;
    /// any other character is a literal the behavior writes itself: "xxxxx" keeps at most five characters,
    /// "(XXX) XXX-XXXX" turns 5035550123 into (503) 555-0123.
    /// </summary>
    public class MaskedBehavior : Behavior<Entry>
    {
        public string Mask { get; set; }

        protected override void OnAttachedTo(Entry entry)
        {
            base.OnAttachedTo(entry);
            entry.TextChanged += OnEntryTextChanged;
        }

        protected override void OnDetachingFrom(Entry entry)
        {
            // Unhooking on detach stops the behavior from rewriting an entry it has left.
            entry.TextChanged -= OnEntryTextChanged;
            base.OnDetachingFrom(entry);
        }

        private void OnEntryTextChanged(object sender, TextChangedEventArgs e)
        {
            var entry = (Entry)sender;
            if (string.IsNullOrEmpty(Mask) || string.IsNullOrEmpty(entry.Text))
                return;

            var masked = Apply(Mask, entry.Text);
            // Writing Text raises TextChanged again. Apply returns its own output unchanged, so
            // the second pass stops here.
            if (masked != entry.Text)
                entry.Text = masked;
        }

        private static bool IsSlot(char c) => c == 'X' || c == 'x';

        /// <summary>Lays the typed characters (the text without the mask's literals) into the mask's slots.</summary>
        public static string Apply(string mask, string text)
        {
            // Typed characters that the mask uses as literals are dropped, so a mask with a
            // literal '1' also drops typed 1s.
            var typed = text.Where(c => IsSlot(c) || mask.IndexOf(c) < 0).ToList();
            var result = new StringBuilder();
            int next = 0;
            foreach (var m in mask)
            {
                // A literal is written only when a typed character follows it: "503" gives "(503",
                // and "50355" gives "(503) 55".
                if (next >= typed.Count)
                    break;
                result.Append(IsSlot(m) ? typed[next++] : m);
            }
            return result.ToString();
        }
    }
}
