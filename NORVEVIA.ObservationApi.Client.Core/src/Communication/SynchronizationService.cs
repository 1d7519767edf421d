/*
 * Keeps a local database in step with a remote observation backend over HTTP. Sign-in goes to the
 * backend first, after refreshing and version-checking the stored service information, and falls
 * back to a locally stored, encrypted password. Synchronize pushes local changes in a fixed order:
 * items, property values, buffered log entries, photos, then sheets marked final. UpdateLocalData
 * downloads eight kinds of master data at once, converts them through DtoMapper and writes them in
 * one transaction. Database steps open short-lived contexts from the injected factory, and backend
 * calls go through a facade plus an HTTP client factory built from Settings for each operation.
 */
#region

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Norvevia.LogManager.DataTransferObjects;
using NORVEVIA.ObservationApi.Client.Core.Database;
using NORVEVIA.ObservationApi.Client.Core.Interfaces;
using NORVEVIA.ObservationApi.Client.Core.Logging;
using NORVEVIA.ObservationApi.Client.Core.Models;
using NORVEVIA.ObservationApi.Client.Core.Models.Mapping;
using NORVEVIA.ObservationApi.Client.Core.Translations;
using NORVEVIA.ObservationApi.DataTransferObjects;
using Newtonsoft.Json;
using Item = NORVEVIA.ObservationApi.Client.Core.Models.Item;
using IFileSystem = NORVEVIA.ObservationApi.Client.Core.Interfaces.IFileSystem;
using LogEntry = NORVEVIA.ObservationApi.Client.Core.Database.LogEntry;
using LogLevel = NORVEVIA.ObservationApi.Client.Core.Logging.LogLevel;
using ItemPropertyPhoto = NORVEVIA.ObservationApi.Client.Core.Models.ItemPropertyPhoto;
using PropertySet = NORVEVIA.ObservationApi.Client.Core.Models.PropertySet;
using PropertyType = NORVEVIA.ObservationApi.Client.Core.Models.PropertyType;
using User = NORVEVIA.ObservationApi.Client.Core.Models.User;
using Photo = NORVEVIA.ObservationApi.Client.Core.Models.Photo;
using Sheet = NORVEVIA.ObservationApi.Client.Core.Models.Sheet;
using ServiceInformation = NORVEVIA.ObservationApi.Client.Core.Models.ServiceInformation;
using PropertyValue = NORVEVIA.ObservationApi.Client.Core.Models.PropertyValue;
using Value = NORVEVIA.ObservationApi.Client.Core.Models.Value;

#endregion

namespace NORVEVIA.ObservationApi.Client.Core.Communication
{
    /// <summary>
    /// Several members are protected virtual: Signin, ExecuteSignin, CreateObservationApiFacade,
    /// both client-factory builders, ValidateBackendUri, CreatePostItemPropertyPhotoRequest and
    /// CheckETagOnUpdate. A subclass can therefore replace network access, URI validation, photo
    /// request building or the ETag flag without rewriting the synchronisation flow.
    /// </summary>
    public class SynchronizationService : ISynchronizationService
    {
        // Static members
        private static readonly ILogger Log = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// One mapper per service instance, shared by online sign-in, upload request building and
        /// download conversion.
        /// </summary>
        private readonly DtoMapper _dtoMapper = new DtoMapper();
        /// <summary>
        /// Supplies the backend and log manager URIs, connection timeout, API key, device id, photo
        /// directory, upload batch sizes, application name and the online switch.
        /// </summary>
        private readonly IObservationApiSettings _settings;

        /// <summary>
        /// Each database step in this class opens its own context from this factory and disposes it
        /// with using, so no context is kept between steps.
        /// </summary>
        private readonly IDbContextFactory _dbContextFactory;

        /// <summary>
        /// Used to read photo files before upload, to write downloaded photos, and to delete photo
        /// files through DeletePhotoFileFunction.
        /// </summary>
        private readonly IFileSystem _fileSystem;

        /// <summary>
        /// All three dependencies are required. A null one throws ArgumentNullException before any
        /// field is assigned, so a constructed instance never holds a null dependency.
        /// </summary>
        public SynchronizationService(
                                      IObservationApiSettings settings,
                                      IDbContextFactory dbContextFactory,
                                      IFileSystem fileSystem)
        {
            if (settings == null) throw new ArgumentNullException("settings");
            if (dbContextFactory == null) throw new ArgumentNullException("dbContextFactory");
            if (fileSystem == null) throw new ArgumentNullException("fileSystem");

            _settings = settings;
            _dbContextFactory = dbContextFactory;
            _fileSystem = fileSystem;
        }

        /// <summary>
        /// Passed as the second argument of every dbContext.Update call in InsertOrUpdateEntity.
        /// The default is true, and a subclass may return false to change what Update receives.
        /// </summary>
        protected virtual bool CheckETagOnUpdate => true;

        /// <summary>
        /// Protected accessors give subclasses the same factory and file system instances that this
        /// class uses.
        /// </summary>
        protected IDbContextFactory DbContextFactory => _dbContextFactory;

        protected IFileSystem FileSystem => _fileSystem;

        /// <summary>
        /// Public so callers can reuse the same mapper that sign-in and synchronisation use.
        /// </summary>
        public DtoMapper DtoMapper => _dtoMapper;

        public IObservationApiSettings Settings => _settings;

        /// <summary>
        /// Never throws. An offline setting or any exception while contacting the backend yields
        /// IsAlive false. A result from the facade is returned as it is, including its Unauthorized
        /// flag.
        /// </summary>
        public async Task<IsAliveResult> CheckIfBackendIsAlive()
        {
            // The online switch returns before URI validation or any network call takes place.
            if (!Settings.IsOnline)
            {
                return new IsAliveResult {IsAlive = false};
            }

            // Check if backend is running at all
            try
            {
                var facade = CreateObservationApiFacade();
                // The unauthenticated client carries only the API key. Building it runs
                // ValidateBackendUri, so a rejected backend URI also lands in the catch below.
                var crc = CreateUnauthenticatedHttpClientFactory(Settings.BackendUri, Settings.ConnectionTimeout, Settings.ApiKey);
                // Signin reads the Unauthorized flag of this result before anything else.
                return await facade.IsAlive(crc);
            }
            catch (Exception ex)
            {
                // Logs the failure and reports the backend as not alive instead of throwing, which
                // lets Signin continue to the offline check.
                Log.Error(m => m("Exception occured during IsAlive"), ex);
                return new IsAliveResult {IsAlive = false};
            }
        }

        /// <summary>
        /// Tries online sign-in first and falls back to the locally stored credentials when the
        /// backend is unreachable or the online attempt throws. Only an unauthorized API key, a
        /// failed service-information refresh, a version mismatch or a null user from the backend
        /// end the attempt without the offline check. Username and password must not be null,
        /// because both are trimmed.
        /// </summary>
        public virtual async Task<SignInServiceResult> Signin(string username, string password)
        {
            // Holds the online failure text. It decides whether a later offline success is flagged
            // FailedOnline, and which message a complete failure returns.
            string error = "";

            // Check if webapi can be reached
            var isAlive = await CheckIfBackendIsAlive();
            // An unauthorized reply means the API key itself was refused, so checking the password
            // offline would not help; sign-in stops here.
            if (isAlive.Unauthorized)
            {
                return new SignInServiceResult
                       {
                           User = null,
                           ErrorMessage = "Invalid app link.\nPlease request a new app link"
                       };
            }

            // Trimming happens before both the online call and the offline lookup, so ' user1 '
            // and 'user1' reach the same stored user.
            username = username.Trim();
            password = password.Trim();

            // Do online authentication ?
            if (isAlive.IsAlive)
            {
                // Get service-information
                try
                {
                    // update the service information
                    await UpdateServiceInformation();
                }
                catch (Exception exception)
                {
                    // The service information must be refreshed before the version check below,
                    // because that check reads it from the local database and not from the
                    // backend.
                    Log.Error(m => m("Unable to update service information during login"), exception);
                    // A refresh failure returns at once without trying offline sign-in, even
                    // though the backend answered IsAlive.
                    error = "Unable to update service information. Please try again.";

                    return new SignInServiceResult
                           {
                               User = null,
                               ErrorMessage = error
                           };
                }

                // Check api version
                try
                {
                    // This throws when the stored version is not accepted, and the exception
                    // message becomes the error text shown to the user.
                    CheckServiceInformationVersion();
                }
                catch (Exception exception)
                {
                    Log.Error(m => m("API version doesn't match"), exception);
                    // The exception message is passed through unchanged, so it names both the
                    // backend version and the required version.
                    error = exception.Message;

                    return new SignInServiceResult
                           {
                               User = null,
                               ErrorMessage = error
                           };
                }

                try
                {
                    // On success the user row is stored locally with a freshly encrypted password,
                    // which makes later offline sign-in possible.
                    var user = await SigninOnline(username, password);
                    // A null user means the backend rejected the credentials. The result returns
                    // at once with FailedOnline, so the offline fallback is never tried for
                    // credentials the backend refused.
                    if (user == null)
                    {
                        var message = @"Invalid username/password";
                        Log.Debug(m => m(@"(Server) {0}", message));

                        return new SignInServiceResult
                               {
                                   User = null,
                                   FailedOnline = true,
                                   ErrorMessage = message
                               };
                    }

                    // Successful online sign-in returns the entity that SigninOnline stored, not
                    // the DTO from the backend.
                    return new SignInServiceResult
                           {
                               User = user
                           };
                }
                catch (AggregateException exception)
                {
                    // Flatten merges nested inner exceptions into a single level before the
                    // exception is logged.
                    exception = exception.Flatten();

                    Log.Error(m => m("Unable to sign-in online."), exception);
                    // There is no return here. With error set, control falls through to the
                    // offline check below.
                    error = string.Format("{0}\nPlease check your connection settings.", exception.Message);
                }
                catch (Exception exception)
                {
                    Log.Error(m => m("Unable to sign-in online."), exception);
                    // Any other failure, such as a timeout, also falls through to the offline
                    // check and carries its own message.
                    error = string.Format("{0}\nPlease check your connection settings.", exception.Message);
                }
            }

            // Otherwise fallback to offline authentication
            using (var dbContext = DbContextFactory.Create())
            {
                // Offline lookup by the trimmed username. It is reached when the backend is down,
                // when Settings.IsOnline is false, or when the online attempt threw.
                var user = dbContext.Find<User>(x => x.Username == username);

                if (user != null)
                {
                    // The stored password is decrypted using the username and Settings.DeviceId as
                    // inputs, the same inputs SigninOnline used when it encrypted the password.
                    var localUserPassword = RijndaelManagedEncryption.Decrypt(user.Password, user.Username, Settings.DeviceId);

                    // Exact, case-sensitive string comparison against the trimmed input.
                    if (localUserPassword == password)
                    {
                        var result = new SignInServiceResult
                                     {
                                         User = user
                                     };

                        // Example: the backend is reachable but the sign-in call threw a timeout,
                        // and the local password matches. The user is signed in offline, and the
                        // result carries FailedOnline plus 'Error signing in online: ...'.
                        if (!string.IsNullOrEmpty(error))
                        {
                            result.FailedOnline = true;
                            result.ErrorMessage = string.Format("Error signing in online: {0}", error);
                        }

                        return result;
                    }
                    else
                    {
                        // A wrong local password returns at once, so any recorded online error
                        // text is not included in this result.
                        Log.Debug(m => m("(Local) Invalid username/password."));
                        return new SignInServiceResult
                               {
                                   User = null,
                                   ErrorMessage = "Unknown username/password combination.\nPlease try to sign in online"
                               };
                    }
                }

                // The user is unknown locally. With the app set offline and no online error, the
                // message tells the user to sign in online.
                if (!Settings.IsOnline && string.IsNullOrEmpty(error))
                {
                    error = "Unknown username/password combination.\nPlease try to sign in online";
                }
            }

            // The error is still empty only when no online attempt threw and the branch above set
            // nothing. Example: IsOnline is true, the backend is unreachable and the user is not
            // stored locally. That case ends with the generic text plus the no-connection note.
            if (string.IsNullOrEmpty(error))
            {
                error = "Unable to validate username/password.";

                if (!isAlive.IsAlive)
                {
                    error = string.Format("{0}\n\nNo internet connection available.", error);
                }
            }

            // Every failed path returns a null User with a non-empty ErrorMessage.
            return new SignInServiceResult
                   {
                       User = null,
                       ErrorMessage = error
                   };
        }

