/*
 * A row holder that ties one sheet property to its name label and show/hide switch. The switch
 * shows IsVisibleFor[_mode], and the switch's change listener writes the new state back. A tap
 * anywhere on the row flips the switch, which then goes through the same listener. Listeners are
 * registered once in the constructor, and the holder is reused for other positions by calling
 * BindSelectableProperty again.
 */
using System;
using Android.Support.V7.Widget;
using NORVEVIA.ObservationApi.Client.Core;
using NORVEVIA.ObservationApi.Client.Core.Models;
using Android.Widget;

namespace NORVEVIA.ObservationApi.Client.UI.Droid.Adapters
{
    public class SelectablePropertyViewHolder : RecyclerView.ViewHolder, CompoundButton.IOnCheckedChangeListener, Android.Views.View.IOnClickListener
    {
        private readonly PropertiesViewMode _mode;
        private readonly TextView _txtPropertyname;
        private readonly Switch _switchPropertyShowHide;

        /// <summary>
        /// The property this row currently shows, replaced on every bind. It is null before the
        /// first bind, and OnCheckedChanged ignores switch events until then.
        /// </summary>
        private SheetPropertyView _refinableProperty;
        private readonly LinearLayout _lastItemPropertyLine;

        public SelectablePropertyViewHolder(Android.Views.View itemView, PropertiesViewMode mode) : base(itemView)
        {
            _mode = mode;

            _txtPropertyname = itemView.FindViewById<TextView>(Resource.Id.txtSelectablePropertyName);
            _switchPropertyShowHide = itemView.FindViewById<Switch>(Resource.Id.switchShowHide);
            _switchPropertyShowHide.SetOnCheckedChangeListener(this);
            _lastItemPropertyLine = itemView.FindViewById<LinearLayout>(Resource.Id.lastItemPropertyLine);

            itemView.SetOnClickListener(this);
        }

        /// <summary>
        /// The property is stored before the switch is set. Setting Checked can fire
        /// OnCheckedChanged, which must compare against the new property. In the other order,
        /// rebinding a recycled row could copy the new property's state onto the old one.
        /// </summary>
        public void BindSelectableProperty(SheetPropertyView selectableProperty)
        {
            if (selectableProperty == null)
                throw new ApplicationException(
                    $"{nameof(SelectablePropertyViewHolder)}.{nameof(BindSelectableProperty)} - {nameof(selectableProperty)}.Property cannot be null");


            _refinableProperty = selectableProperty;
            _txtPropertyname.Text = selectableProperty.Name;
            _switchPropertyShowHide.Checked = selectableProperty.IsVisibleFor[_mode];

            var showLastItemBorder = (_mode == PropertiesViewMode.Overview) && selectableProperty.IsLastItemProperty;

            // only show last item border if this is the table properties editor and this is the last item
            _lastItemPropertyLine.Visibility = showLastItemBorder ? Android.Views.ViewStates.Visible : Android.Views.ViewStates.Gone;
        }

        /// <summary>
        /// The comparison skips the write when the change came from binding, where the switch
        /// already equals the stored flag.
        /// </summary>
        public void OnCheckedChanged(CompoundButton buttonView, bool isChecked)
        {
            if (_refinableProperty != null && isChecked != _refinableProperty.IsVisibleFor[_mode])
                _refinableProperty.IsVisibleFor[_mode] = isChecked;
        }

        /// <summary>
        /// Flipping the switch fires OnCheckedChanged, which updates the property, so a row tap and
        /// a switch tap have the same effect.
        /// </summary>
        public void OnClick(Android.Views.View v)
        {
            _switchPropertyShowHide.Checked = !_switchPropertyShowHide.Checked;
        }
    }
}
