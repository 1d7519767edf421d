/*
 * Drives a screen for testing a bluetooth scanner: it connects to the device whose MAC address is
 * saved in settings, passes connect, failure, disconnect and scanned-line events to the view, and
 * builds menu texts from the connection state. The view is held only between OnResume and OnPause,
 * and each event handler checks it for null, so callbacks that arrive while paused are logged but
 * not shown. Pausing also disconnects. ConnectBluetoothDevice works as a toggle: it starts a new
 * connector when none is live and disconnects otherwise.
 */
using System;
using NORVEVIA.ObservationApi.Client.Core.Bluetooth;
using NORVEVIA.ObservationApi.Client.Core.Interfaces.Bluetooth;
using NORVEVIA.ObservationApi.Client.Core.Interfaces.Presenters;
using NORVEVIA.ObservationApi.Client.Core.Interfaces.Views;
using NORVEVIA.ObservationApi.Client.Core.Logging;

namespace NORVEVIA.ObservationApi.Client.Core.Presenters
{
	public class BluetoothDeviceTestPresenter : PresenterBase, IBluetoothDeviceTestPresenter
	{
		private static readonly ILogger Log = LogManager.GetCurrentClassLogger();
		private IBluetoothDeviceTestView _activeBluetoothDeviceTestView;
		private IBluetoothDeviceConnector _connector;

		/// <summary>
		/// Read from settings on each access, so a device chosen elsewhere is picked up without
		/// refreshing this presenter.
		/// </summary>
		public string SelectedBluetoothScannerMacAddress => ObservationApiContext.Settings.SelectedBluetoothScannerMacAddress;

		/// <summary>
		/// A connector that is still connecting counts as not connected here, so the item shows
		/// whenever an address is saved and no connection is established.
		/// </summary>
		public bool ShowConnectMenuItem
		{
			get
			{
				if (_connector == null || !_connector.IsConnected)
				{
					if (!string.IsNullOrEmpty(SelectedBluetoothScannerMacAddress))
					{
						return true;
					}
				}
				return false;
			}
		}

		public string OpenBluetoothDeviceSelectorMenuItemText
		{
			get
			{
				if (_connector != null && _connector.ConnectedDevice != null)
				{
					return $"Connected with '{_connector.ConnectedDevice.BluetoothName}'";
				}
				return "Select bluetooth device";
			}
		}

		public string GetConnectLastDeviceMenuItemText(string deviceName)
		{
			return $"Connect '{deviceName}'";
		}

		public IBluetoothDeviceTestView ActiveBluetoothDeviceTestView => _activeBluetoothDeviceTestView;

		public BluetoothDeviceTestPresenter(string contextId) : base(contextId)
		{
		}

		public void OnResume(IBluetoothDeviceTestView view)
		{
			_activeBluetoothDeviceTestView = view;
			// The status text is reset on every resume, because pausing has already disconnected
			// any device.
			ActiveBluetoothDeviceTestView.SetConnectionStatusTextToConnect();
		}
		public void OnPause(IBluetoothDeviceTestView view)
		{
			_activeBluetoothDeviceTestView = null;
			DisconnectBluetoothScanner();
		}

		public void DisconnectBluetoothScanner()
		{
			// The connector is dropped only while it is connected or connecting. An idle connector
			// stays referenced, so the menu properties and GetConnectedBluetoothDevice keep
			// reading it.
			if (_connector != null)
			{
				if (_connector.IsConnected || _connector.IsConnecting)
				{
					_connector.DisconnectDevice(); 
					_connector = null;
				}
			}
		}
		/// <summary>
		/// With no saved address, the view gets an error and its status text is reset, undoing the
		/// connecting state that ConnectBluetoothDevice set just before.
		/// </summary>
		private void ConnectBluetoothScanner()
		{
			if (string.IsNullOrEmpty(SelectedBluetoothScannerMacAddress))
			{
				if (ActiveBluetoothDeviceTestView != null)
				{
					ActiveBluetoothDeviceTestView.ShowBluetoothErrorMessage("Please select a bluetooth device first");
					ActiveBluetoothDeviceTestView.SetConnectionStatusTextToConnect();
				}
			}
			else
			{
				DisconnectBluetoothScanner();
				_connector = ObservationApiContext.CreateBluetoothDeviceConnector();
				// Handlers are attached before ConnectDevice, so events raised during the connect
				// attempt reach this presenter.
				_connector.Connected += ConnectorOnConnected;
				_connector.ConnectFailed += ConnectorOnConnectFailed;
				_connector.Disconnected += ConnectorOnDisconnected;
				_connector.LineReceived += ConnectorOnLineReceived;
				// An exception from ConnectDevice is only logged and is not passed to the view.
				try
				{
					_connector.ConnectDevice(SelectedBluetoothScannerMacAddress,
						ObservationApiContext.Settings.BluetoothEndOfLineIndicatorAscii);
				}
				catch (Exception exception)
				{
					Log.Warn(m => m("BluetoothException during connect device with mac address {0}", SelectedBluetoothScannerMacAddress), exception);
				}
			}
		}