        /// <summary>
        /// Reads the service information cached locally by UpdateServiceInformation and throws
        /// ApplicationException unless its Version is accepted. The check happens outside the
        /// context, which is disposed first.
        /// </summary>
        public void CheckServiceInformationVersion()
        {
            ServiceInformation serviceInformation;
            using (var dbContext = DbContextFactory.Create())
            {
                serviceInformation = dbContext.GetServiceInformation();
            }
            var requiredVersion = "v2";
            var requiredVersionPrefix = "4.";
            // Ordinal comparison: the version is accepted when it is exactly 'v2' or starts with
            // '4.'. Example: '4.2.1' and 'v2' pass, while '3.9' and 'V2' throw.
            if (serviceInformation.Version != requiredVersion && !serviceInformation.Version.StartsWith(requiredVersionPrefix, StringComparison.Ordinal))
            {
                var message = string.Format("Backend API version {0} does not match required app API version {1}", serviceInformation.Version,
                                            requiredVersion);
                // ApplicationException is not wrapped here; Signin catches it and shows its
                // message.
                throw new ApplicationException(message);
            }
        }

        /// <summary>
        /// Returns null when the backend rejects the credentials. Otherwise it maps the DTO, sets
        /// the encrypted password on it and persists it with InsertOrReplace, so a repeated sign-in
        /// overwrites the earlier row for the same key.
        /// </summary>
        private async Task<User> SigninOnline(string username, string password)
        {
            var user = await ExecuteSignin(username, password);

            if (user == null)
            {
                return null;
            }

            // From here on, only the mapped entity is used; the DTO is not stored.
            var userToInsert = DtoMapper.FromDto(user);

            // Store password locally
            var encryptedPassword = RijndaelManagedEncryption.Encrypt(password, userToInsert.Username, Settings.DeviceId);
            // The stored entity receives only the encrypted form, which depends on the username
            // and DeviceId.
            userToInsert.Password = encryptedPassword;

            // And insert user
            using (var dbContext = DbContextFactory.Create())
            {
                // InsertOrReplace followed by Commit. The returned object is the same instance
                // that was stored, including its encrypted password field.
                dbContext.InsertOrReplace(userToInsert);
                dbContext.Commit();
            }

            return userToInsert;
        }

        /// <summary>
        /// Fetches service information from the backend and writes it to the local database. Any
        /// failure, including a null reply, is logged and rethrown as a
        /// SynchronisationServiceException whose inner exception is the original one.
        /// </summary>
        private async Task UpdateServiceInformation()
        {
            try
            {
                var facade = CreateObservationApiFacade();
                var crc = CreateUnauthenticatedHttpClientFactory(Settings.BackendUri, Settings.ConnectionTimeout, Settings.ApiKey);
                // Only the API key is sent and no user credentials, so this call can run before
                // any user has signed in.
                var serviceInformation = await facade.ServiceInformation(crc);

                // A null reply is turned into an exception so it takes the same wrap-and-rethrow
                // path below.
                if (serviceInformation == null)
                {
                    throw new ApplicationException("service information not recieved");
                }

                // The value is written and committed before CheckServiceInformationVersion opens
                // its own context to read it.
                using (var dbContext = DbContextFactory.Create())
                {
                    dbContext.UpdateServiceInformation(serviceInformation);
                    dbContext.Commit();
                }
            }
            catch (Exception exception)
            {
                var message = String.Format("unable to update service information: '{0}'.", exception.Message);

                Log.Error(m => m(message), exception);
                // Callers see one exception type. Signin catches it and asks the user to try
                // again, while UpdateLocalData lets it end its task.
                throw new SynchronisationServiceException(message, exception);
            }
        }

        /// <summary>
        /// Protected virtual so the network sign-in can be replaced. SigninOnline treats a null
        /// return as rejected credentials.
        /// </summary>
        protected virtual async Task<DataTransferObjects.User> ExecuteSignin(string username, string password)
        {
            var facade = CreateObservationApiFacade();
            var crc = CreateUnauthenticatedHttpClientFactory(Settings.BackendUri, Settings.ConnectionTimeout, Settings.ApiKey);
            return await facade.Signin(crc, username, password);
        }

        /// <summary>
        /// Uploads locally changed items in batches, stores each batch's item errors and applies
        /// its temporary-to-real id mappings, then recomputes the local-change flags. Cancellation
        /// is checked only before each batch, so a batch that was already sent is still processed.
        /// </summary>
        private async Task UploadItems(UploadArgs args)
        {
            // get items to synchronize
            var itemsToSynchronize = GetItemsToSynchronize(args.UserId);
            // With nothing to upload, no session-part manager is created and the flags are not
            // recomputed.
            if (!itemsToSynchronize.Any())
            {
                // nothing to upload
                return;
            }

            // split items into separate batches
            var sections = itemsToSynchronize.Split(Settings.MaxNumberOfItemsToUpload);

            // The label for the item kind shown in the progress text is looked up for the
            // configured application name.
            var subitemstext = Translator.Translate(_settings.ApplicationName, "subitems", false);
            // The manager is sized with the number of batches, so each batch is reported as one
            // numbered part of the session.
            using (var ssm = new MultiPartSessionManager(args.CreateRestClient, args.SessionId, sections.Count))
            {
                int index = 0;
                // Example: three batches give part indexes 1, 2 and 3. A cancel after part 2 was
                // sent stops the loop before part 3 is built.
                while (!args.CancellationToken.IsCancellationRequested &&
                       index < sections.Count)
                {
                    // Part indexes are 1-based, while the list index is 0-based.
                    ssm.SetPartIndex(index + 1);

                    var currentSection = sections[index];
                    // Each request row carries the parent id, id, display value, description,
                    // barcode and ETag of one item.
                    var request = CreatePostItemsRequest(currentSection);

                    args.SynchronisationDialog.UpdateMessage("Uploading {0}{1}...", subitemstext, ssm.ProgressStatusText);
                    // An exception here, from the network or the server, is not caught and ends
                    // the whole Synchronize task.
                    var response = await args.Facade.Items(args.CreateRestClient, request);

                    // insert error items & update local id's from response
                    using (var transaction = DbContextFactory.Create())
                    {
                        args.SynchronisationDialog.UpdateMessage("Processing server response{0}...", ssm.ProgressStatusText);
                        // Errors are stored before the id mappings are applied. Both use the same
                        // context, which is disposed at the end of this batch.
                        ProcessErrors(transaction, response.Errors);
                        ProcessIdMappings(transaction, response.IdMappings);
                    }

                    // Only one batch is in flight at a time; the next one starts after this
                    // response has been processed.
                    index++;
                }
            }

            // Runs after the loop even when it stopped on cancellation, so the flags reflect
            // whichever batches completed.
            args.SynchronisationDialog.UpdateMessage("Updating local state...");
            using (var transaction = DbContextFactory.Create())
            {
                transaction.UpdateHasLocalChangesFlags();
            }
        }

        /// <summary>
        /// Follows the same batch, part and response pattern as UploadItems, but for property
        /// values. The batch size comes from MaxNumberOfPropertyValuesToUpload, and the response
        /// mappings may delete local rows as well as rename them.
        /// </summary>
        private async Task UploadPropertyValues(UploadArgs args)
        {
            // Upload local changes

            // get properties to synchronize
            var propertyValuesToSynchronize = GetPropertyValuesToSynchronize(args.UserId);
            // With no pending values, this step returns before any session part or flag update.
            if (!propertyValuesToSynchronize.Any())
            {
                // nothing to upload
                return;
            }

            // split propertyValues into separate batches
            var sections = propertyValuesToSynchronize.Split(Settings.MaxNumberOfPropertyValuesToUpload);

            using (var ssm = new MultiPartSessionManager(args.CreateRestClient, args.SessionId, sections.Count))
            {
                int index = 0;
                while (!args.CancellationToken.IsCancellationRequested &&
                       index < sections.Count)
                {
                    ssm.SetPartIndex(index + 1);

                    var currentSection = sections[index];
                    var request = CreatePostPropertyValuesRequest(currentSection);

                    args.SynchronisationDialog.UpdateMessage("Uploading local changes{0}...", ssm.ProgressStatusText);
                    // A mapping that does not affect exactly one local row throws inside
                    // ProcessIdMappings below, which ends the upload and the Synchronize task.
                    var response = await args.Facade.PropertyValues(args.CreateRestClient, request);

                    // insert error items & update local id's from response
                    using (var transaction = DbContextFactory.Create())
                    {
                        args.SynchronisationDialog.UpdateMessage("Processing server response{0}...", ssm.ProgressStatusText);
                        // These error rows go to a different table than item errors, through the
                        // overload that takes property value error items.
                        ProcessErrors(transaction, response.Errors);
                        ProcessIdMappings(transaction, response.IdMappings);
                    }

                    index++;
                }
            }

            // As in UploadItems, the flags are recomputed after every batch has been handled or
            // the loop was cancelled.
            args.SynchronisationDialog.UpdateMessage("Updating local state...");
            using (var transaction = DbContextFactory.Create())
            {
                transaction.UpdateHasLocalChangesFlags();
            }
        }

