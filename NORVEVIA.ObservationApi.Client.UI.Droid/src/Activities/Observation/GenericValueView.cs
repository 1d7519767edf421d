/*
 * Provides a placeholder property view that shows an empty TextView and neither loads nor stores a
 * value; DefaultGetViewType returns it for property types that have no dedicated view.
 */
using Android.Content;
using Android.Views;
using Android.Widget;

namespace NORVEVIA.ObservationApi.Client.UI.Droid.Activities.Observation
{
    public class GenericValueView : PropertyValueViewBase
    {
		public GenericValueView(Context context, string contextId, string propertyId, string userId, string sheetId)
            : base(context, contextId, propertyId, userId, sheetId)
        {
            MainView = new TextView(Context)
            {
                Text = ""
            };
        }

        /// <summary>
        /// No child view is offered for focus in a dialog, since the placeholder has nothing to
        /// edit.
        /// </summary>
        public override View RequestsFocusInDialogView => null;

        protected override void UpdatePropertyValueImpl()
        {
            // ignored	
        }

        protected override void InitializePropertyValue()
        {			
            // ignored
        }
    }
}