		public void ConnectBluetoothDevice(IBluetoothDeviceTestView view)
		{
			// A connector that is still connecting counts as live, so a second tap cancels the
			// attempt instead of starting another one.
			if (_connector == null || !(_connector.IsConnected || _connector.IsConnecting))
			{
				view.SetConnectButtonToConnecting();
				ConnectBluetoothScanner();
			}
			else
			{
				DisconnectBluetoothScanner();
			}
		}

		private void ConnectorOnLineReceived(ObservationBluetoothDevice observationBluetoothDevice, string scannedValue)
		{
			Log.Info(m => m("BluetoothDeviceTest - Line received from {0}({1}): {2}", observationBluetoothDevice.BluetoothName,
				observationBluetoothDevice.MacAddress, scannedValue));
			if (ActiveBluetoothDeviceTestView != null)
			{
				ActiveBluetoothDeviceTestView.OnScanValueReceived(observationBluetoothDevice, scannedValue);
			}
		}

		/// <summary>
		/// The exception argument can be null; it only decides whether a warning with the exception
		/// or an info entry is logged.
		/// </summary>
		private void ConnectorOnDisconnected(ObservationBluetoothDevice observationBluetoothDevice, string reason, BluetoothException exception)
		{
			if (exception != null)
			{
				Log.Warn(m => m("BluetoothDeviceTest - Device {0}({1}) disconnected with reason {2} and exception", observationBluetoothDevice.BluetoothName,
					observationBluetoothDevice.MacAddress, reason), exception);
			}
			else
			{
				Log.Info(m => m("BluetoothDeviceTest - Device {0}({1}) disconnected with reason {2} ", observationBluetoothDevice.BluetoothName,
					observationBluetoothDevice.MacAddress, reason));
			}
			if (ActiveBluetoothDeviceTestView != null)
			{
				ActiveBluetoothDeviceTestView.ShowBluetoothErrorMessage($"Device '{observationBluetoothDevice.BluetoothName}' disconnected. Reason: {reason}");
				ActiveBluetoothDeviceTestView.OnDeviceDisconnected(observationBluetoothDevice);
			}
		}

		private void ConnectorOnConnectFailed(ObservationBluetoothDevice observationBluetoothDevice, BluetoothException bluetoothException)
		{
			Log.Warn(m => m("BluetoothDeviceTest - Connecting with device '{0}({1})' failed. Reason: {2}", observationBluetoothDevice.BluetoothName,
				observationBluetoothDevice.MacAddress, bluetoothException.Message));
			if (ActiveBluetoothDeviceTestView != null)
			{
				ActiveBluetoothDeviceTestView.ShowBluetoothErrorMessage($"Connecting with device '{observationBluetoothDevice.BluetoothName}' failed. Reason: {bluetoothException.Message}");
				ActiveBluetoothDeviceTestView.OnDeviceConnectFailed(observationBluetoothDevice);
			}
		}

		private void ConnectorOnConnected(ObservationBluetoothDevice observationBluetoothDevice)
		{
			Log.Info(m => m("BluetoothDeviceTest - Device {0}({1}) connected succesfully ", observationBluetoothDevice.BluetoothName,
				observationBluetoothDevice.MacAddress));
			if (ActiveBluetoothDeviceTestView != null)
			{
				ActiveBluetoothDeviceTestView.OnDeviceConnected(observationBluetoothDevice);
			}
		}

		public void OpenBluetoothDeviceSelectorDialog(IHasBluetoothDeviceSelectorOptionView bluetoothDeviceSelectorView)
		{
			bluetoothDeviceSelectorView.OpenBluetoothDeviceSelectorDialog();
		}

		/// <summary>
		/// Returns null when there is no connector, and otherwise whatever the connector reports,
		/// which can also be null.
		/// </summary>
		public ObservationBluetoothDevice GetConnectedBluetoothDevice()
		{
			if (_connector != null)
			{
				return _connector.ConnectedDevice;
			}
			return null;
		}
	}
}