        /// <summary>
        /// Pushes local changes to the backend in a fixed order. It returns null when cancelled
        /// before the photo step; otherwise it returns the photo failure message, or null when
        /// every photo went through. If any sheet could not be marked final, it throws after the
        /// successful sheets have been deleted locally.
        /// </summary>
        public Task<string> Synchronize(
                                        ISynchronisationDialog synchronisationDialog,
                                        string userId,
                                        string sessionId,
                                        CancellationToken cancellationToken)
        {
            // The facade and authenticated client factory are built on the calling thread. A
            // rejected backend URI or a user missing from the local database therefore throws from
            // Synchronize itself instead of ending the returned task.
            var facade = CreateObservationApiFacade();
            var crc = CreateBasicAuthenticationHttpClientFactory(userId);

            // The body runs on a pool thread, so the dialog's UpdateMessage is called from that
            // thread.
            return Task.Run(
                            async () =>
                            {
                                synchronisationDialog.UpdateMessage("Fetching local changes...");

                                // One argument bundle is shared by both upload steps, so they use
                                // the same client factory, session id and cancellation token.
                                var args = new
                                           UploadArgs(
                                                      synchronisationDialog,
                                                      userId,
                                                      facade,
                                                      crc,
                                                      sessionId,
                                                      cancellationToken);

                                // Item upload finishes, including its local id updates, before the
                                // property values to upload are read.
                                await UploadItems(args);

                                // Check if task was cancelled.
                                if (cancellationToken.IsCancellationRequested)
                                {
                                    // Cancellation here returns null, not a message; only the
                                    // exits after the photo step return the photo message.
                                    return null;
                                }

                                // Reads and uploads pending property values after the item id
                                // mappings have been applied.
                                await UploadPropertyValues(args);

                                // Check if task was cancelled.
                                if (cancellationToken.IsCancellationRequested)
                                {
                                    return null;
                                }

                                // ==== Upload LogEntries to NorveviaLogManager ===================== >>
                                synchronisationDialog.UpdateMessage("Checking application data...");
                                // Log entries come from the DbLoggerBuffer singleton, not from the
                                // injected context factory.
                                var logEntriesToSync = DbLoggerBuffer.Instance.GetLogEntriesToSynchronize();
                                if (logEntriesToSync.Any())
                                {
                                    // The status text is shown only when there are entries to
                                    // send.
                                    synchronisationDialog.UpdateMessage("Uploading application data...");
                                    try
                                    {
                                        // Posting blocks on the HTTP call, and only a success
                                        // status leads to the deletion below.
                                        var success = PostLogEntries(logEntriesToSync);

                                        // If post was success - then remove all marked log-entries.
                                        // There could be a lot of log-entried generated during the actual synchroniziation, so we don't just empty the whole table.
                                        if (success)
                                        {
                                            // Runs only after a successful post. A failed post or
                                            // an exception keeps the entries for the next run.
                                            DbLoggerBuffer.Instance.DeleteAllLogEntries();
                                        }
                                    }
                                    catch (Exception e)
                                    {
                                        // Log upload failures do not fail the synchronisation; the
                                        // exception is only logged here.
                                        Log.Error(m => m("Exception while uploading logs to logmanager"), e);
                                        // An exception occured!
                                        // For now - just ignore that logs couldn't be synchrionized, and just let the developer 
                                        // know through the log. 
                                    }
                                }
                                else
                                {
                                    // Log entries, that haven't been marked just for upload, are deleted, if
                                    // log-viewer is not active. When log-viewer is active log-entries are retained while it's active. 
                                    // Logentries that are not marked figured we just synchronized.
                                    DbLoggerBuffer.Instance.DeleteUnmarkedLogEntries();
                                }
                                // <<<== Upload LogEntries to NorveviaLogManager =======================
                                // Check if task was cancelled.

                                if (cancellationToken.IsCancellationRequested)
                                {
                                    return null;
                                }

                                // Upload local photos
                                synchronisationDialog.UpdateMessage("Checking for photos...");
                                // The list is loaded in one short context, and each photo then
                                // opens its own contexts, so no context is held open across the
                                // network calls.
                                List<ItemPropertyPhoto> itemPropertyPhotosToSynchronize;
                                using (var dbContext = DbContextFactory.Create())
                                {
                                    // get item property photos to synchronize
                                    itemPropertyPhotosToSynchronize = dbContext.GetItemPropertyPhotosToSynchronize(userId);
                                    // Logged at debug level so the number of photos to upload
                                    // appears in the application log.
                                    Log.Debug(m => m("PhotosToSync - Found {0}", itemPropertyPhotosToSynchronize.Count));
                                }
                                // Counts photos whose request could not be built (for example an
                                // unreadable file) or whose upload or response processing threw.
                                // The count only drives the returned message and never stops the
                                // loop.
                                var photosWithErrorCount = 0;
                                // Sized by the number of photos, so each photo is one session
                                // part.
                                using (MultiPartSessionManager ssm = new MultiPartSessionManager(crc, sessionId, itemPropertyPhotosToSynchronize.Count))
                                {
                                    var index = 0;
                                    // Cancellation is checked before each photo; an upload already
                                    // in progress is finished first.
                                    while (!cancellationToken.IsCancellationRequested &&
                                           index < itemPropertyPhotosToSynchronize.Count)
                                    {
                                        ssm.SetPartIndex(index + 1);
                                        var itemPropertyPhoto = itemPropertyPhotosToSynchronize[index];
                                        // Per-photo try: a failing photo is counted and the loop
                                        // moves on to the next one.
                                        try
                                        {
                                            // Shows the 1-based part index and the total, for
                                            // example 'Uploading photo 3 of 10'.
                                            synchronisationDialog.UpdateMessage("Uploading photo {0} of {1}", ssm.PartIndex, ssm.TotalPartCount);
                                            Photo photo;
                                            using (var dbContext = DbContextFactory.Create())
                                            {
                                                // The photo row is looked up by the link's PhotoId
                                                // in a fresh context.
                                                photo = dbContext.Find<Photo>(p => p.PhotoId == itemPropertyPhoto.PhotoId);
                                            }

                                            // Reads and Base64-encodes the photo file; a read
                                            // failure is logged inside and comes back as null.
                                            var request = CreatePostItemPropertyPhotoRequest(itemPropertyPhoto, photo);
                                            // Null means CreatePostItemPropertyPhotoRequest
                                            // already logged the failure.
                                            if (request != null)
                                            {
                                                // Photos are uploaded one at a time, each in its own
                                                // request.
                                                var response = await facade.ItemPropertyPhotos(crc, request);
                                                using (var dbContext = DbContextFactory.Create())
                                                {
                                                    // Throws on any error entry in the response, and the
                                                    // catch below counts that photo as failed.
                                                    ProcessItemPropertyPhotosResponse(dbContext, itemPropertyPhoto, photo, response);
                                                }
                                                // Explicitly request for GC
                                                request.EncodedBytes = null;
                                                // Explicitly request for GC
                                                request = null;
                                            }
                                            else
                                            {
                                                photosWithErrorCount++;
                                            }
                                        }
                                        catch (Exception e)
                                        {
                                            // The photo id is logged with the exception so a
                                            // failed upload can be traced to its file.
                                            Log.Error(m => m("Exception occured during photo upload: {0}", itemPropertyPhoto.PhotoId), e);
                                            photosWithErrorCount++;
                                        }

                                        // The index advances after success and failure alike, so
                                        // each photo is tried once per run.
                                        index++;
                                    }
                                }
                                string photoErrorMessage = null;
                                // Example: 0 failures leave the message null, 1 gives '1 photo has
                                // not been synced...', and 4 give '4 photos have not been
                                // synced...'.
                                if (photosWithErrorCount > 0)
                                {
                                    // Build photo error message, which is returned when synchronizing is complete.
                                    if (photosWithErrorCount == 1)
                                    {
                                        photoErrorMessage = $"{photosWithErrorCount} photo has not been synced. Please try again later";
                                    }
                                    else
                                    {
                                        photoErrorMessage = $"{photosWithErrorCount} photos have not been synced. Please try again later";
                                    }
                                }

                                // Check if task was cancelled.
                                if (cancellationToken.IsCancellationRequested)
                                {
                                    // This and the later normal exits return the photo message, so
                                    // photo failures are still reported when the sheet step is
                                    // skipped.
                                    return photoErrorMessage;
                                }

                                // Loaded after the photo upload, in a short context of its own.
                                List<Sheet> sheetsToMarkAsFinal;
                                using (var dbContext = DbContextFactory.Create())
                                {
                                    // get sheets to mark as final
                                    sheetsToMarkAsFinal = dbContext.GetSheetsToMarkAsFinal(userId);
                                }

                                // do we have any sheets to delete?
                                if (cancellationToken.IsCancellationRequested ||
                                    !sheetsToMarkAsFinal.Any())
                                {
                                    // no-op
                                    return photoErrorMessage;
                                }

                                // Successful and failed sheet ids are kept apart so the local
                                // deletion covers only sheets the backend accepted.
                                var sheetIds = new List<string>();
                                var failedSheetIds = new List<string>();

                                // Another session-part manager, this time sized by the number of
                                // sheets to mark as final.
                                using (var ssm = new MultiPartSessionManager(crc, sessionId, sheetsToMarkAsFinal.Count))
                                {
                                    var index = 0;
                                    // A cancel stops new sheet calls, but the sheets already
                                    // accepted are still deleted locally below.
                                    while (!cancellationToken.IsCancellationRequested &&
                                           index < sheetsToMarkAsFinal.Count)
                                    {
                                        ssm.SetPartIndex(index + 1);

                                        synchronisationDialog.UpdateMessage("Marking sheet {0} of {1} as final", ssm.PartIndex, ssm.TotalPartCount);

                                        var sheet = sheetsToMarkAsFinal[index];

                                        // A null response counts as a failure. An exception from
                                        // this call is not caught and ends the task before any
                                        // local sheet is deleted.
                                        var response = await facade.DeleteSheet(crc, sheet.SheetId);
                                        if (response != null)
                                        {
                                            // Only sheets the backend answered for are removed
                                            // from the local database.
                                            sheetIds.Add(sheet.SheetId);
                                        }
                                        else
                                        {
                                            // Failed ids are collected for the exception thrown
                                            // after the local deletion.
                                            failedSheetIds.Add(sheet.SheetId);
                                        }

                                        index++;
                                    }
                                }

                                // The whole local deletion is timed and logged at debug level.
                                using (Log.TimedDebugLog(ms => $"Deleted sheets in {ms} ms"))
                                {
                                    // Delete sheet
                                    using (var transaction = DbContextFactory.Create(DeletePhotoFileFunction))
                                    {
                                        // The context was created with DeletePhotoFileFunction, a
                                        // callback that takes a Photo. An empty array, when every
                                        // call failed, still opens the context and calls
                                        // DeleteSheets.
                                        transaction.DeleteSheets(sheetIds.ToArray());
                                    }
                                }

                                // build error string
                                if (failedSheetIds.Any())
                                {
                                    // ReSharper disable once NotResolvedInText
                                    throw new ApplicationException(
                                                                   string
                                                                       .Format(
                                                                               "unable to mark sheet(s) as final (sheets: {0})",
                                                                               string
                                                                                   .Join(
                                                                                         ", ",
                                                                                         failedSheetIds
                                                                                             .Select(x => string.Format("'{0}'", x)))));
                                }

                                // Reached only when no sheet failed, either because every call
                                // returned a response or because cancellation stopped the loop
                                // early.
                                return photoErrorMessage;
                            });
        }

