/*
 * Drives the sheet list screen. On resume it loads the user's sheets, their observation rounds and
 * a per-sheet local-change flag into cached fields, then hands the sheets to the view. A
 * synchronization run checks connectivity and starts a background task. That task pings the
 * backend, calls the service's Synchronize and then UpdateLocalData, and reports failures through
 * view dialogs. A continuation reloads the sheets and releases the dialog, the cancellation source
 * and the task field however the run ends. Pausing cancels and waits for the run, then empties the
 * cached state, which the display helpers read.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using NORVEVIA.ObservationApi.Client.Core.Communication;
using NORVEVIA.ObservationApi.Client.Core.Database;
using NORVEVIA.ObservationApi.Client.Core.Interfaces;
using NORVEVIA.ObservationApi.Client.Core.Interfaces.Presenters;
using NORVEVIA.ObservationApi.Client.Core.Interfaces.Views;
using NORVEVIA.ObservationApi.Client.Core.Logging;
using NORVEVIA.ObservationApi.Client.Core.Models;
using NORVEVIA.ObservationApi.Client.Core.TipsModels;
using Norvevia.LogManager.DataTransferObjects;

namespace NORVEVIA.ObservationApi.Client.Core.Presenters
{
    public class SheetOverviewPresenter : PresenterBase, ISheetOverviewPresenter
    {
        /// <summary>
        /// Title and button caption shared by every error dialog this presenter shows.
        /// </summary>
        private const string ErrorDialogTitle = "Synchronization";
        private const string ErrorDialogButtonCaption = "OK";

        private const string MessageSomethingWentWrong =
            "Something went wrong during synchronization. Please try again later.";

        private const string MessageUnauthorized =
            "Username/password no longer valid. Please sign in again (online) to synchronize. You will be redirected to the login screen.";

        private const string MessageOffline =
            "Your internet connection appears to be offline. Please make sure your connection is available and try again.";

        private const string MessageTimeout =
            "A connection timeout occured while downloading the data. Try increasing the 'Connection timeout' value in the 'Settings' screen.";

        /// <summary>
        /// Set on resume and cleared on destroy; the menu callbacks and the background handler
        /// reach the view through it.
        /// </summary>
        private ISheetOverviewView _activeSheetOverviewView;
        private ISynchronisationDialog _synchronisationDialog;
        /// <summary>
        /// Holds the task returned by ContinueWith, not the run itself, so waiting on it also waits
        /// for the cleanup. It does not surface the run's exception, because the continuation never
        /// reads the antecedent's result.
        /// </summary>
        private Task _synchronizeTask;
        /// <summary>
        /// Created fresh for each run, and disposed and set to null by the continuation;
        /// CancelSynchronization relies on the null check.
        /// </summary>
        private CancellationTokenSource _cancellationToken;
        /// <summary>
        /// Starts empty rather than null, so Sheets and CreateMenu work before the first resume.
        /// </summary>
        private Sheet[] _sheets = new Sheet[0];
        /// <summary>
        /// Written by InitializeSheets, which also runs on the continuation's thread-pool thread,
        /// while the display helpers read it from the caller's thread.
        /// </summary>
        private readonly IDictionary<string, bool> _sheetIsChangedMap = new ConcurrentDictionary<string, bool>();
        private ObservationRound[] _observationRounds = new ObservationRound[0];
        private static readonly ILogger Log = LogManager.GetCurrentClassLogger();

        protected ISheetOverviewView ActiveSheetOverviewView
        {
            get { return _activeSheetOverviewView; }
            set { _activeSheetOverviewView = value; }
        }

        public SheetOverviewPresenter(string contextId)
            : base(contextId)
        {
            Log.Debug(m => m("SheetOverviewPresenter"));           
        }

        /// <summary>
        /// The view is stored before loading so that menu callbacks built afterwards can reach it.
        /// </summary>
        public void OnResume(ISheetOverviewView view)
        {
            Log.Debug(m => m("OnResume"));
            
            ActiveSheetOverviewView = view;
            InitializeSheets(view);
            User user;
            // Each database operation opens its own context and disposes it at the end of the
            // using block.
            using (var db = ObservationApiContext.DbContextFactory.Create())
            {
                user = db.GetUser(view.UserId);
            }
            view.SetUsernameInSubtitle(user);
            // The flag is set even when the tips collection is empty, so the check happens only
            // once per settings lifetime.
            if (!ObservationApiContext.Settings.HasShownTips)
            {
                if (TipsLoader.GetTipsCollection().Tips.Count > 0)
                {
                    view.ShowTipsView();
                }
                ObservationApiContext.Settings.HasShownTips = true;
            }                         
        }

        /// <summary>
        /// Synchronize validates the stored view rather than its argument, so it throws if OnResume
        /// never ran or OnDestroy has already cleared the view.
        /// </summary>
        private void EnsureActiveSheetOverviewViewIsNotNull()
        {
            if (ActiveSheetOverviewView == null)
            {
                throw new ApplicationException("active view is not set");
            }
        }

        public void Synchronize(ISheetOverviewView view)
        {
            EnsureActiveSheetOverviewViewIsNotNull();
            Log.Debug(m => m("Synchronize"));
            ExecuteSynchronisation(view);
        }

        public string SynchronizeMenuOptionText
        {
            get { return "Synchronize"; }
        }

        /// <summary>
        /// For example, "Sheet A" with local changes becomes "Sheet A *", and stays "Sheet A"
        /// without them.
        /// </summary>
        public virtual string GetSheetDisplayName(Sheet sheet)
        {
            var hasLocalChanges = IsSheetWithLocalChanges(sheet.SheetId);
            return string.Format("{0}{1}", 
                sheet.DisplayName,
                hasLocalChanges ? " *" : string.Empty);
        }

        /// <summary>
        /// A sheet with no entry in the map counts as unchanged: never loaded, or cleared by
        /// OnPause.
        /// </summary>
        public bool IsSheetWithLocalChanges(string sheetId)
        {
            bool withLocalChanges;
            if (!_sheetIsChangedMap.TryGetValue(sheetId, out withLocalChanges))
            {
                withLocalChanges = false;
            }
            return withLocalChanges;
        }

        public virtual string GetSheetDescription(Sheet sheet)
        {
            if (_observationRounds == null)
            {
                throw new ApplicationException("observation rounds not set");
            }
            // SingleOrDefault throws if two rounds share the id. A missing round returns an empty
            // string, which also drops the sheet's own description.
            var observationRound = _observationRounds.SingleOrDefault(x => x.ObservationRoundId == sheet.ObservationRoundId);
            if (observationRound == null)
            {
                Log.Warn(m => m("observation round '{0}' not found", sheet.ObservationRoundId));
                return string.Empty;
            }

            var observationRoundDisplayString = GetObservationRoundDisplayString(observationRound);
            
            // Empty parts are skipped: round text "R" and description "D" give "R | D", and an
            // empty round text gives just "D".
            return string.Join(" | ", new [] { observationRoundDisplayString, sheet.Description }.Where(x => !string.IsNullOrEmpty(x)));
        }

        /// <summary>
        /// Both ends are converted to local time before their dates are compared, so two instants
        /// on the same local day collapse to one date. Otherwise the result is "start...end", with
        /// a missing side left blank; for example, only an end date gives "...end".
        /// </summary>
        protected virtual string GetObservationRoundDisplayString(ObservationRound observationRound)
        {
            var startDateTime = GetLocalDateTime(observationRound.StartDateTime);
            var endDateTime = GetLocalDateTime(observationRound.EndDateTime);
            if (!startDateTime.HasValue && !endDateTime.HasValue)
            {
                return string.Empty;
            }

            if (startDateTime.HasValue && endDateTime.HasValue)
            {
                if (startDateTime.Value.Date == endDateTime.Value.Date)
                {
                    return startDateTime.Value.ToShortDateString();
                }
            }

            var start = startDateTime.HasValue ? startDateTime.Value.ToShortDateString() : string.Empty;
            var end = endDateTime.HasValue ? endDateTime.Value.ToShortDateString() : string.Empty;
            return string.Format("{0}...{1}", start, end);
        }

        private static DateTime? GetLocalDateTime(DateTime? dt)
        {
            if (!dt.HasValue)
            {
                return null;
            }
            // ToLocalTime leaves a Local value unchanged and treats an Unspecified value as UTC.
            return dt.Value.ToLocalTime();
        }

        public virtual string GetSheetSynchronisationState(Sheet sheet)
        {
            // Produces the enum member's name in upper case.
            return Convert.ToString(sheet.SynchronisationState).ToUpper();
        }

        public string GetUserDisplayName(User user)
        {
            return user.Username;
        }

        public void ResetSheetSynchronizationStates()
        {
            using (var db = ObservationApiContext.DbContextFactory.Create())
            {
                db.ResetSheetSynchronizationStates();                
            }
        }

        public void ChangeSheetSynchronizationState(string sheetId, SheetSynchronisationState selectedSynchronisationState)
        {
            using (var db = ObservationApiContext.DbContextFactory.Create())
            {
                db.UpdateSheetSynchronisationState(sheetId, selectedSynchronisationState);
            }
        }

        /// <summary>
        /// Cancelling before waiting makes a running run stop early instead of running to the end.
        /// Wait blocks the caller until the continuation has reloaded and cleaned up. The fields
        /// are cleared only after that, so the reload the continuation just did cannot refill them.
        /// </summary>
        public void OnPause(ISheetOverviewView view)
        {
            Log.Debug(m => m("OnPause"));

            CancelRunningSynchronisationProcess();
            WaitOnSynchronisationTaskCompletion();
            _sheets = new Sheet[0];
            _observationRounds = new ObservationRound[0];
            _sheetIsChangedMap.Clear();
        }
        /// <summary>
        /// Only drops the view reference; a run that is in progress is neither cancelled nor
        /// awaited here.
        /// </summary>
        public void OnDestroy(ISheetOverviewView view)
        {
            ActiveSheetOverviewView = null;
        }

        public void OnDidEnterBackground()
        {
            // Without an active view (before resume or after destroy), entering the background
            // does nothing.
            if (ActiveSheetOverviewView != null)
            {
                Log.Info(m => m("SheetOverviewPresenter - OnDidEnterBackground"));
                OnPause(ActiveSheetOverviewView);
            }
        }

        private void CancelRunningSynchronisationProcess()
        {
            // Null-conditional, because no run may have started, or the continuation may already
            // have released the source.
            _cancellationToken?.Cancel();
        }

        private void WaitOnSynchronisationTaskCompletion()
        {
            _synchronizeTask?.Wait();
        }
        
        private void ExecuteSynchronisation(ISheetOverviewView view)
        {
            if (!ObservationApiContext.Settings.IsOnline)
            {
                view.ShowUnableToSynchronize("Unable to synchronize, no connection available.");
                return;
            }
            
            // A non-null, unfinished task means a run is still going; the continuation resets it
            // to null when the run ends, however it ends, which may be before it is assigned.
            if (_synchronizeTask != null && !_synchronizeTask.IsCompleted)
            {
                view.ShowUnableToSynchronize("Unable to synchronize, Synchronization process still running. Please wait for it to finish");
                Log.Warn(m => m("ExecuteSynchronisation - User attempted to start synchronization while _synchronizeTask still exists"));
                return;
            }

            try
            {
                ObservationApiContext.SynchronizationService.CheckServiceInformationVersion();
            }
            catch (Exception e)
            {
                view.ShowUnableToSynchronize(e.Message);
            }
            
            // The dialog receives CancelSynchronization as its cancel callback, and that callback
            // needs this source to exist before the dialog is created.
            _cancellationToken = new CancellationTokenSource();
            _synchronisationDialog = view.CreateSynchronisationDialog("Synchronizing, please wait...",
                "Initializing synchronisation...",
                CancelSynchronization);

            // The same session id is passed to both Synchronize and UpdateLocalData within one
            // run.
            var sessionId = Guid.NewGuid().ToString();
            // The body runs on a thread-pool thread, so every view call inside it happens off the
            // thread that called Synchronize.
            _synchronizeTask = Task.Run(async () =>
            {
                // Unauthorized is checked before IsAlive. Either early return still lets the
                // continuation reload the sheets and clean up.
                var isAliveResult = await ObservationApiContext.SynchronizationService.CheckIfBackendIsAlive();
                if (isAliveResult.Unauthorized)
                {
                    view.ShowErrorDialog(ErrorDialogTitle, "Invalid app link.\nPlease request a new app link", ErrorDialogButtonCaption, null);
                    return;
                }

                if (isAliveResult.IsAlive == false)
                {
                    view.ShowErrorDialog(ErrorDialogTitle, "Unable to connect to backend.\nMake sure you are connected to the internet.", ErrorDialogButtonCaption, null);
                    return;
                }

                var photoErrorMessage = ""; 
                try
                {
                    // A failure is reported through the view and then rethrown, which faults the
                    // run; the continuation still runs afterwards.
                    photoErrorMessage = await ObservationApiContext.SynchronizationService.Synchronize(_synchronisationDialog, view.UserId, sessionId, _cancellationToken.Token);
                }
                catch(Exception ex)
                {
                    HandleSynchronisationException(view, "unable to synchronize", ex);
                    throw;
                }
                // Cancelling after Synchronize skips UpdateLocalData and the photo message.
                if (_cancellationToken.IsCancellationRequested)
                {
                    return;
                }

                try
                {
                    await ObservationApiContext.SynchronizationService.UpdateLocalData(_synchronisationDialog, view.UserId, sessionId, _cancellationToken.Token);
                }
                catch (OperationCanceledException)
                {
                    Log.Debug(m => m("Updating local data cancelled."));
                }
                catch (AggregateException ex)
                {
                    // Counts as a timeout only when every flattened inner exception is the timeout
                    // type. In that case only the timeout dialog is shown, nothing is rethrown,
                    // and the photo message still follows. Any mix of exception types goes through
                    // the generic handler and is rethrown.
                    var isTimeoutException = ex.Flatten()
                        .InnerExceptions.ToArray()
                        .All(e => e is SynchronisationServiceTimoutException);
                    if (isTimeoutException)
                    {
                        view.ShowErrorDialog(ErrorDialogTitle, MessageTimeout, ErrorDialogButtonCaption, null);
                    }
                    else
                    {
                        HandleSynchronisationException(view, "unable to update local data", ex.Flatten());
                        throw;
                    }
                }
                catch (Exception ex)
                {
                    HandleSynchronisationException(view, "unable to update local data", ex);
                    throw;
                }
                if (string.IsNullOrEmpty(photoErrorMessage) == false)
                {
                    view.ShowErrorDialog("Photo error", photoErrorMessage, ErrorDialogButtonCaption, null);
                }
            }).ContinueWith(result =>
            {
                // Refreshes the cached sheets and local-change flags so the list reflects the data
                // the run just synchronized.
                InitializeSheets(view);
                _synchronisationDialog.Dispose();
                _synchronisationDialog = null;
                
                _cancellationToken.Dispose();
                _cancellationToken = null;
                
                _synchronizeTask = null;
            });
        }

        /// <summary>
        /// Looks one level into InnerException, so an UnauthorizedException wrapped once is
        /// recognised; for an AggregateException, that is its first inner exception. The type match
        /// is exact, so subclasses and deeper nesting fall through to the generic dialog. The
        /// online flag is read once and decides between the offline message and the generic one.
        /// </summary>
        private void HandleSynchronisationException(ISheetOverviewView view, string message, Exception e)
        {
            var isOnline = ObservationApiContext.Settings.IsOnline;
            var exceptionToCheck = e;
            if (e.InnerException != null)
            {
                exceptionToCheck = e.InnerException;
            }

            if (exceptionToCheck.GetType() == typeof(UnauthorizedException))
            {
                HandleUnauthorizedException(view, message, e);
                return;
            }

            view.ShowErrorDialog(ErrorDialogTitle,
                !isOnline ? MessageOffline : MessageSomethingWentWrong,
                ErrorDialogButtonCaption,
                null);
           
            Log.Error(m => m("{0}. user is online: {1}", message, isOnline), e);
        }

        /// <summary>
        /// Removes the local user in its own transaction. A failed delete is rolled back and
        /// logged, but the dialog is still shown. Its OK callback returns the view to the login
        /// screen.
        /// </summary>
        private void HandleUnauthorizedException(ISheetOverviewView view, string message, Exception e)
        {
            Log.Info(m => m("{0}. user is no longer authorized: {1}",
                    message,
                    view.UserId),
                e);
            using (var db = ObservationApiContext.DbContextFactory.Create())
            {
                try
                {
                    db.DeleteUser(view.UserId);
                    db.Commit();
                }
                catch (Exception ex)
                {
                    db.Rollback();
                    Log.Error(m => m("Exception while deleting user"), ex);
                }
            }
            view.ShowErrorDialog(ErrorDialogTitle,
                MessageUnauthorized,
                ErrorDialogButtonCaption,
                () => view.BackToLoginScreen());
        }
        
        /// <summary>
        /// Acts only while a run owns a cancellation source; the running service observes the
        /// token, and the dialog switches to its cancelling message.
        /// </summary>
        private void CancelSynchronization()
        {
            if (_cancellationToken != null)
            {
                _cancellationToken.Cancel();
                _synchronisationDialog?.SetCancelRequestedMessage("Cancelling...");
            }
        }

        /// <summary>
        /// These properties return the cached arrays themselves; InitializeSheets and OnPause
        /// replace the arrays rather than change them in place.
        /// </summary>
        public Sheet[] Sheets
        {
            get { return _sheets; }
        }

        public ObservationRound[] ObservationRounds
        {
            get { return _observationRounds; }
        }

        private void InitializeSheets(ISheetOverviewView view)
        {
            using (var db = ObservationApiContext.DbContextFactory.Create())
            {
                // Sheet synchronization states are reset on every load, including the reload after
                // each run.
                db.ResetSheetSynchronizationStates();
                // Sorted case-insensitively through ToLower in the current culture; a sheet whose
                // DisplayName is null would throw here.
                _sheets = db.GetSheetsForUser(view.UserId).ToArray().OrderBy(x => x.DisplayName.ToLower()).ToArray();
                _observationRounds = db.GetObservationRoundsForUser(view.UserId).ToArray();
                
                // Entries are overwritten but never removed here, so keys for sheets that no
                // longer exist stay in the map until OnPause clears it.
                foreach (var sheet in _sheets)
                {
                    _sheetIsChangedMap[sheet.SheetId] = db.IsSheetWithLocalChanges(sheet.SheetId);
                }
            }
            view.SetSheets(_sheets);
        }

        /// <summary>
        /// With sheets loaded, the Synchronize item switches the view to sheet selection mode. With
        /// no sheets, it starts a run straight away.
        /// </summary>
        public virtual void CreateMenu(IWrappedMenu menu)
        {
            Log.Debug(m => m("OnCreateOptionsMenu"));

            if (_sheets.Any())
            {
                menu.AddItem(SynchronizeMenuOptionText,
                    true,
                    EnableSheetSelection,
                    true);
            }
            else
            {
                menu.AddItem(SynchronizeMenuOptionText,
                    true,
                    Synchronize,
                    true);    
            }
        }
        
        // ReSharper disable once UnusedMethodReturnValue.Local
        private bool ShowTipsView()
        {
            ActiveSheetOverviewView?.ShowTipsView();
            return true;
        }
        
        // ReSharper disable once UnusedMethodReturnValue.Local
        private bool EnableSheetSelection()
        {
            ActiveSheetOverviewView?.SwitchToSheetSelectionMode();
            return true;
        }

        // ReSharper disable once UnusedMethodReturnValue.Local
        private bool Synchronize()
        {
             // Goes through the public overload, whose guard throws if no view is active.
             Synchronize(ActiveSheetOverviewView);
            return true;
        }

        // ReSharper disable once UnusedMethodReturnValue.Local
        // ReSharper disable once UnusedMember.Local
        private bool AskForDatabaseReset()
        {
            // Confirming runs RemoveDatabaseAndRestart; declining runs an empty action.
            ActiveSheetOverviewView.CreateConfirmationDialog("Are you sure?", 
                "Are you sure that you want to delete the database and everything in it?", 
                RemoveDatabaseAndRestart, 
                () => { });
            return true;
        }
        private void RemoveDatabaseAndRestart()
        {
            // The backup is taken before the delete. A failed delete is logged and rethrown, so
            // the view does not return to the login screen.
            ObservationApiContext.BackupDatabase();

            try
            {
                ObservationApiContext.FileSystem.DeleteFile(ObservationApiContext.DatabasePath);
            }
            catch (Exception e)
            {
                Log.Error(m => m("The database could not be deleted"), e);
                throw;
            }

            ActiveSheetOverviewView.BackToLoginScreen();
        }
    }
}
