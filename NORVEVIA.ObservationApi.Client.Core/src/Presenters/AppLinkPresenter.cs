/*
 * Handles a settings link: it reads the backend address, key and display name from the link's
 * query string, validates the address, and then either saves at once, reports an unchanged setup
 * or warns before a change. The parsed values are kept in fields and exposed as properties, and
 * the success message built later still reads the stored name. The data-wiping path makes a backup
 * before it deletes the database file and the photo directory, and only then saves through the
 * view.
 */
using System;
using NORVEVIA.ObservationApi.Client.Core.Interfaces.Presenters;
using NORVEVIA.ObservationApi.Client.Core.Interfaces.Views;
using NORVEVIA.ObservationApi.Client.Core.Logging;
using System.Web;

namespace NORVEVIA.ObservationApi.Client.Core.Presenters
{
	public class AppLinkPresenter : PresenterBase, IAppLinkPresenter
	{
		private static readonly ILogger Log = LogManager.GetCurrentClassLogger();
		private string _url;
		private string _apiKey;
		private string _name;

		public string Url => _url;

		public string ApiKey => _apiKey;

		public string Name => _name;

		public AppLinkPresenter(string contextId) : base(contextId)
		{
		}

		public void OnApplinkReceived(IAppLinkView view, string applink)
		{
			// new Uri throws when the link is not an absolute URI, and a query parameter that is
			// missing leaves its field null.
			var uri = new Uri(applink);
			_url = HttpUtility.ParseQueryString(uri.Query).Get("url");
			_apiKey = HttpUtility.ParseQueryString(uri.Query).Get("key");
			_name = HttpUtility.ParseQueryString(uri.Query).Get("name");

			// The three fields are already overwritten here, so an invalid link still replaces the
			// values parsed from an earlier link.
			if (!IsValidBackendUri(view, _url)) return;

			var apikey = ObservationApiContext.Settings.ApiKey;
			var backendUri = ObservationApiContext.Settings.BackendUri;

			// With no backend stored yet, the settings are saved with no confirmation step. A pair
			// of key and address that both match the stored ones only shows a notice, and any
			// other difference shows the warning and saves nothing.
			if (string.IsNullOrEmpty(backendUri))
			{
				SaveNewAppLinkSettings(view);
			}
			else if (apikey == _apiKey && backendUri == _url)
			{
				var message = "You already configured this app with the same settings";
				if(!string.IsNullOrEmpty(_name)) { 
					message = $"{message} for '{_name}'";
				}
				view.ShowAlreadyConfiguredDialog(message);
			}
			else
			{
				var message = "You are about to change the endpoint address. Please, synchronize the data before changing the ‘Endpoint address’";
				if (!string.IsNullOrEmpty(_name))
				{
					message = $"You are about to change the endpoint address for '{_name}'. Please, synchronize the data before changing the ‘Endpoint address’";
				}
				view.ShowWarningDialog(message);
			}
		}

		private void SaveNewAppLinkSettings(IAppLinkView view)
		{
			view.SaveNewSettings();
			string message = "Successfully configured";
			if (!string.IsNullOrEmpty(_name))
			{
				message = $"{message} for '{_name}'";
			}
			view.ShowSuccessDialog(message);
		}
		/// <summary>
		/// Returns false and shows the error dialog only when the validator throws
		/// ApplicationException; any other exception type reaches the caller.
		/// </summary>
		public bool IsValidBackendUri(IAppLinkView view, string uriString)
		{
			try
			{
				UriValidator.Validate(uriString);
			}
			catch (ApplicationException e)
			{
				Log.Error(m => m("Invalid applink backend uri {0} - {1}", uriString, e.Message));
				view.ShowInvalidUriError("Invalid settings URL. Please ask for a new settings URL and try again.");
				return false;
			}
			return true;
		}

		public void RemoveAllDataAndSaveNewSettings(IAppLinkView view)
		{
			// The backup is made before anything is deleted so the data can still be recovered
			// afterwards; an existing database that could not be backed up is not deleted.
			if (!ObservationApiContext.BackupDatabase() && System.IO.File.Exists(ObservationApiContext.DatabasePath))
			{
				view.ShowError("The database could not be backed up. Please try again later");
				return;
			}
			// If the backup failed but no database file exists, the check above still lets the
			// wipe go ahead. A failure while deleting is logged and shown, then rethrown so the
			// caller also sees it.
			try
			{
				ObservationApiContext.FileSystem.DeleteFile(ObservationApiContext.DatabasePath);
				ObservationApiContext.FileSystem.DeleteDirectoryRecursive(ObservationApiContext.Settings.PhotoDirectory);
				SaveNewAppLinkSettings(view);
			}
			catch (Exception e)
			{
				Log.Error(m => m("The database could not be deleted"), e);
				view.ShowError("The database could not be deleted. Please try again later");
				throw;
			}
		}

		/// <summary>
		/// The app directories are created before the database upgrade runs.
		/// </summary>
		public void BeforeStartLogin()
		{
			ObservationApiContext.EnsureAllAppDirectoriesExist();
			ObservationApiContext.UpgradeDatabase();
		}
	}
}