        /// <summary>
        /// Callback handed to contexts that delete photos. It removes the photo's files through the
        /// file system abstraction, using the current Settings.
        /// </summary>
        private void DeletePhotoFileFunction(Photo photo)
        {
            FileSystem.DeletePhotoFiles(Settings, photo);
        }

        /// <summary>
        /// Converts a buffered local log entry into the log manager DTO. Application name, backend
        /// URI, API key and device id come from Settings, the other fields from the entry, and each
        /// detail is copied with its own id, key and value into an array.
        /// </summary>
        private Norvevia.LogManager.DataTransferObjects.LogEntry CreateLogEntry(LogEntry logEntry)
        {
            // A plain numeric cast: the stored LevelId is reinterpreted as the DTO's LogLevel by
            // value, so both enumerations must keep the same numbering.
            var logLevel = (Norvevia.LogManager.DataTransferObjects.LogLevel) logEntry.LevelId;
            return new Norvevia.LogManager.DataTransferObjects.LogEntry
                                  {
                                      LogEntryId = logEntry.LogEntryGuid,
                                      ParentLogEntryId = logEntry.ParentLogEntryGuid,
                                      DateTimeCreated = logEntry.DateTimeCreated,
                                      LogLevel = logLevel,
                                      ApplicationName = Settings.ApplicationName,
                                      ApplicationVersion = logEntry.AppVersion,
                                      BackendUri = Settings.BackendUri,
                                      ApiKey = Settings.ApiKey,
                                      DeviceId = Settings.DeviceId,
                                      Username = logEntry.Username,
                                      Logger = logEntry.Name,
                                      Message = logEntry.Message,
                                      Exception = logEntry.Exception,
                                      Details = logEntry.Details.Select(
                                                                        x => new Norvevia.LogManager.DataTransferObjects.LogEntryDetail
                                                                             {
                                                                                 LogEntryDetailId =
                                                                                     x.LogEntryDetailGuid,
                                                                                 Key = x.Key,
                                                                                 Value = x.Value
                                                                             }).ToArray()
                                  };
        }

        /// <summary>
        /// Serialises all entries into one JSON array, POSTs it to 'logentries' relative to
        /// Settings.LogManagerUri with a null API key, and returns whether the status code meant
        /// success. It blocks on the response, and its caller runs it inside Synchronize's
        /// background task.
        /// </summary>
        private bool PostLogEntries(IEnumerable<LogEntry> logEntries)
        {
            // Convert to format required by NORVEVIA.LogManager
            var logEntriesForPost = logEntries.Select(CreateLogEntry).ToArray();

            // This is a specific call to an url, that could be designated, which isn't related to
            // the backend url.
            using (var client = CreateUnauthenticatedHttpClientFactory(Settings.LogManagerUri, Settings.ConnectionTimeout, null).CreateHttpClient())
            using (var request = new HttpRequestMessage(HttpMethod.Post, "logentries"))
            {
                // The client factory created above ran ValidateBackendUri, which checks
                // Settings.BackendUri and not LogManagerUri.
                var jsonRequest = JsonConvert.SerializeObject(logEntriesForPost);
                // The body is UTF-8 JSON with the matching content type.
                request.Content = new StringContent(jsonRequest, System.Text.Encoding.UTF8, "application/json");
                // A transport failure comes out of .Result as AggregateException and propagates to
                // the caller's catch.
                using (var response = client.SendAsync(request).Result)
                {
                    // Success is any 2xx status; other statuses are logged at debug level and
                    // return false.
                    var success = response.IsSuccessStatusCode;

                    Log.Debug(m => m("POST logentries response: {0} - '{1}'", (int) response.StatusCode, response.ReasonPhrase));
                    if (!response.IsSuccessStatusCode)
                    {
                        Log.Debug(m => m("POST logentries error message: '{0}'", response.ReasonPhrase));
                    }
                    // A non-success status returns false without throwing, and the caller then
                    // keeps the entries.
                    return success;
                }
            }
        }

        /// <summary>
        /// Loads the user's items pending upload in a short-lived context. Failures are logged and
        /// rethrown unchanged.
        /// </summary>
        private List<Item> GetItemsToSynchronize(string userId)
        {
            try
            {
                using (var dbContext = DbContextFactory.Create())
                {
                    return dbContext.GetItemsToSynchronize(userId);
                }
            }
            catch (Exception exception)
            {
                Log.Error(m => m("unable to get property values to synchronize"), exception);
                // A bare throw keeps the original exception and stack trace.
                throw;
            }
        }

        /// <summary>
        /// Loads the user's pending property values in a short-lived context. Failures are logged
        /// and rethrown unchanged.
        /// </summary>
        private List<PropertyValue> GetPropertyValuesToSynchronize(string userId)
        {
            try
            {
                using (var dbContext = DbContextFactory.Create())
                {
                    return dbContext.GetPropertyValuesToSynchronize(userId);
                }
            }
            catch (Exception exception)
            {
                Log.Error(m => m("unable to get property values to synchronize"), exception);
                throw;
            }
        }

        /// <summary>
        /// Applies the server reply for one uploaded photo link. Any error entry throws an
        /// ApplicationException that includes the first error's message and code plus the link's
        /// item, property and observation round ids. With no errors, a non-empty PhotoId is
        /// recorded locally together with the photo's file name.
        /// </summary>
        private void ProcessItemPropertyPhotosResponse(
                                                       DbContext ctx,
                                                       ItemPropertyPhoto ipp,
                                                       Photo photo,
                                                       PostItemPropertyPhotosResponse response)
        {
            if (response.Errors.Any())
            {
                // The loop throws on its first pass, so only the first error in the list reaches
                // the exception.
                foreach (var error in response.Errors)
                {
                    // Example: message 'Too large' with code 12 becomes 'Too large (12)'.
                    var messageWithErrorCode = $"{error.Message} ({error.ErrorCode})";
                    throw new ApplicationException(
                                                   $"Error while syncing ItemPropertyPhoto: '{messageWithErrorCode}' (Item: '{ipp.ItemId}' Property: '{ipp.PropertyId}' ObservationRound: '{ipp.ObservationRoundId}')");
                }
                // ReSharper disable once HeuristicUnreachableCode
                return;
            }

            // A null or empty PhotoId leaves the local rows unchanged.
            if (!string.IsNullOrEmpty(response.PhotoId))
            {
                ctx.UpdatePhotoIdAfterSync(ipp, photo, response.PhotoId, photo.FileName);
            }
        }

        /// <summary>
        /// Builds the upload request for one photo link by reading the file from the photo
        /// directory and Base64-encoding it. Read or encoding failures are logged and turn into a
        /// null return, which Synchronize counts as a failed photo.
        /// </summary>
        protected virtual PostItemPropertyPhotosRequest CreatePostItemPropertyPhotoRequest(// ReSharper disable once SuggestBaseTypeForParameter
                                                                                           ItemPropertyPhoto ipp,
                                                                                           Photo photo)
        {
            // This runs before the try, so a failure while building the path, such as a null photo
            // or file name, throws to the caller's catch instead of returning null.
            var photoPath = Path.Combine(Settings.PhotoDirectory, photo.FileName);
            try
            {
                // The whole file is loaded and encoded in memory; the Base64 text is about four
                // thirds the size of the file.
                var photoBytes = Convert.ToBase64String(FileSystem.ReadAllBytes(photoPath));
                var observationRoundId = ipp.ObservationRoundId;

                // The local placeholder container id stands for 'no observation round' and is sent
                // as null. This reverses the substitution UpdateLocalData makes when it downloads
                // item property photos.
                if (observationRoundId == DbContext.SingleValuePropertyContainerId)
                {
                    observationRoundId = null;
                }

                // UserId and DateTimeCreated come from the photo row, while the ids come from the
                // link.
                return new PostItemPropertyPhotosRequest
                       {
                           ItemId = ipp.ItemId,
                           PropertyId = ipp.PropertyId,
                           ObservationRoundId = observationRoundId,
                           UserId = photo.UserId,
                           DateTimeCreated = photo.DateTimeCreated,
                           EncodedBytes = photoBytes,
                           FileName = photo.FileName
                       };
            }
            catch (Exception exception)
            {
                // Logged with the photo id, and the caller only sees null.
                Log.Error(m => m("Unable to create PostItemPropertyPhotoRequest for Photo {0}", photo.PhotoId), exception);
                return null;
            }
        }

