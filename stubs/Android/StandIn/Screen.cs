// Stand-in for the Android host: what the device's screen shows, as text lines (the device
// program prints it after each command): the top activity with its title and menu, the action
// mode, the preference screen, every shown view (id name, class, text or state; list rows
// numbered), open dialogs, snackbars, toasts and pending requests to other apps.
using System.Linq;
using System.Text;
using Android.App;
using Android.Preferences;
using Android.Views;
using Android.Widget;

namespace Android.StandIn
{
    public static class Screen
    {
        public static string Describe()
        {
            Device.Layout();
            var text = new StringBuilder();
            var activity = Device.CurrentActivity;
            if (activity != null)
            {
                var bar = (activity as Android.Support.V7.App.AppCompatActivity)?.SupportActionBar;
                text.Append($"activity {activity.GetType().Name} \"{bar?.Title ?? activity.Title}\"");
                text.AppendLine(bar?.Subtitle == null ? string.Empty : $" - {bar.Subtitle}");
                DescribeMenu(text, "menu", activity.OptionsMenu);
                if (Device.ActionMode != null)
                    DescribeMenu(text, "action", Device.ActionMode.Menu);
                foreach (var fragment in activity.FragmentManager.Fragments.OfType<PreferenceFragment>())
                {
                    foreach (var preference in PreferenceFragment.All(fragment.PreferenceScreen))
                        text.AppendLine($"  preference {preference.Key} \"{preference.Title}\" {preference.Summary}{PreferenceValue(preference)}{(preference.Enabled ? string.Empty : " (disabled)")}");
                }
                DescribeView(text, activity.Window.DecorView, 1, null);
            }
            foreach (var dialog in Device.ShownDialogs)
            {
                var alert = dialog as AlertDialog;
                text.AppendLine($"dialog {dialog.GetType().Name} \"{dialog.Title}\" {alert?.Message}");
                if (alert != null)
                {
                    foreach (var button in alert.Buttons)
                        text.AppendLine($"  button \"{button.Text}\"{(button.Enabled ? string.Empty : " (disabled)")}");
                    for (int i = 0; alert.Items != null && i < alert.Items.Length; i++)
                        text.AppendLine($"  item {i} \"{alert.Items[i]}\"");
                    if (alert is DatePickerDialog picker)
                        text.AppendLine($"  date {picker.Date:yyyy-MM-dd}");
                }
                DescribeView(text, dialog.Window.DecorView, 1, null);
            }
            foreach (var snackbar in Device.Snackbars)
                text.AppendLine($"snackbar \"{snackbar.Text}\" [{snackbar.ActionText}]");
            foreach (var toast in Device.Toasts)
                text.AppendLine($"toast \"{toast.Text}\"");
            foreach (var request in Device.ExternalRequests)
                text.AppendLine($"waiting for another app: {request.Intent.Action}");
            if (Device.PendingScan != null)
                text.AppendLine("scanner open");
            if (Device.KeyboardShown)
                text.AppendLine("keyboard shown");
            return text.ToString();
        }

        private static string PreferenceValue(Preference preference)
        {
            switch (preference)
            {
                case EditTextPreference editText:
                    return $" = \"{editText.Text}\"";
                case ListPreference list:
                    return $" = \"{list.Value}\"";
                case CheckBoxPreference checkBox:
                    return checkBox.Checked ? " [x]" : " [ ]";
                default:
                    return string.Empty;
            }
        }

        private static void DescribeMenu(StringBuilder text, string kind, IMenu menu)
        {
            for (int i = 0; i < menu.Size(); i++)
            {
                var item = menu.GetItem(i);
                if (item.IsVisible)
                    text.AppendLine($"  {kind} {ResourceTable.IdName(item.ItemId) ?? item.ItemId.ToString()} \"{item.TitleFormatted}\"{(item.IsEnabled ? string.Empty : " (disabled)")}");
            }
        }

        private static void DescribeView(StringBuilder text, View view, int depth, string row)
        {
            if (view.Visibility != ViewStates.Visible)
                return;
            var line = new StringBuilder(new string(' ', depth * 2));
            if (row != null)
                line.Append(row).Append(' ');
            line.Append(view.GetType().Name);
            var name = ResourceTable.IdName(view.Id);
            if (name != null)
                line.Append('#').Append(name);
            if (view is CompoundButton compound)
                line.Append(compound.Checked ? " [x]" : " [ ]");
            if (view is TextView textView && (textView.Text.Length > 0 || textView.Hint != null))
                line.Append(textView.Text.Length > 0 ? $" \"{textView.Text}\"" : $" hint \"{textView.Hint}\"");
            if (view is ImageView image && image.Drawable != null)
                line.Append(' ').Append(image.Drawable);
            if (!view.Enabled)
                line.Append(" (disabled)");
            if (view.Selected)
                line.Append(" (selected)");
            if (view.IsFocused)
                line.Append(" (focused)");
            if (!(view is DecorView))
                text.AppendLine(line.ToString());
            if (!(view is ViewGroup group))
                return;
            for (int i = 0; i < group.ChildCount; i++)
            {
                var child = group.GetChildAt(i);
                if (!group.IsChildShown(child))
                    continue;
                string childRow = null;
                if (group is AbsListView)
                    childRow = "row " + i;
                else if (group is Android.Support.V7.Widget.RecyclerView recycler)
                    childRow = "row " + recycler.GetChildViewHolder(child)?.LayoutPosition;
                DescribeView(text, child, view is DecorView ? depth : depth + 1, childRow);
            }
        }
    }
}
