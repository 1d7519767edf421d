using Android.Views;
using NORVEVIA.ObservationApi.Client.Core.Droid;
using NORVEVIA.ObservationApi.Client.Core.Interfaces.Presenters;

namespace NORVEVIA.ObservationApi.Client.UI.Droid.Helpers
{
    /// <summary>
    /// The options menu of the observation screen and of the overview grid. The item ids are the
    /// ones both activities' OnOptionsItemSelected handle.
    /// </summary>
    public static class ObservationMenuBuilder
    {
        public const int MenuItemShowItemInfo = 2454;
        public const int MenuItemAddSubitem = 2455;
        public const int MenuItemEditSubitem = 2456;
        public const int MenuItemDeleteSubitem = 2457;
        public const int MenuItemOverview = 2458;
        public const int MenuItemRefine = 2459;
        public const int MenuItemSelectBluetoothDevice = 2460;
        public const int MenuItemConnectLastBluetoothDevice = 2461;
        public const int MenuItemScanBarcode = 2462;

        /// <summary>
        /// Subitem entries appear only when the sheet supports subitems; the overview and refine
        /// entries only on the observation screen; the connect entry only when the last device is
        /// still paired.
        /// </summary>
        public static void CreateObservationMenu(bool isOverview, IMenu menu, IObservationPresenterBase presenter)
        {
            var order = 0;

            menu.Add(0, MenuItemShowItemInfo, order++, presenter.GetShowItemInfoMenuTitle())
                .SetEnabled(presenter.IsShowItemInfoEnabled);

            if (presenter.IsSubitemsSupported)
            {
                menu.Add(0, MenuItemAddSubitem, order++, presenter.GetAddSubitemMenuTitle())
                    .SetEnabled(presenter.IsAddSubitemEnabled);
                menu.Add(0, MenuItemEditSubitem, order++, presenter.GetEditSubitemMenuTitle())
                    .SetEnabled(presenter.IsEditSubitemEnabled);
                menu.Add(0, MenuItemDeleteSubitem, order++, presenter.GetDeleteSubitemMenuTitle())
                    .SetEnabled(presenter.IsDeleteSubitemEnabled);
            }

            if (!isOverview)
            {
                menu.Add(0, MenuItemOverview, order++, "Overview");
                menu.Add(0, MenuItemRefine, order++, "Refine");
            }

            menu.Add(0, MenuItemSelectBluetoothDevice, order++, presenter.OpenBluetoothDeviceSelectorMenuItemText);

            if (presenter.ShowConnectMenuItem)
            {
                var lastDevice = BluetoothHelper.FindBluetoothDevice(presenter.SelectedBluetoothScannerMacAddress);
                if (lastDevice != null)
                {
                    menu.Add(0, MenuItemConnectLastBluetoothDevice, order++, presenter.GetConnectLastDeviceMenuItemText(lastDevice.Name));
                }
            }

            menu.Add(0, MenuItemScanBarcode, order, "Scan barcode");
        }
    }
}