        /// <summary>
        /// Maps each pending item to a request row; ToArray evaluates the projection once, when the
        /// request is built.
        /// </summary>
        private PostItemsRequest CreatePostItemsRequest(IEnumerable<Item> itemsToSynchronize)
        {
            return new PostItemsRequest
                          {
                              Values = itemsToSynchronize.Select(item => new PostItemsRequestItem
                                                                         {
                                                                             ParentItemId = item.ParentItemId,
                                                                             ItemId = item.ItemId,
                                                                             DisplayValue = item.DisplayValue,
                                                                             Description = item.Description,
                                                                             Barcode = item.Barcode,
                                                                             ETag = item.ETag
                                                                         }).ToArray()
                          };
        }

        /// <summary>
        /// Maps pending property values to request rows. Each Value goes through DtoMapper.ToDto,
        /// and the placeholder container id is sent as a null observation round, as in photo
        /// requests.
        /// </summary>
        private PostPropertyValuesRequest CreatePostPropertyValuesRequest(IEnumerable<PropertyValue> propertyValuesToSynchronize)
        {
            return new PostPropertyValuesRequest
                          {
                              Values = propertyValuesToSynchronize.Select(
                                                                          propertyValue =>
                                                                          {
                                                                              var observationRoundId = propertyValue.ObservationRoundId;

                                                                              // Example: a value stored against the single-value
                                                                              // container goes out with ObservationRoundId null,
                                                                              // while a value in any other round goes out
                                                                              // unchanged.
                                                                              if (observationRoundId == DbContext.SingleValuePropertyContainerId)
                                                                              {
                                                                                  observationRoundId = null;
                                                                              }

                                                                              // The ETag is sent back as stored, alongside the
                                                                              // value and observation time.
                                                                              return new PostPropertyValuesRequestItem
                                                                                     {
                                                                                         PropertyValueId =
                                                                                             propertyValue.PropertyValueId,
                                                                                         ItemId = propertyValue.ItemId,
                                                                                         PropertyId = propertyValue.PropertyId,
                                                                                         ObservationRoundId = observationRoundId,
                                                                                         UserId = propertyValue.UserId,
                                                                                         ObservationDateTime =
                                                                                             propertyValue.ObservationDateTime,
                                                                                         Value = DtoMapper.ToDto(propertyValue.Value),
                                                                                         ETag = propertyValue.ETag
                                                                                     };
                                                                          }).ToArray()
                          };
        }

        /// <summary>
        /// Stores each item error from a batch reply as a new ItemError row keyed by a fresh GUID,
        /// so repeated uploads add rows for the same item.
        /// </summary>
        private void ProcessErrors(DbContext ctx, IEnumerable<PostItemsResponseErrorItem> errors)
        {
            // errors is enumerated twice, once by Count and once by foreach, so it must be
            // re-enumerable.
            Log.Debug(m => m("Processing {0} item errors...", errors.Count()));
            foreach (var error in errors)
            {
                ctx.Insert(
                           new ItemError
                           {
                               ItemErrorId = Guid.NewGuid().ToString(),
                               ItemId = error.ItemId,
                               ErrorCode = error.ErrorCode,
                               Message = error.Message
                           });
            }
            Log.Debug(m => m("... finished processing item errors."));
        }

        /// <summary>
        /// Property-value version of the overload above. It creates PropertyValueError rows keyed
        /// by new GUIDs and also enumerates its input twice.
        /// </summary>
        private void ProcessErrors(DbContext ctx, IEnumerable<PostPropertyValuesResponseErrorItem> errors)
        {
            Log.Debug(m => m("Processing {0} proeprty value errors...", errors.Count()));
            foreach (var error in errors)
            {
                ctx.Insert(
                           new PropertyValueError
                           {
                               PropertyValueErrorId = Guid.NewGuid().ToString(),
                               PropertyValueId = error.PropertyValueId,
                               ErrorCode = error.ErrorCode,
                               Message = error.Message
                           });
            }
            Log.Debug(m => m("... finished processing property value errors."));
        }

        /// <summary>
        /// Downloads one photo synchronously inside a pool task. It waits for the bytes, writes
        /// them as '&lt;photoId&gt;.jpg' in the photo directory, builds a thumbnail from that file
        /// name, then records the file name on the existing photo row in a transaction. Any failure
        /// is logged and rethrown, which faults the returned task.
        /// </summary>
        public Task DownloadPhoto(string photoId, string userId, IPictureUtility pictureUtility)
        {
            return Task.Run(
                            () =>
                            {
                                try
                                {
                                    var facade = CreateObservationApiFacade();
                                    // The client factory is created inside the task, so a missing
                                    // user faults the task instead of throwing at the call.
                                    var crc = CreateBasicAuthenticationHttpClientFactory(userId);

                                    // Example: photo id 'p42' is saved as 'p42.jpg', and that same
                                    // name is passed to the thumbnail step and stored on the row.
                                    var fileName = string.Format("{0}.jpg", photoId);

                                    using (var task = facade.Photo(crc, photoId))
                                    {
                                        // WaitAll wraps a failed download in AggregateException,
                                        // which the catch logs and rethrows.
                                        Task.WaitAll(task);

                                        // The file is written before the database is touched, so a
                                        // later failure leaves the file on disk while the row
                                        // keeps its old file name.
                                        FileSystem.WriteAllBytes(Path.Combine(Settings.PhotoDirectory, fileName), task.Result);
                                    }

                                    // The thumbnail step receives only the file name, not the full
                                    // path.
                                    pictureUtility.MakeThumbnail(fileName);

                                    using (var dbContext = DbContextFactory.Create())
                                    {
                                        // An explicit transaction around the read-modify-write of
                                        // the photo row.
                                        dbContext.BeginTransaction();

                                        // The row must already exist. If Find returns null,
                                        // setting FileName throws and the catch rethrows.
                                        var photo = dbContext.Find<Photo>(p => p.PhotoId == photoId);
                                        photo.FileName = fileName;
                                        dbContext.InsertOrReplace(photo);

                                        dbContext.Commit();
                                    }
                                }
                                catch (Exception exception)
                                {
                                    Log.Error(m => m("Unable to download photo: {0}", photoId), exception);
                                    throw;
                                }
                            });
        }

        /// <summary>
        /// Replaces each temporary item id with the server-assigned id through the context.
        /// idMappings is enumerated twice, so it must be re-enumerable.
        /// </summary>
        private void ProcessIdMappings(DbContext ctx, IEnumerable<PostItemsResponseIdMappingItem> idMappings)
        {
            Log.Debug(m => m("Processing {0} item id-mappings...", idMappings.Count()));
            foreach (var idMapping in idMappings)
            {
                ctx.UpdateItemFromIdMapping(idMapping.TempId, idMapping.RealId);
            }
            Log.Debug(m => m("... finished processing item id-mappings."));
        }

        /// <summary>
        /// For each mapping, a null RealId deletes the local property value with that temporary id.
        /// Otherwise the value gets the real id and the returned ETag, with the force flag set.
        /// Every mapping must affect exactly one row.
        /// </summary>
        private void ProcessIdMappings(
                                       DbContext ctx,
                                       IEnumerable<PostPropertyValuesResponseIdMappingItem> idMappings)
        {
            Log.Debug(m => m("Processing {0} property value id-mappings...", idMappings.Count()));
            foreach (var idMapping in idMappings)
            {
                int propertyValuesAffected;

                // if RealID is null, then this is a delete
                if (idMapping.RealId == null)
                {
                    propertyValuesAffected = ctx.DeletePropertyValueById(idMapping.TempId);
                }
                else
                {
                    // Setting forcePropertyValueETagUpdate to true, because Web will not return ETag value, if the property value
                    // is in a Visible state. 
                    propertyValuesAffected = ctx.UpdatePropertyValueFromIdMapping(idMapping.TempId, idMapping.RealId, idMapping.ETag, true);
                }

                // Example: a temporary id not found locally returns 0 and throws, and one that
                // matches two rows returns 2 and throws.
                if (propertyValuesAffected != 1)
                {
                    // The message includes the temporary id, real id and ETag so the failing
                    // mapping can be identified.
                    throw new SynchronisationServiceException(
                                                              string
                                                                  .Format(
                                                                          "unable to update property value from id mapping ('{0}', '{1}', '{2}')",
                                                                          idMapping.TempId,
                                                                          idMapping.RealId,
                                                                          idMapping.ETag));
                }
            }
            Log.Debug(m => m("... finished processing property value id-mappings."));
        }

