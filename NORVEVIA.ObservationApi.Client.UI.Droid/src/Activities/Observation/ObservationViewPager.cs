using System;
using Android.Content;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Views.InputMethods;
using Android.Widget;
using NORVEVIA.ObservationApi.Client.Core.Logging;

namespace NORVEVIA.ObservationApi.Client.UI.Droid.Activities.Observation
{
	/// <summary>
	/// ViewPager that takes over child focus and ignores repeated or restored calls to
	/// SetCurrentItem.
	/// </summary>
	public class ObservationViewPager : Android.Support.V4.View.ViewPager
	{
		static readonly ILogger Log = LogManager.GetCurrentClassLogger();

		protected ObservationViewPager(IntPtr javaReference, JniHandleOwnership transfer)
			: base(javaReference, transfer)
		{
		}

		public ObservationViewPager(Context context)
			: base(context)
		{
		}

		public ObservationViewPager(Context context, IAttributeSet attrs)
			: base(context, attrs)
		{
		}

		/// <summary>
		/// Deliberately left empty; focus changes only go through RequestManualChildFocus.
		/// </summary>
		public override void RequestChildFocus(View child, View focused)
		{
			// do not try to verify weird scroll behavior when field in editext is selected
		}

		public PropertyViewPagerAdapter PropertyViewPagerAdapter
		{
			get
			{
				var adapter = Adapter as PropertyViewPagerAdapter;

				if (adapter == null)
				{
					throw new System.ApplicationException("adapter is not a property view pager adapter");
				}

                return adapter;
			}
		}

		// Android likes to remember the position of the adapter when lifecycle stuff occurs, like screen rotation.
		// But our data is rendered asynchronously so I needed to add some logic in the adpater to react when data arrives.
		// Unfortunately, this triggrt this setCurrentItem(position) which messes up the logci I added in the adapter
		// This method is called before the Android logic and can inform us we lost the lifecycle.
		// For example, look at how the screen rotates:
		// First time onViewCreatedSetCurrent is called we go to position 0
		// Second time onViewCreatedSetCurrent is called Android does restore position 2
		// I had to brute force this a bit, not entirely sure of all sideeffects.
		// Setting both _forceIndex and _index to -1 allows for a restore to any position again if needed, for example in a orientation change.
		int _forceIndex = -1;
		int _index = -1;
		/// <summary>
		/// Call this when state is saved; the next SetCurrentItem then goes to this position
		/// whatever index is asked for.
		/// </summary>
		public void SetSaveInstanceState()
		{
			_forceIndex = CurrentItem;
		}

		/// <summary>
		/// A forced index is used once and also resets _index, so the restored position can never
		/// be skipped as a repeat.
		/// </summary>
		public override void SetCurrentItem(int item, bool smoothScroll)
		{
			Log.Debug(m => m("SetCurrentItem (item: {0}, smooth: {1})", item, smoothScroll ));

			if (_forceIndex != -1)
			{
				item = _forceIndex;
				_index = -1;
				_forceIndex = -1;
			}

			// Asking again for the page that is already current does nothing, so the adapter logic
			// is not triggered a second time.
			if (item == _index && item == CurrentItem)
			{
                Log.Debug(m => m("SetCurrentItem - skip"));
				return;
			}

			base.SetCurrentItem(item, smoothScroll);

            _index = item;
		}

		View _prevFocusedView = null;

		public EditText FocusedEditText => _prevFocusedView as EditText;

		/// <summary>
		/// Clears focus on the previously focused view before handing the new one to the base
		/// class. Asking again for the view that already has focus does nothing.
		/// </summary>
		public void RequestManualChildFocus(View child, View focused)
		{
			// All requests from children are managed by us. Leave the animation part up to the base class.
			if (_prevFocusedView != focused)
			{
				if (_prevFocusedView != null)
				{
					_prevFocusedView.ClearFocus();
				}
				_prevFocusedView = focused;
				base.RequestChildFocus(child, focused);
			}
		}

		/// <summary>
		/// Returns true whenever the focused view was an EditText, since hiding the keyboard is
		/// then requested, even if it was not actually visible.
		/// </summary>
		public bool UnfocusFocusedView()
		{
			bool keyboardWasShown = false;

			var editText = _prevFocusedView as EditText;
			if (editText != null)
			{
				var inputManager = (InputMethodManager)Context.GetSystemService(Android.Content.Context.InputMethodService);
				inputManager.HideSoftInputFromWindow(editText.WindowToken, HideSoftInputFlags.None);
				keyboardWasShown = true;
			}

			if (_prevFocusedView != null)
			{
				_prevFocusedView.ClearFocus();
			}

			_prevFocusedView = null;

			return keyboardWasShown;
		}
	}
}
