/*
 * Drives the login screen. OnResume resets the logging user and fills the view from stored
 * settings, and the text-change handlers enable the login button only when both fields have
 * content. LoginButtonClick signs in through the synchronization service. On success it ensures
 * the default items container, saves the remember-username choice, prepares the
 * connection-dependent directory and navigates. On failure it shows the service's error.
 */
using NORVEVIA.ObservationApi.Client.Core.Database;
using NORVEVIA.ObservationApi.Client.Core.Interfaces.Presenters;
using NORVEVIA.ObservationApi.Client.Core.Interfaces.Views;
using NORVEVIA.ObservationApi.Client.Core.Logging;
using NORVEVIA.ObservationApi.Client.Core.Models;
using System.Threading;

namespace NORVEVIA.ObservationApi.Client.Core.Presenters
{
	public class LoginPresenter : PresenterBase, ILoginPresenter
	{
		private static readonly ILogger Log = LogManager.GetCurrentClassLogger();
		/// <summary>
		/// This is 0 when idle and 1 while a sign-in is running. It is only changed through
		/// Interlocked, so overlapping clicks see a consistent value.
		/// </summary>
		private int _isLoginButtonClickExecuting;

		public LoginPresenter(string contextId)
			: base(contextId)
		{
		}

		public void OnResume(ILoginView view)
		{
			// Clearing first means log entries written while on the login screen carry no username
			// until a later sign-in sets it again.
			ClearCurrentUser();
			Log.Debug(m => m("OnResume"));
			CheckForConnectionSettings(view);
			CheckForRememberedUsername(view);
			CalculateIsLoginButtonEnabled(view);
		}

		public void OnUsernameChanged(ILoginView view)
		{
			CalculateIsLoginButtonEnabled(view);
		}

		public void OnPasswordChanged(ILoginView view)
		{
			CalculateIsLoginButtonEnabled(view);
		}

		public async void LoginButtonClick(ILoginView view, bool rememberUsername)
		{
			Log.Debug(m => m("[{0}] LoginButtonClick", Thread.CurrentThread.ManagedThreadId));
			// CompareExchange writes 1 only if the flag is 0, and it returns the previous value. A
			// returned 1 means another click is still awaiting sign-in, so this one exits without
			// touching the view.
			if (1 == Interlocked.CompareExchange(ref _isLoginButtonClickExecuting, 1, 0))
			{
				Log.Debug(m => m("[{0}] LoginButtonClick - Prevented Reentrancy", Thread.CurrentThread.ManagedThreadId));
				return;
			}
			try
			{
				Log.Debug(m => m("[{0}] LoginButtonClick - Entered", Thread.CurrentThread.ManagedThreadId));
				view.ClearErrorMessage();

				using (view.ShowSigningInDialog())
				{
					Log.Debug(m => m("[{0}] LoginButtonClick - signing in with sync service", Thread.CurrentThread.ManagedThreadId));

					var result = await ObservationApiContext.SynchronizationService.Signin(view.Username, view.Password);
					// A non-null user counts as signed in even when FailedOnline is set. In that
					// case the error is shown as a temporary message and login continues.
					if (result.User != null)
					{
						using (var db = ObservationApiContext.DbContextFactory.Create())
						{
							db.EnsureDefaultItemsContainerExists(result.User.UserId);
						}

						ObservationApiContext.Settings.RememberUsername = rememberUsername;
						if (rememberUsername)
						{
							// Stores the username returned by the service, not the text typed into
							// the view.
							ObservationApiContext.Settings.LastUsedUsername = result.User.Username;
						}
						else
						{
							ObservationApiContext.Settings.LastUsedUsername = "";
						}


						ObservationApiContext.GenerateConnectionDependentDirectory();

						if (result.FailedOnline)
						{
							view.DisplayTemporaryMessage(result.ErrorMessage);
						}

						HandleSuccessfulLogin(view, result.User);
					}
					else
					{
						view.DisplayUnableToSignInMessage(result.ErrorMessage);
					}
				}
			}
			finally
			{
				Log.Debug(m => m("[{0}] LoginButtonClick - Exit", Thread.CurrentThread.ManagedThreadId));
				// This runs after success, failure or an exception, so the button works again
				// after any outcome.
				Interlocked.Exchange(ref _isLoginButtonClickExecuting, 0);
			}
		}

		protected virtual void HandleSuccessfulLogin(ILoginView view, User user)
		{
			Log.Info(m => m("Signin successful."));
			SetCurrentUser(user);
			view.Password = string.Empty;

			view.NavigateToSheetOverview(user.UserId);
		}

		private static void SetCurrentUser(User user)
		{
			LogManager.CurrentUser = user.Username;
		}

		private static void ClearCurrentUser()
		{
			LogManager.CurrentUser = null;
		}

		public void ConfigurationButtonClick(ILoginView view)
		{
			view.NavigateToConfigurationScreen();
		}

		private void CalculateIsLoginButtonEnabled(ILoginView view)
		{
			// Whitespace-only input counts as empty. For example, username "  " with any password
			// keeps the button disabled.
			var shouldEnabledLoginButton = !string.IsNullOrWhiteSpace(view.Username) && !string.IsNullOrWhiteSpace(view.Password);
			view.IsLoginButtonEnabled = shouldEnabledLoginButton;
		}

		private void CheckForConnectionSettings(ILoginView view)
		{
			var connectionSettingsFound = !string.IsNullOrEmpty(ObservationApiContext.Settings.BackendUri);
			view.SetConnectionSettingsLoaded(connectionSettingsFound,"No connection settings loaded.\nPlease open your settings URL to load the connection settings.");
		}

		private void CheckForRememberedUsername(ILoginView view)
		{
			view.SetRememberCheckbox(ObservationApiContext.Settings.RememberUsername);

			var lastUsedUsername = ObservationApiContext.Settings.LastUsedUsername;
			if (!string.IsNullOrEmpty(lastUsedUsername))
			{
				view.SetUsername(lastUsedUsername);
			}
			else
			{
				view.SetUsername("");
			}
		}
	}
}