        /// <summary>
        /// Pulls all master data from the backend and merges it into the local database. A null
        /// userId throws synchronously, and everything else, including the service information
        /// refresh, runs in the returned task. Cancellation is checked between steps up to the
        /// database phase, which then runs in one transaction that is rolled back on any exception.
        /// </summary>
        public Task UpdateLocalData(
                                    ISynchronisationDialog synchronisationDialog,
                                    string userId,
                                    string sessionId,
                                    CancellationToken cancellationToken)
        {
            if (userId == null) throw new ArgumentNullException("userId");

            return Task.Run(
                            async () =>
                            {
                                // Check if task was cancelled.
                                if (cancellationToken.IsCancellationRequested)
                                {
                                    return;
                                }

                                // Mostly to make sure we know the API version:
                                await UpdateServiceInformation();

                                // Built after the service information refresh, so an unreachable
                                // backend ends the task before the local user is looked up.
                                var facade = CreateObservationApiFacade();
                                var crc = CreateBasicAuthenticationHttpClientFactory(userId);

                                // begin download data
                                Task<IEnumerable<DataTransferObjects.PropertyType>> propertyTypesTask;
                                Task<IEnumerable<DataTransferObjects.PropertySet>> propertySetsTask;
                                Task<IEnumerable<DataTransferObjects.Property>> propertiesTask;
                                Task<IEnumerable<DataTransferObjects.CodeTable>> codeTablesTask;
                                Task<IEnumerable<DataTransferObjects.ObservationRound>> observationRoundsTask;
                                Task<IEnumerable<DataTransferObjects.Sheet>> sheetsTask;
                                Task<IEnumerable<DataTransferObjects.Item>> itemsTask;
                                Task<IEnumerable<DataTransferObjects.Photo>> photosTask;
                                // The session scope covers starting and waiting for all eight
                                // downloads. It is disposed before conversion starts, including on
                                // the early returns below.
                                using (new SessionManager(crc, sessionId))
                                {
                                    // All eight requests start at once and run concurrently; none
                                    // is awaited until WaitAll.
                                    propertyTypesTask = facade.PropertyTypes(crc);
                                    propertySetsTask = facade.PropertySets(crc);
                                    propertiesTask = facade.Properties(crc);
                                    codeTablesTask = facade.CodeTables(crc);
                                    observationRoundsTask = facade.ObservationRounds(crc);
                                    sheetsTask = facade.Sheets(crc);
                                    itemsTask = facade.Items(crc);
                                    photosTask = facade.Photos(crc);

                                    // The status message is shown only after every request has
                                    // been started.
                                    synchronisationDialog.UpdateMessage("Downloading latest data from server...");

                                    // Check if task was cancelled.
                                    if (cancellationToken.IsCancellationRequested)
                                    {
                                        // Returning here leaves the started downloads running
                                        // without waiting for them.
                                        return;
                                    }

                                    // Each wrapper logs elapsed time and status and passes the
                                    // result through. Waiting on the wrappers also waits on the
                                    // original tasks.
                                    Task[] downloadTasks =
                                    {
                                        LogDownloadCompleted(propertyTypesTask, "property types"),
                                        LogDownloadCompleted(propertySetsTask, "property sets"),
                                        LogDownloadCompleted(propertiesTask, "properties"),
                                        LogDownloadCompleted(codeTablesTask, "code tables"),
                                        LogDownloadCompleted(observationRoundsTask, "observation rounds"),
                                        LogDownloadCompleted(sheetsTask, "sheets"),
                                        LogDownloadCompleted(itemsTask, "items"),
                                        LogDownloadCompleted(photosTask, "photos")
                                    };

                                    try
                                    {
                                        // Cancellation throws OperationCanceledException, which is
                                        // handled below. A failed download throws
                                        // AggregateException, which is not caught and ends the
                                        // task.
                                        Task.WaitAll(downloadTasks, cancellationToken);
                                    }
                                    catch (OperationCanceledException) 
                                    {
                                        Log.Debug(m => m("Download tasks cancelled."));
                                        return;
                                    }
                                }

                                // Begin converting data
                                IEnumerable<PropertyType> propertyTypes;
                                PropertySetsMappingResult propertySetsMappingResult;
                                PropertiesMappingResult propertiesMappingResult;
                                CodeTableMappingResult codeTablesMappingResult;
                                ObservationRoundsMappingResult observationRoundsMappingResult;
                                SheetsMappingResult sheetMappingResult;
                                ItemsMappingResult itemsMappingResult;
                                PhotosMappingsResult photosMappingResult;
                                // Conversion handles one resource at a time. Each step is timed,
                                // then its finished task is disposed and cancellation is checked.
                                using (Log.TimedDebugLog(ms => $"** Converting completed in {ms} ms. **"))
                                {
                                    synchronisationDialog.UpdateMessage("Converting received data (property types) ...");
                                    using (Log.TimedDebugLog(ms => $"Converted property types in {ms} ms"))
                                    {
                                        // Result does not block here: WaitAll above only returns
                                        // once every task has completed successfully.
                                        propertyTypes = DtoMapper.FromDto(propertyTypesTask.Result);
                                    }
                                    Log.Debug(m => m("Received #{0} property types", propertyTypes.Count()));
                                    // Force the main object to cleanup directly 
                                    propertyTypesTask.Dispose();

                                    // Check if task was cancelled.
                                    if (cancellationToken.IsCancellationRequested)
                                    {
                                        return;
                                    }

                                    synchronisationDialog.UpdateMessage("Converting received data (property sets) ...");
                                    using (Log.TimedDebugLog(ms => $"Converted property sets in {ms} ms"))
                                    {
                                        // Property set conversion yields both the sets and their
                                        // set-property links, which are written separately below.
                                        propertySetsMappingResult = DtoMapper.FromDto(propertySetsTask.Result);
                                    }
                                    Log.Debug(m => m("Received #{0} property sets", propertySetsMappingResult.PropertySets.Count()));
                                    // Force the main object to cleanup directly 
                                    propertySetsTask.Dispose();

                                    // Check if task was cancelled.
                                    if (cancellationToken.IsCancellationRequested)
                                    {
                                        return;
                                    }

                                    synchronisationDialog.UpdateMessage("Converting received data (properties) ...");
                                    using (Log.TimedDebugLog(ms => $"Converted properties in {ms} ms"))
                                    {
                                        // Property conversion yields the properties and their
                                        // constraints, which are also written separately.
                                        propertiesMappingResult = DtoMapper.FromDto(propertiesTask.Result);
                                    }
                                    Log.Debug(m => m("Received #{0} properties", propertiesMappingResult.Properties.Count()));
                                    // Force the main object to cleanup directly 
                                    propertiesTask.Dispose();

                                    // Check if task was cancelled.
                                    if (cancellationToken.IsCancellationRequested)
                                    {
                                        return;
                                    }

                                    synchronisationDialog.UpdateMessage("Converting received data (code tables) ...");
                                    using (Log.TimedDebugLog(ms => $"Converted code tables in {ms} ms"))
                                    {
                                        // Code table conversion yields the tables and their values
                                        // as two lists.
                                        codeTablesMappingResult = DtoMapper.FromDto(codeTablesTask.Result);
                                    }
                                    Log.Debug(m => m("Received #{0} code tables", codeTablesMappingResult.CodeTables.Count()));
                                    // Force the main object to cleanup directly 
                                    codeTablesTask.Dispose();

                                    // Check if task was cancelled.
                                    if (cancellationToken.IsCancellationRequested)
                                    {
                                        return;
                                    }

                                    synchronisationDialog.UpdateMessage("Converting received data (observation rounds) ...");
                                    using (Log.TimedDebugLog(ms => $"Converted observation rounds in {ms} ms"))
                                    {
                                        observationRoundsMappingResult = DtoMapper.FromDto(observationRoundsTask.Result);
                                    }
                                    Log.Debug(
                                              m =>
                                              m("Received #{0} observation rounds", observationRoundsMappingResult.ObservationRounds.Count()));
                                    // Force the main object to cleanup directly 
                                    observationRoundsTask.Dispose();

                                    // Check if task was cancelled.
                                    if (cancellationToken.IsCancellationRequested)
                                    {
                                        return;
                                    }

                                    synchronisationDialog.UpdateMessage("Converting received data (sheets) ...");
                                    using (Log.TimedDebugLog(ms => $"Converted sheets in {ms} ms"))
                                    {
                                        sheetMappingResult = DtoMapper.FromDto(sheetsTask.Result);
                                    }
                                    Log.Debug(m => m("Received #{0} sheets", sheetMappingResult.Sheets.Count()));
                                    // Force the main object to cleanup directly 
                                    sheetsTask.Dispose();

                                    // Check if task was cancelled.
                                    if (cancellationToken.IsCancellationRequested)
                                    {
                                        return;
                                    }

                                    synchronisationDialog.UpdateMessage("Converting received data (items) ...");
                                    using (Log.TimedDebugLog(ms => $"Converted items in {ms} ms"))
                                    {
                                        // Item DTOs are copied into an array before mapping. The
                                        // result feeds items, proxy users, item property photos,
                                        // property values, values and extra infos below.
                                        itemsMappingResult = DtoMapper.FromDto(itemsTask.Result.ToArray());
                                    }
                                    Log.Debug(m => m("Received #{0} items", itemsMappingResult.Items.Length));
                                    // Force the main object to cleanup directly 
                                    itemsTask.Dispose();

                                    // Check if task was cancelled.
                                    if (cancellationToken.IsCancellationRequested)
                                    {
                                        return;
                                    }

                                    synchronisationDialog.UpdateMessage("Converting received data (photos) ...");
                                    using (Log.TimedDebugLog(ms => $"Converted photos in {ms} ms"))
                                    {
                                        // Photo conversion yields the photos and the proxy users
                                        // who own them.
                                        photosMappingResult = DtoMapper.FromDto(photosTask.Result);
                                    }
                                    Log.Debug(m => m("Received #{0} photos", photosMappingResult.Photos.Count()));
                                    // Force the main object to cleanup directly 
                                    photosTask.Dispose();

                                    // Check if task was cancelled.
                                    if (cancellationToken.IsCancellationRequested)
                                    {
                                        return;
                                    }
                                }

                                // Begin processing data
                                using (Log.TimedDebugLog(ms => $"** Processing completed in {ms} ms. **"))
                                {
                                    // The context receives DeletePhotoFileFunction as a callback
                                    // for any photos it removes while merging.
                                    using (var dbContext = DbContextFactory.Create(DeletePhotoFileFunction))
                                    {
                                        // One explicit transaction spans every write below, and
                                        // Commit happens only after the last step.
                                        dbContext.BeginTransaction();
                                        try
                                        {
                                            synchronisationDialog.UpdateMessage("Processing property types...");
                                            // Processing order: property types, code tables and
                                            // their values, property sets, properties,
                                            // set-property links, constraints, users, observation
                                            // rounds, sheets, items, sheet items, photos, item
                                            // property photos, property values, extra infos. Each
                                            // predicate is built for one incoming record and
                                            // matches the stored row by its id.
                                            InsertOrUpdateMasterData(
                                                                     dbContext,
                                                                     propertyTypes,
                                                                     itemInDb =>
                                                                     (itemToUpdateOrInsert =>
                                                                      itemInDb.PropertyTypeId ==
                                                                      itemToUpdateOrInsert.PropertyTypeId));

                                            synchronisationDialog.UpdateMessage("Processing code tables...");
                                            InsertOrUpdateMasterData(
                                                                     dbContext,
                                                                     codeTablesMappingResult.CodeTables,
                                                                     itemInDb =>
                                                                     (itemToUpdateOrInsert =>
                                                                      itemInDb.CodeTableId == itemToUpdateOrInsert.CodeTableId));

                                            synchronisationDialog.UpdateMessage("Processing code table values...");
                                            InsertOrUpdateMasterData(
                                                                     dbContext,
                                                                     codeTablesMappingResult.CodeTableValues,
                                                                     itemInDb =>
                                                                     (itemToUpdateOrInsert =>
                                                                      itemInDb.CodeTableValueId == itemToUpdateOrInsert.CodeTableValueId));

                                            synchronisationDialog.UpdateMessage("Processing property sets...");
                                            InsertOrUpdateMasterData(
                                                                     dbContext,
                                                                     propertySetsMappingResult.PropertySets,
                                                                     itemInDb =>
                                                                     (itemToUpdateOrInsert =>
                                                                      itemInDb.PropertySetId == itemToUpdateOrInsert.PropertySetId));

                                            synchronisationDialog.UpdateMessage("Processing properties...");
                                            InsertOrUpdateMasterData(
                                                                     dbContext,
                                                                     propertiesMappingResult.Properties,
                                                                     itemInDb =>
                                                                     (itemToUpdateOrInsert =>
                                                                      itemInDb.PropertyId == itemToUpdateOrInsert.PropertyId));

                                            synchronisationDialog.UpdateMessage("Processing property set properties...");
                                            // Link rows have no single id, so they are matched on
                                            // both property set id and property id.
                                            InsertOrUpdateMasterData(
                                                                     dbContext,
                                                                     propertySetsMappingResult.PropertySetProperties,
                                                                     itemInDb =>
                                                                     (itemToUpdateOrInsert =>
                                                                      itemInDb.PropertySetId == itemToUpdateOrInsert.PropertySetId
                                                                      && itemInDb.PropertyId == itemToUpdateOrInsert.PropertyId));

                                            synchronisationDialog.UpdateMessage("Processing property constraints...");
                                            // Constraints are written with InsertOrReplace
                                            // directly, without the find-then-update path.
                                            foreach (var propertyConstraints in propertiesMappingResult.PropertyConstraints)
                                            {
                                                dbContext.InsertOrReplace(propertyConstraints);
                                            }

                                            synchronisationDialog.UpdateMessage("Processing users...");
                                            // Proxy users come from both the item and the photo
                                            // payloads. Each entry is written, so a user present
                                            // in both is written twice.
                                            InsertProxyUsers(dbContext, itemsMappingResult.Users);
                                            InsertProxyUsers(dbContext, photosMappingResult.Users);

                                            synchronisationDialog.UpdateMessage("Processing observation rounds...");
                                            // The placeholder container is ensured before
                                            // observation rounds are merged and before item
                                            // property photos are pointed at it below.
                                            dbContext.EnsureSingleValuePropertyContainerExists();
                                            InsertOrUpdateMasterData(
                                                                     dbContext,
                                                                     observationRoundsMappingResult.ObservationRounds,
                                                                     itemInDb =>
                                                                     (itemToUpdateOrInsert =>
                                                                      itemInDb.ObservationRoundId
                                                                      == itemToUpdateOrInsert.ObservationRoundId));

                                            synchronisationDialog.UpdateMessage("Processing sheets...");
                                            InsertOrUpdateMasterData(
                                                                     dbContext,
                                                                     sheetMappingResult.Sheets,
                                                                     itemInDb =>
                                                                     (itemToUpdateOrInsert =>
                                                                      itemInDb.SheetId == itemToUpdateOrInsert.SheetId));

                                            var itemstext = Translator.Translate(_settings.ApplicationName, "items", false);

                                            synchronisationDialog.UpdateMessage("Processing {0}...", itemstext);
                                            // Items is an array, so this call resolves to the
                                            // Item[] overload, which writes top-level items before
                                            // child items.
                                            InsertOrUpdateMasterData(
                                                                     dbContext,
                                                                     itemsMappingResult.Items,
                                                                     itemInDb =>
                                                                     (itemToUpdateOrInsert =>
                                                                      itemInDb.ItemId == itemToUpdateOrInsert.ItemId));

                                            synchronisationDialog.UpdateMessage("Processing sheet items...");
                                            // With no predicate, sheet items go through the object
                                            // overload, which calls InsertOrReplace for each row.
                                            InsertOrUpdateMasterData(dbContext, sheetMappingResult.SheetItems);

                                            var subitemstext = Translator.Translate(_settings.ApplicationName, "subitems", false);

                                            synchronisationDialog.UpdateMessage("Processing {0}...", subitemstext);
                                            // Runs after sheet items are written, as a separate
                                            // context step with no downloaded input.
                                            dbContext.UpdateSheetItemSubitems();

                                            synchronisationDialog.UpdateMessage("Processing photos...");
                                            // Photos keep any locally stored file name, so a file
                                            // downloaded earlier stays linked.
                                            InsertOrUpdateMasterDataPhotos(dbContext, photosMappingResult.Photos);

                                            synchronisationDialog.UpdateMessage("Processing item property photos...");
                                            // Replace the observationRoundId with a valid id - nulls are not allowed to be synched.
                                            // Ideally a null-observation round should not be created, but that's another issue.
                                            foreach (var ipp in itemsMappingResult.ItemPropertyPhotos)
                                            {
                                                // Example: a link with a null ObservationRoundId is
                                                // stored under
                                                // DbContext.SingleValuePropertyContainerId, and
                                                // uploads turn it back into null.
                                                ipp.ObservationRoundId = ipp.ObservationRoundId ?? DbContext.SingleValuePropertyContainerId;
                                            }
                                            // The links are reconciled for this user only, after
                                            // the placeholder substitution.
                                            ProcessItemPropertyPhotos(dbContext, userId, itemsMappingResult.ItemPropertyPhotos);

                                            synchronisationDialog.UpdateMessage("Processing property values ({0})...", itemsMappingResult.PropertyValues.Length);
                                            // map property values from mapping-result
                                            for (var i = 0; i < itemsMappingResult.PropertyValues.Length; i++)
                                            {
                                                // Each property value takes its Value from the
                                                // Values dictionary, keyed by PropertyValueId. A
                                                // missing key throws and rolls back the whole merge.
                                                var propertyValue = itemsMappingResult.PropertyValues[i];
                                                Value actualValue;
                                                if (!itemsMappingResult.Values.TryGetValue(propertyValue.PropertyValueId, out actualValue))
                                                {
                                                    throw new SynchronisationServiceException(
                                                                                              $"unable to find actual value for property value '{propertyValue.PropertyValueId}'");
                                                }
                                                // remove value from dictionary
                                                itemsMappingResult.Values.Remove(propertyValue.PropertyValueId);
                                                // Entries are removed as they are used, so a second
                                                // property value with the same id finds nothing and
                                                // throws. Example: ids a and b with Values {a, b}
                                                // leave the dictionary empty.
                                                propertyValue.Value = actualValue;
                                            }
                                            // Explicitly request for GC
                                            itemsMappingResult.Values = null;

                                            // The timed log reads PropertyValues.Length, which
                                            // clearing Values does not change.
                                            using (Log.TimedDebugLog(ms => $"processed #{itemsMappingResult.PropertyValues.Length} property values in {ms} ms."))
                                            {
                                                // Written in one call for this user, after items and
                                                // photos have been merged.
                                                dbContext.ProcessPropertyValues(userId, itemsMappingResult.PropertyValues);
                                            }

                                            synchronisationDialog
                                                .UpdateMessage(
                                                               "Processing extra info values ({0})...",
                                                               itemsMappingResult.ExtraInfos.Length);
                                            // Extra info values are applied for the same user
                                            // after the property values.
                                            dbContext.UpdateItemExtraInfoValues(userId, itemsMappingResult.ExtraInfos);

                                            synchronisationDialog.UpdateMessage("Checking local changes...");
                                            using (Log.TimedDebugLog(ms => $"updated local changes in {ms} ms."))
                                            {
                                                // Recomputed after every merge step, so rows touched
                                                // by the download are checked again before Commit.
                                                dbContext.UpdateHasLocalChangesFlags();
                                            }

                                            // Reached only when every step above succeeded.
                                            dbContext.Commit();
                                        }
                                        catch
                                        {
                                            // Rollback and then a bare rethrow, so the task ends
                                            // with the original exception.
                                            dbContext.Rollback();
                                            throw;
                                        }
                                    }
                                }
                            });
        }

