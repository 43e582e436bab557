// The host's screen as text (no Android counterpart): the visible views of the activity in front by id
// name with their text, lists' rows, the map's markers, then dialogs, snackbar, toasts, notifications,
// outside activities waiting for a person, and crashes.
namespace AndroidHost
{
    using System.Globalization;
    using System.Linq;
    using System.Text;
    using Android.Gms.Maps;
    using Android.Views;
    using Android.Widget;
    using AndroidStandIn;
    using AndroidX.RecyclerView.Widget;
    using Google.Android.Material.BottomNavigation;

    public sealed partial class Phone
    {
        private int toastsShown;
        private int crashesShown;

        public string Screen()
        {
            var s = new StringBuilder();
            var activity = Device.CurrentActivity;
            s.AppendLine(activity == null ? "(no activity: the app is closed)" : $"== {activity.GetType().Name} \"{activity.Title}\" ==");
            Device.Rows(Root).ToList().ForEach(v => Render(s, v, 0, null));

            if (activity?.OptionsMenu is Menu menu && menu.Items.Any(i => i.IsVisible))
            {
                s.AppendLine("menu: " + string.Join(", ", menu.Items.Where(i => i.IsVisible).Select(i => $"{Device.ResourceName("Id", i.ItemId) ?? "-"} \"{i.Title}\"")));
            }

            foreach (var d in Device.DialogsInSight)
            {
                s.AppendLine($"dialog: \"{d.TitleText}\" \"{d.MessageText}\"" + string.Concat((d.Items ?? new string[0]).Select((t, i) => $" {i}:\"{t}\""))
                    + string.Concat(d.Buttons.Reverse().Select(b => $" {(b.Key == -1 ? "positive" : b.Key == -2 ? "negative" : "neutral")}:\"{b.Value.Key}\"")));
            }

            var snackbar = Device.SnackbarInSight;
            if (snackbar != null)
            {
                s.AppendLine($"snackbar: \"{snackbar.Text}\"" + (snackbar.ActionText == null ? string.Empty : $" [{snackbar.ActionText}]"));
            }

            // On a phone a toast stays up for its duration; here each toast is listed once, on the
            // first Screen call after it appears, and the count kept in toastsShown hides it
            // afterwards.
            Device.Toasts.Skip(toastsShown).ToList().ForEach(t => s.AppendLine($"toast: \"{t.Text}\""));
            toastsShown = Device.Toasts.Count;
            Device.Notifications.ToList().ForEach(n => s.AppendLine($"notification {n.Key}: \"{n.Value.Title}\" \"{n.Value.BigText ?? n.Value.Text}\""));
            Device.PendingOutside.ToList().ForEach(l => s.AppendLine($"outside: {l.Intent.Action} {l.Intent.Data}" + (l.RequestCode >= 0 ? $" (for result {l.RequestCode})" : string.Empty)));
            Device.Crashes.Skip(crashesShown).ToList().ForEach(e => s.AppendLine($"crash: {e.GetType().FullName}: {e.Message}"));
            crashesShown = Device.Crashes.Count;
            return s.ToString().TrimEnd();
        }

        private static void Render(StringBuilder s, View v, int depth, string row)
        {
            if (v == null || v.Visibility != ViewStates.Visible)
            {
                return;
            }

            var name = v.Id > 0 ? Device.ResourceName("Id", v.Id) : null;
            var details = Details(v);
            var shown = name != null || row != null || details.Length > 0;
            if (shown)
            {
                s.Append(' ', depth * 2).Append(row).Append(name ?? (row == null ? "-" : string.Empty)).Append(' ').Append(v.GetType().Name).AppendLine(details);
                depth++;
            }

            if (v is MapView map && map.Map != null)
            {
                map.Map.Markers.Select((m, i) => System.FormattableString.Invariant($"marker {i}: \"{m.Title}\" \"{m.Snippet}\" ({m.Position.Latitude:0.#####},{m.Position.Longitude:0.#####})"))
                    .ToList().ForEach(m => s.Append(' ', depth * 2).AppendLine(m));
            }

            if (v is BottomNavigationView bar)
            {
                s.Append(' ', depth * 2).AppendLine(string.Join(" | ", ((Menu)bar.Menu).Items.Where(i => i.IsVisible).Select(i => (i.IsChecked ? "*" : string.Empty) + Device.ResourceName("Id", i.ItemId) + $" \"{i.Title}\"")));
            }

            var isList = (v is AdapterView && !(v is Spinner)) || v is RecyclerView || v is AutoCompleteTextView;
            var rows = v is ExpandableListView e ? e.Rows.Select(x => (x.Item2 < 0 ? $"#{x.Item1} " : $"#{x.Item1}.{x.Item2} ", x.Item3))
                : Device.Rows(v).Select((c, i) => (isList ? $"#{i} " : null, c));
            foreach (var (label, child) in rows.ToList())
            {
                Render(s, child, depth, label);
            }
        }

        private static string Details(View v)
        {
            var d = new StringBuilder();
            if (v is TextView t)
            {
                d.Append(t.Text.Length > 0 ? $" \"{Short(t.Text)}\"" : t.Hint != null ? $" (hint \"{t.Hint}\")" : v is EditText ? " \"\"" : string.Empty);
                d.Append(t.Error != null ? $" !{t.Error}" : string.Empty);
            }

            d.Append(v is CheckBox c ? (c.Checked ? " [x]" : " [ ]") : v is Spinner sp ? $" selected #{sp.SelectedItemPosition}" : string.Empty);
            d.Append(v.IsFocused ? " (focused)" : string.Empty).Append(v.Enabled ? string.Empty : " (disabled)");
            d.Append(v is MapView m && m.Map != null ? System.FormattableString.Invariant($" camera ({m.Map.CameraPosition.Target.Latitude:0.#####},{m.Map.CameraPosition.Target.Longitude:0.#####}) zoom {m.Map.CameraPosition.Zoom}") : string.Empty);
            d.Append(v is TabHost h ? $" tab {h.CurrentTabTag}" : string.Empty);
            d.Append(v is Android.Webkit.WebView w && w.Data != null ? $" \"{Short(System.Text.RegularExpressions.Regex.Replace(w.Data, "<[^>]+>", " "), int.MaxValue)}\"" : string.Empty);
            d.Append(v is AndroidX.SwipeRefreshLayout.Widget.SwipeRefreshLayout r && r.Refreshing ? " (refreshing)" : string.Empty);
            return d.ToString();
        }

        private static string Short(string text, int max = 160) => System.Text.RegularExpressions.Regex.Replace(text, "\\s+", " ").Trim() is var t && t.Length > max ? t.Substring(0, max - 3) + "..." : t;
    }
}