        /// <summary>
        /// Wraps a download task so that its completion is logged at info level with elapsed
        /// milliseconds and final status, plus the exception when it failed, and then returns the
        /// same result. Reading Result on a failed or cancelled task rethrows, so the wrapper fails
        /// as well.
        /// </summary>
        private Task<T> LogDownloadCompleted<T>(Task<T> task, string resourceName)
        {
            // The clock starts when the wrapper is created, not when the task itself started.
            var start = DateTime.Now;
            // ContinueWith without options runs after success, failure or cancellation alike.
            return task.ContinueWith(
                                     t =>
                                     {
                                         var end = DateTime.Now;
                                         if (task.IsFaulted && task.Exception != null)
                                         {
                                             Log.Info(
                                                      m =>
                                                      m("Download '{0}' completed in '{1}' ms. with status '{2}'.",
                                                        resourceName,
                                                        (end - start).TotalMilliseconds,
                                                        task.Status),
                                                      task.Exception);
                                         }
                                         else
                                         {
                                             Log.Info(
                                                      m =>
                                                      m("Download '{0}' completed in '{1}' ms. with status '{2}'.",
                                                        resourceName,
                                                        (end - start).TotalMilliseconds,
                                                        task.Status));
                                         }

                                         return task.Result;
                                     });
        }

        /// <summary>
        /// Item overload: writes items without a parent first, then items with a parent, each
        /// through InsertOrUpdateEntity. There are only two passes, so among items that have a
        /// parent the input order decides which is written first.
        /// </summary>
        private void InsertOrUpdateMasterData(DbContext dbContext, Item[] itemsToInsertOrUpdate, Func<Item, Expression<Func<Item, bool>>> findPredicate)
        {
            // NOTE: since we reference items by id in other entities, we must make sure they are always inserted first.
            foreach (var item in itemsToInsertOrUpdate.Where(x => x.ParentItemId == null))
            {
                InsertOrUpdateEntity(dbContext, item, findPredicate);
            }
            foreach (var item in itemsToInsertOrUpdate.Where(x => x.ParentItemId != null))
            {
                InsertOrUpdateEntity(dbContext, item, findPredicate);
            }
        }

        /// <summary>
        /// Generic merge: each record is looked up with the predicate built for it and then updated
        /// or inserted. An exception from InsertOrUpdateEntity stops the loop.
        /// </summary>
        public void InsertOrUpdateMasterData<T>(
                                                DbContext dbContext,
                                                IEnumerable<T> itemsToInsertOrUpdate,
                                                Func<T, Expression<Func<T, bool>>> findPredicate)
            where T : class, IHasETag, new()
        {
            foreach (var item in itemsToInsertOrUpdate)
            {
                InsertOrUpdateEntity(dbContext, item, findPredicate);
            }
        }

        /// <summary>
        /// Looks up the stored row with the record-specific predicate and either updates it,
        /// passing CheckETagOnUpdate, or inserts the incoming record. The incoming object, not the
        /// stored one, is what gets written. Find failures, SQLite errors from Update and any
        /// insert failure are wrapped in SynchronisationServiceException, while other update
        /// exceptions propagate unchanged.
        /// </summary>
        public void InsertOrUpdateEntity<T>(
                                            DbContext dbContext,
                                            T itemToInsertOrUpdate,
                                            Func<T,
                                                Expression<Func<T, bool>>> findPredicate)
            where T : class, IHasETag, new()
        {
            T itemInDb;
            try
            {
                // findPredicate is a factory: called with the incoming record, it returns an
                // expression that compares stored rows with that record's key.
                itemInDb = dbContext.Find(findPredicate(itemToInsertOrUpdate));
            }
            catch (Exception e)
            {
                throw new SynchronisationServiceException(string.Format("Unable to insert or update '{0}': {1}", typeof(T).FullName, itemToInsertOrUpdate),
                                                          e);
            }

            // The stored row only decides between update and insert; its values are not merged
            // into the incoming record.
            if (itemInDb != null)
            {
                // update

                try
                {
                    dbContext.Update(itemToInsertOrUpdate, CheckETagOnUpdate);
                }
                catch (SQLite.SQLiteException ex)
                {
                    // SafeGetErrorMessage is read from the context to include the database's own
                    // error text.
                    var errorMessage = string.Format("unable to update '{0}': '{1}'", itemToInsertOrUpdate.GetType(), dbContext.SafeGetErrorMessage());

                    Log.Error(m => m(errorMessage), ex);
                    throw new SynchronisationServiceException(errorMessage, ex);
                }
            }
            else
            {
                // insert
                try
                {
                    dbContext.Insert(itemToInsertOrUpdate);
                }
                catch (DbContextException e)
                {
                    // A DbContextException keeps its own message, with the record's ToString
                    // appended.
                    var errorMessage = string.Format("{0}: {1}", e.Message, itemToInsertOrUpdate);
                    Log.Error(m => m(errorMessage), e);
                    throw new SynchronisationServiceException(errorMessage, e);
                }
                catch (Exception e)
                {
                    var errorMessage = string.Format("unable to insert '{0}' ('{1}'): '{2}'",
                                                     typeof(T),
                                                     itemToInsertOrUpdate,
                                                     e.Message);
                    Log.Error(m => m(errorMessage), e);
                    throw new SynchronisationServiceException(errorMessage, e);
                }
            }
        }

        /// <summary>
        /// Reconciles downloaded photo links for a user in a fixed sequence: begin, process each
        /// link, write all links with InsertOrReplace, end. The begin and end calls bracket both
        /// the per-link calls and the writes, so the four steps must stay in this order.
        /// </summary>
        private void ProcessItemPropertyPhotos(DbContext ctx, string userId, ItemPropertyPhoto[] itemPropertyPhotos)
        {
            ctx.BeginProcessItemPropertyPhotos(userId);

            foreach (var ipp in itemPropertyPhotos)
            {
                ctx.ProcessItemPropertyPhoto(userId, ipp.ItemId, ipp.PropertyId, ipp.ObservationRoundId, ipp.PhotoId);
            }

            // A two-argument call with an array resolves to the object overload, so every link is
            // written with InsertOrReplace.
            InsertOrUpdateMasterData(ctx, itemPropertyPhotos);

            ctx.EndProcessItemPropertyPhotos(userId);
        }

        /// <summary>
        /// Writes each proxy user with InsertOrReplaceProxyUser. An exception stops the loop and,
        /// inside UpdateLocalData, rolls back the merge.
        /// </summary>
        private void InsertProxyUsers(
                                      DbContext ctx,
                                      // ReSharper disable once ParameterTypeCanBeEnumerable.Local
                                      IEnumerable<ProxyUser> proxyUsers)
        {
            foreach (var proxyUser in proxyUsers)
            {
                ctx.InsertOrReplaceProxyUser(proxyUser);
            }
        }

        /// <summary>
        /// Writes each object with InsertOrReplace and wraps a failure with the runtime type and
        /// ToString of the failing row. UpdateLocalData uses it for sheet items and item property
        /// photos, which have no predicate.
        /// </summary>
        private void InsertOrUpdateMasterData(DbContext dbContext, IEnumerable<object> items)
        {
            foreach (var item in items)
            {
                try
                {
                    dbContext.InsertOrReplace(item);
                }
                catch (Exception e)
                {
                    throw new SynchronisationServiceException(string.Format("Unable to insert or update '{0}': {1}", item.GetType(), item), e);
                }
            }
        }

        /// <summary>
        /// Writes downloaded photos with InsertOrReplace after copying FileName from any stored row
        /// with the same PhotoId onto the incoming photo. Example: a photo downloaded earlier as
        /// 'p42.jpg' keeps that name, and the payload's own FileName is overwritten.
        /// </summary>
        private void InsertOrUpdateMasterDataPhotos(DbContext dbContext, IEnumerable<Photo> photos)
        {
            foreach (var photo in photos)
            {
                string photoId = photo.PhotoId;
                // One lookup per photo inside the open transaction.
                var storedPhoto = dbContext.Find<Photo>(p => p.PhotoId == photoId);
                if (storedPhoto != null)
                    photo.FileName = storedPhoto.FileName;

                try
                {
                    dbContext.InsertOrReplace(photo);
                }
                catch (Exception e)
                {
                    // The first failing photo stops the loop and, inside UpdateLocalData, rolls
                    // back the merge.
                    throw new SynchronisationServiceException(string.Format("Unable to insert or update '{0}': {1}", photo.GetType(), photo), e);
                }
            }
        }

        /// <summary>
        /// Passes Settings.BackendUri to UriValidator.Validate; it is virtual so a subclass can
        /// change or skip the check.
        /// </summary>
        protected virtual void ValidateBackendUri()
        {
            UriValidator.Validate(Settings.BackendUri);
        }

        /// <summary>
        /// The backend URI check runs before every unauthenticated client factory is built,
        /// including the one for the log manager, while the backendUri argument itself is passed on
        /// unchecked.
        /// </summary>
        protected virtual ICreateHttpClient CreateUnauthenticatedHttpClientFactory(string backendUri, TimeSpan connectionTimeout, string apiKey)
        {
            ValidateBackendUri();

            return new UnauthenticatedHttpClientFactory(backendUri, connectionTimeout, apiKey);
        }

        /// <summary>
        /// Builds an authenticated client factory from the locally stored user: the password saved
        /// at online sign-in is decrypted with the username and DeviceId. Lookup failures and a
        /// missing user both become SynchronisationServiceException, and the URI check runs first.
        /// </summary>
        protected virtual ICreateHttpClient CreateBasicAuthenticationHttpClientFactory(string userId)
        {
            ValidateBackendUri();

            User user;

            try
            {
                using (var dbContext = DbContextFactory.Create())
                {
                    user = dbContext.GetUser(userId);
                }
            }
            catch (Exception exception)
            {
                // The user id is included in the message; the query exception becomes the inner
                // exception.
                var errorMessage = string.Format("Unable to query user '{0}'.", userId);
                Log.Error(m => m(errorMessage), exception);
                throw new SynchronisationServiceException(errorMessage, exception);
            }

            if (user == null)
            {
                // No local row for userId stops here, before any network call.
                throw new SynchronisationServiceException(string.Format("User '{0}' not found.", userId));
            }

            // Decrypted with the same username and DeviceId inputs that SigninOnline used to
            // encrypt it.
            var decryptedPassword = RijndaelManagedEncryption.Decrypt(user.Password,
                                                                      user.Username, Settings.DeviceId);

            // Carries the same backend URI, timeout and API key as the unauthenticated factory,
            // plus the user's credentials.
            return new BasicHttpAuthenticationHttpClientFactory(
                                                                   Settings.BackendUri,
                                                                   Settings.ConnectionTimeout,
                                                                   user.Username,
                                                                   decryptedPassword,
                                                                   Settings.ApiKey);
        }

        /// <summary>
        /// A subclass can return another IObservationApiFacade. A new facade is created for each
        /// operation.
        /// </summary>
        protected virtual IObservationApiFacade CreateObservationApiFacade()
        {
            return new ObservationApiFacade();
        }

        #region Nested type: SynchronizationServiceUploadArgs

        /// <summary>
        /// Read-only bundle of the values that both upload steps need, built once per Synchronize
        /// call.
        /// </summary>
        private class UploadArgs
        {
            private readonly ISynchronisationDialog _synchronisationDialog;
            private readonly string _userId;
            private readonly CancellationToken _cancellationToken;
            private readonly IObservationApiFacade _facade;
            private readonly ICreateHttpClient _createRestClient;
            private readonly string _sessionId;

            /// <summary>
            /// Arguments are stored as given, with no null checks.
            /// </summary>
            public UploadArgs(
                              ISynchronisationDialog synchronisationDialog,
                              string userId,
                              IObservationApiFacade facade,
                              ICreateHttpClient createRestClient,
                              string sessionId,
                              CancellationToken cancellationToken)
            {
                _synchronisationDialog = synchronisationDialog;
                _userId = userId;
                _facade = facade;
                _createRestClient = createRestClient;
                _sessionId = sessionId;
                _cancellationToken = cancellationToken;
            }

            public ISynchronisationDialog SynchronisationDialog => _synchronisationDialog;

            public string UserId => _userId;

            public IObservationApiFacade Facade => _facade;

            public ICreateHttpClient CreateRestClient => _createRestClient;

            public string SessionId => _sessionId;

            public CancellationToken CancellationToken => _cancellationToken;
        }

        #endregion
    }
}
