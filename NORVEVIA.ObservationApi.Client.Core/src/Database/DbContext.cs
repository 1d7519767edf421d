using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using NORVEVIA.ObservationApi.Client.Core.Interfaces;
using NORVEVIA.ObservationApi.Client.Core.Logging;
using NORVEVIA.ObservationApi.Client.Core.Models;
using SQLite;

namespace NORVEVIA.ObservationApi.Client.Core.Database
{
    /// <summary>
    /// Database context class.
    /// </summary>
    public class DbContext : IDisposable
    {
        /// <summary>
        /// Id of the ObservationRound entity that is used for single value property values.
        /// </summary>
        public const string SingleValuePropertyContainerId = "d7b5e0f6-c858-414b-bf24-cb24029f45b1";

        private static readonly ILogger Log = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Static, so every DbContext in the process shares this one lock, including the
        /// short-lived context that TryGetApplicationInfoValue opens. Monitor locks are reentrant,
        /// so locked public methods can call other locked ones on the same thread, as InsertSubitem
        /// does with Insert and Execute.
        /// </summary>
        private static readonly object LockObject = new object();

        /// <summary>
        /// Built on first lookup instead of in the constructor, so the virtual
        /// RegisterCustomValueStrategies hook runs on a fully constructed derived object whose own
        /// fields and constructor body have already run. Lazy's default mode also makes sure the
        /// map is built only once even if two threads ask at the same time.
        /// </summary>
        private readonly Lazy<Dictionary<string, IGetValueStrategy>> _lazyValueStrategyMap;
        /// <summary>
        /// Same deferred construction as the value map, for the constraint strategies used by
        /// GetPropertiesForSheet and GetPropertiesForSheetImpl; RegisterCustomConstraintsStrategies
        /// runs on the first lookup.
        /// </summary>
        private readonly Lazy<Dictionary<string, IGetPropertyConstraintsStrategy>> _lazyPropertyConstraintsStrategyMap;
        private readonly SQLiteConnection _connection;
        private readonly Dictionary<Type, PrimaryKeyColumnMap> _primaryKeyColumnMappings = new Dictionary<Type, PrimaryKeyColumnMap>();
        /// <summary>
        /// Optional callback that DeleteUnusedPhotos calls with each Photo row no longer linked by
        /// any ItemPropertyPhoto, before those rows are deleted. When it is null the rows are still
        /// deleted and only a warning is logged.
        /// </summary>
        private readonly Action<Photo> _deletePhotoFunction;

        /// <summary>
        /// The connection.
        /// </summary>
        protected SQLiteConnection Connection => this._connection;


        #region ctor

        /// <summary>
        /// Creates a new instance of the context class.
        /// </summary>
        /// <param name="databasePath">The database connection string.</param>
        /// <param name="deletePhotoFunction"></param>
        public DbContext(string databasePath, Action<Photo> deletePhotoFunction = null)
        {
            // In sqlite-net the second argument makes DateTime columns be stored as ticks, the
            // same form BindPropertyValueToStatement uses when it binds ObservationDateTime.Ticks
            // by hand.
            this._connection = new SQLiteConnection(databasePath, true);

            this._connection.Execute("PRAGMA foreign_keys=ON;");

            this._lazyValueStrategyMap = new Lazy<Dictionary<string, IGetValueStrategy>>(this.CreateValueStrategyMap);
            this._lazyPropertyConstraintsStrategyMap =
                new Lazy<Dictionary<string, IGetPropertyConstraintsStrategy>>(this.CreatePropertyConstraintsStrategyMap);
            this._deletePhotoFunction = deletePhotoFunction;
        }

        /// <summary>
        /// Maps each built-in property type id to a GenericGetValueStrategy over that type's value
        /// entity. Entries from the subclass hook are copied in afterwards with the indexer, so a
        /// custom key that matches a built-in one replaces it. For example, registering
        /// PropertyTypeConstants.String swaps out GenericGetValueStrategy&lt;StringValue&gt; for
        /// every String property.
        /// </summary>
        private Dictionary<string, IGetValueStrategy> CreateValueStrategyMap()
        {
            var strategyMap = new Dictionary<string, IGetValueStrategy>
            {
                {PropertyTypeConstants.Integer, new GenericGetValueStrategy<IntegerValue>()},
                {PropertyTypeConstants.String, new GenericGetValueStrategy<StringValue>()},
                {PropertyTypeConstants.Boolean, new GenericGetValueStrategy<BooleanValue>()},
                {PropertyTypeConstants.Datetime, new GenericGetValueStrategy<DatetimeValue>()},
                {PropertyTypeConstants.Decimal, new GenericGetValueStrategy<DecimalValue>()},
                {PropertyTypeConstants.Codetablevalue, new GenericGetValueStrategy<CodeTableValueValue>()},
            };

            // The hook gets its own empty dictionary, so it can't see or remove built-in entries.
            // It can only add new keys or, through the merge below, shadow existing ones.
            var customStrategyMap = new Dictionary<string, IGetValueStrategy>();
            this.RegisterCustomValueStrategies(customStrategyMap);
            foreach (var customStrategy in customStrategyMap)
            {
                strategyMap[customStrategy.Key] = customStrategy.Value;
            }

            return strategyMap;
        }

        /// <summary>
        /// Builds the constraint strategy map. Boolean and Datetime share the
        /// NullGetPropertyConstraintsStrategy instance, and of the built-in generic entries only
        /// Codetablevalue is built with true. Custom entries are merged the same way as for values,
        /// with later keys overwriting built-in ones.
        /// </summary>
        private Dictionary<string, IGetPropertyConstraintsStrategy> CreatePropertyConstraintsStrategyMap()
        {
            var strategyMap = new Dictionary<string, IGetPropertyConstraintsStrategy>
            {
                {PropertyTypeConstants.Integer, new GenericGetPropertyConstraintsStrategy<IntegerConstraints>(false)},
                {PropertyTypeConstants.String, new GenericGetPropertyConstraintsStrategy<StringConstraints>(false)},
                {PropertyTypeConstants.Decimal, new GenericGetPropertyConstraintsStrategy<DecimalConstraints>(false)},
                {PropertyTypeConstants.Boolean, NullGetPropertyConstraintsStrategy.Instance},
                {PropertyTypeConstants.Datetime, NullGetPropertyConstraintsStrategy.Instance},
                {PropertyTypeConstants.Codetablevalue, new GenericGetPropertyConstraintsStrategy<CodeTableValueConstraints>(true)},
            };

            // A separate dictionary again, so the subclass hook only supplies additions or
            // replacements and never edits the built-in map directly.
            var customStrategyMap = new Dictionary<string, IGetPropertyConstraintsStrategy>();
            this.RegisterCustomConstraintsStrategies(customStrategyMap);
            foreach (var customStrategy in customStrategyMap)
            {
                strategyMap[customStrategy.Key] = customStrategy.Value;
            }

            return strategyMap;
        }

        /// <summary>
        /// Registers custom value strategies.
        /// </summary>
        /// <param name="strategyMap">A strategy map to add new entries to.</param>
        protected virtual void RegisterCustomValueStrategies(IDictionary<string, IGetValueStrategy> strategyMap)
        {
        }

        /// <summary>
        /// Registers custom property constraints strategies.
        /// </summary>
        /// <param name="strategyMap">A strategy map to add new entries to.</param>
        protected virtual void RegisterCustomConstraintsStrategies(IDictionary<string, IGetPropertyConstraintsStrategy> strategyMap)
        {
        }

        /// <summary>
        /// Can be used when extending the db context to create custom tables.
        /// </summary>
        /// <param name="dbContext">The database context.</param>
        public virtual void CreateCustomValueTables(DbContext dbContext)
        {
        }
        #endregion

        /// <summary>
        /// Finds a given entity based on its primary key.
        /// </summary>
        /// <typeparam name="T">The type of the entity to find.</typeparam>
        /// <param name="predicate">The predicate to use in searching.</param>
        /// <returns>The found entity or null if not found.</returns>
        public T Find<T>(System.Linq.Expressions.Expression<Func<T, bool>> predicate) where T : new()
        {
            // sqlite-net turns the expression into a WHERE clause and returns the first matching
            // row, or default(T) (null for classes) when none matches. Taking the lock serializes
            // this read with every other use of the shared connection.
            lock (LockObject)
            {
                return this._connection.Find(predicate);
            }
        }

        /// <summary>
        /// Inserts an new object to the database.
        /// </summary>
        /// <param name="obj">The object to insert.</param>
        /// <returns>The number of inserted rows.</returns>
        public int Insert(object obj)
        {
            // Checked before the lock, so a null argument fails fast with ArgumentNullException
            // and never reaches sqlite-net.
            if (obj == null)
            {
                throw new ArgumentNullException("obj");
            }

            lock (LockObject)
            {
                // Insert is the locking entry point. InsertImpl is the unlocked body for callers
                // that already hold LockObject, such as InsertPropertyValueWrapperImpl.
                return this.InsertImpl(obj);
            }
        }

        private int InsertImpl(object obj)
        {
            try
            {
                // Returns sqlite-net's count of inserted rows. Only SQLiteException is caught and
                // wrapped below; any other exception passes through unchanged.
                return this._connection.Insert(obj);
            }
            catch (SQLiteException ex)
            {
                // The original SQLiteException becomes InnerException, which InsertPropertyValue
                // inspects to spot constraint failures. Example message: "unable to insert
                // 'Models.Item': <sqlite text> [Name (n)]", where the bracketed part comes from
                // SafeGetErrorMessage.
                throw new DbContextException(string.Format("unable to insert '{0}': {1}", obj.GetType(), this.SafeGetErrorMessage()), ex);
            }
        }

        /// <summary>
        /// Gets the latest error message for this database.
        /// </summary>
        public string SafeGetErrorMessage()
        {
            // Both helpers catch their own errors and return null, so building this text never
            // throws, even on a damaged handle. Results: text plus code gives "msg [Name (n)]", no
            // text gives "[Name (n)]", and if both reads fail the result is "[]".
            var errorMessage = this.SafeGetErrmsgImpl();
            var extendedError = this.SafeGetExtendedErrCodeImpl();

            if (string.IsNullOrEmpty(errorMessage))
            {
                return string.Format("[{0}]", extendedError);
            }

            return string.Format("{0} [{1}]", errorMessage, extendedError);
        }

        private string SafeGetErrmsgImpl()
        {
            try
            {
                // Reads the error text SQLite stores for this connection handle. Because calls are
                // serialized under LockObject, this is the text of the statement that just failed
                // in the calling method.
                return SQLite3.GetErrmsg(this._connection.Handle);
            }
            catch
            {
                return null;
            }
        }

        private string SafeGetExtendedErrCodeImpl()
        {
            try
            {
                // The extended code refines the primary result code, for example telling a unique
                // violation apart from a not-null violation, which both report Constraint as their
                // primary result.
                var extendedResult = SQLite3.ExtendedErrCode(this._connection.Handle);
                // Enum.GetName returns null when the integer isn't a defined member. That drives
                // the fallback chain: extended enum name, then primary Result name, then the bare
                // number, each formatted as "Name (n)" or just "n".
                var extendedResultName = Enum.GetName(typeof(SQLite3.ExtendedResult), extendedResult);
                if (!string.IsNullOrEmpty(extendedResultName))
                {
                    return string.Format("{0} ({1})", extendedResultName, (int)extendedResult);
                }

                // The same integer is looked up in the primary Result enum, because a plain code
                // that carries no extended detail may only be named there.
                var resultName = Enum.GetName(typeof(SQLite3.Result), (int)extendedResult);
                if (!string.IsNullOrEmpty(resultName))
                {
                    return string.Format("{0} ({1})", resultName, (int)extendedResult);
                }

                return string.Format("{0}", (int)extendedResult);
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Gets the default items container for a given user.
        /// </summary>
        /// <param name="userId">The id of the user to get the default items container for.</param>
        /// <returns>The default items container.</returns>
        public Item GetDefaultPropertyValueContainerItem(string userId)
        {
            // The id is derived per user by DbConstants. EnsureDefaultItemsContainerExists creates
            // an Item with this same id, so this lookup returns null until that method has run for
            // the user.
            var itemContainerIdForUser = DbConstants.GetDefaultsContainerId(userId);

            return this.Find<Item>(i => i.ItemId == itemContainerIdForUser);
        }

        /// <summary>
        /// Inserts an item as a subitem in a sheet (where the sheet contains the parent item of this one).
        /// </summary>
        /// <param name="item">The item to insert.</param>
        /// <returns>The number of inserted rows.</returns>
        public int InsertSubitem(Item item)
        {
            // The whole insert pair runs under one lock hold. The nested Insert and Execute calls
            // re-enter the same Monitor on this thread.
            lock (LockObject)
            {
                // Must come first: the INSERT ... SELECT below finds the parent through the new
                // Item row's ParentItemId. Its return value is not used; the method returns the
                // number of SheetItem rows added.
                this.Insert(item);

                // Adds one SheetItem row for every sheet that already lists the parent, copying
                // that row's SheetId and Sequence and marking it IsSubitem 1, HasLocalChanges 0,
                // ETag NULL. With no column list, the SELECT columns must follow SheetItem's
                // column order. Example: a parent on two sheets gives two rows and a return value
                // of 2; an item without a parent, or a parent on no sheet, gives 0.
                const string insertCommand = @"
                    INSERT INTO [SheetItem] 
                    SELECT 
                      si.SheetId, 
                      i.ItemId,
                      si.Sequence, 
                      1 IsSubitem, 
                      0 HasLocalChanges,
                      NULL ETag
                    FROM Item i 
                    INNER JOIN Item i2 ON i2.ItemId = i.ParentItemId
                    INNER JOIN SheetItem si ON si.ItemId = i2.ItemId
                    WHERE i.ItemId = ? ";

                return this.Execute(insertCommand, item.ItemId);
            }
        }

        /// <summary>
        /// Deletes a subitem.
        /// </summary>
        /// <param name="itemId">The id of the item to delete.</param>
        /// <returns>The number of deleted rows.</returns>
        public int DeleteSubitem(string itemId)
        {
            // The checks, all deletes and the photo cleanup run under one lock hold, so no other
            // call can touch the item's rows partway through.
            lock (LockObject)
            {

                // Re-enters the lock through Find. A missing row, a row that isn't a subitem, and
                // a row that isn't new each throw DbContextException before anything is deleted.
                var itemToDelete = this.Find<Item>(x => x.ItemId == itemId);

                if (itemToDelete == null)
                {
                    throw new DbContextException("item not found");
                }

                if (!itemToDelete.IsSubitem)
                {
                    throw new DbContextException("only subitems can be deleted");
                }

                // IsNewItem is cleared by UpdateItemFromIdMapping when a local item gets its
                // server id, so only subitems that have never been mapped pass this check.
                if (!itemToDelete.IsNewItem)
                {
                    throw new DbContextException("only locally added subitems can be deleted");
                }

                // Reused by every step. The value returned at the end is the count from the final
                // Item delete, so 1 on success.
                int rowsAffected;
                // The typed value rows go first: their filter reaches them through
                // PropertyValue.ItemId, so once the PropertyValue rows are deleted the subquery
                // would match nothing and these rows would stay behind.
                foreach (var tableName in ValueTableNames)
                {
                    const string deleteStatementTemplate = @"DELETE FROM {0} 
                    WHERE PropertyValueId IN (
                        SELECT pv.PropertyValueId 
                        FROM PropertyValue pv
                        WHERE pv.ItemId = ?
                    )";

                    // Only the table name is formatted into the SQL, and it comes from the fixed
                    // ValueTableNames list. The item id is always passed as a bound parameter.
                    var command = string.Format(deleteStatementTemplate, tableName);

                    try
                    {
                        // Uses _connection directly because LockObject is already held here. Any
                        // failure is logged and rethrown as DbContextException naming the table.
                        rowsAffected = this._connection.Execute(command, itemId);
                        Log.Debug(m => m("deleted # {0} '{1}' values", rowsAffected, tableName));
                    }
                    catch (Exception ex)
                    {
                        Log.Error(m => m("unable to delete '{0}' values", tableName), ex);
                        throw new DbContextException(string.Format("unable to delete '{0}' values", tableName), ex);
                    }
                }

                // delete property values
                try
                {
                    // Runs after the value tables for the reason given above. It removes every
                    // PropertyValue row of the item, whatever its round or flags.
                    rowsAffected = this._connection.Execute("DELETE FROM PropertyValue WHERE ItemId = ?", itemId);
                    Log.Debug(m => m("deleted # {0} property values", rowsAffected));
                }
                catch (Exception ex)
                {
                    Log.Error(m => m("unable to delete property values"), ex);
                    throw new DbContextException("unable to delete property values", ex);
                }

                // delete itempropertyphotos
                try
                {
                    // Photo links are removed before DeleteUnusedPhotos runs, so photos used only
                    // by this item become unlinked and are picked up by that cleanup.
                    rowsAffected = this._connection.Execute("DELETE FROM ItemPropertyPhoto WHERE ItemId = ?", itemId);
                    Log.Debug(m => m("deleted # {0} item property photos", rowsAffected));
                }
                catch (Exception ex)
                {
                    Log.Error(m => m("unable to delete item property photos"), ex);
                    throw new DbContextException("unable to delete item property photos", ex);
                }

                // delete sheetitems
                try
                {
                    // Removes the item from every sheet it was listed on, not only the sheet it
                    // was added through by InsertSubitem.
                    rowsAffected = this._connection.Execute("DELETE FROM SheetItem WHERE ItemId = ?", itemId);

                    Log.Debug(m => m("deleted # {0} sheet items", rowsAffected));
                }
                catch (Exception ex)
                {
                    Log.Error(m => m("unable to delete sheet items"), ex);
                    throw new DbContextException("unable to delete sheet items", ex);
                }

                // Hands each now-unlinked photo to the delete callback and then removes the Photo
                // rows. A failure here stops the method before the Item row is deleted.
                this.DeleteUnusedPhotos();

                // delete item
                try
                {
                    // The Item row is deleted last, after every other row this method finds
                    // through its ItemId.
                    rowsAffected = this._connection.Execute("DELETE FROM Item WHERE ItemId = ?", itemId);

                    Log.Debug(m => m("deleted # {0} items", rowsAffected));
                }
                catch (Exception ex)
                {
                    Log.Error(m => m("unable to delete items"), ex);
                    throw new DbContextException("unable to delete items", ex);
                }

                return rowsAffected;
            }
        }

        /// <summary>
        /// Inserts a property value.
        /// </summary>
        /// <param name="propertyValue">The property value to insert.</param>
        /// <returns>The number of inserted rows.</returns>
        public int InsertPropertyValue(PropertyValue propertyValue)
        {
            // Validation and both inserts run under one lock hold.
            lock (LockObject)
            {
                // Runs before any write. An unknown or mismatched value type throws
                // ApplicationException or InvalidOperationException, not DbContextException, and
                // leaves the database untouched.
                this.ValidatePropertyValue(propertyValue);

                int inserted;

                try
                {
                    // The PropertyValue row is inserted first and the typed value row, keyed by
                    // the same PropertyValueId, second. The method returns the count for the
                    // PropertyValue row only.
                    inserted = this.Insert(propertyValue);
                    this.Insert(propertyValue.Value);
                }
                catch (DbContextException ex)
                {
                    // InsertImpl wraps only SQLiteException, so a constraint failure shows up here
                    // as the wrapped exception's InnerException.
                    var sqliteEx = ex.InnerException as SQLiteException;
                    if (sqliteEx != null)
                    {
                        // A constraint failure is narrowed down by probing the referenced rows in
                        // a fixed order: Item, Property, ObservationRound, User. The first missing
                        // one throws, for example "'Property' not found", with the original
                        // exception as inner. If all four exist, the original exception is
                        // rethrown unchanged with its stack trace.
                        if (sqliteEx.Result == SQLite3.Result.Constraint)
                        {
                            // item id not found!?
                            this.AssertEntityExists<Item>(x => x.ItemId == propertyValue.ItemId, ex);

                            // property id not found!?
                            this.AssertEntityExists<Property>(x => x.PropertyId == propertyValue.PropertyId, ex);

                            // observation round id not found!?
                            this.AssertEntityExists<ObservationRound>(x => x.ObservationRoundId == propertyValue.ObservationRoundId, ex);

                            // user not found!?
                            this.AssertEntityExists<User>(x => x.UserId == propertyValue.UserId, ex);
                        }
                    }

                    // no clue what happened
                    throw;
                }

                // Logs only when sqlite-net reports at least one inserted PropertyValue row.
                if (inserted > 0)
                {
                    Log.Debug(m => m(
                        "Inserted property value with id '{0}' and value '{1}'",
                        propertyValue.PropertyValueId,
                        propertyValue.Value));
                }

                return inserted;
            }
        }

        /// <summary>
        /// Uses the public Find, which re-enters LockObject. The message carries only the table
        /// type's name, for example "'User' not found", and the triggering database exception is
        /// attached as inner.
        /// </summary>
        private void AssertEntityExists<TTable>(System.Linq.Expressions.Expression<Func<TTable, bool>> predicate, Exception innerException) where TTable : new()
        {
            if (this.Find(predicate) == null)
            {
                throw new DbContextException($"'{typeof(TTable).Name}' not found", innerException);
            }
        }

        /// <summary>
        /// Begins processing itempropertyphotos for a given user.
        /// </summary>
        /// <param name="userId">The id of the user to process itempropertyphotos for.</param>
        /// <returns>The number of inserted rows.</returns>
        public int BeginProcessItemPropertyPhotos(string userId)
        {
            // Opens a photo-link round for one user: the caller then calls
            // ProcessItemPropertyPhoto for each link to keep, and EndProcessItemPropertyPhotos
            // deletes the rest.
            lock (LockObject)
            {
                // Copies into the temp table, tagged with the user id, the key of every link
                // already uploaded (PhotoNeedsToBeUploaded false) whose item and property appear
                // on one of the user's sheets in the link's round, or in any round for
                // single-value properties. Links still waiting to upload are never listed, so End
                // can't remove them. Properties are matched through the sheet's PropertySetId
                // alone.
                const string beginProcessItemPropertyPhotosCommand = @" INSERT INTO ProcessItemPropertyPhotoTempTable 
                SELECT ?, ipp.ItemId, ipp.PropertyId, ipp.ObservationRoundId, ipp.PhotoId 
                FROM ItemPropertyPhoto ipp 
                WHERE NOT ipp.PhotoNeedsToBeUploaded 
                AND EXISTS ( 
                    SELECT * 
                    FROM Sheet s
                    INNER JOIN PropertySetProperty psp ON (psp.PropertySetId = s.PropertySetId)
                    INNER JOIN Property p ON (p.PropertyId = psp.PropertyId)
                    INNER JOIN SheetItem si ON (si.SheetId = s.SheetId)
                    WHERE s.UserId = ?
                    AND (s.ObservationRoundId = ipp.ObservationRoundId OR p.IsSingleValueProperty = 1)
                    AND si.ItemId = ipp.ItemId
                    AND psp.PropertyId = ipp.PropertyId 
                )";

                // The first placeholder fills the UserId column of the copied rows and the second
                // filters the sheets. Returns the number of keys listed.
                return this._connection.Execute(beginProcessItemPropertyPhotosCommand, userId, userId);
            }
        }

        /// <summary>
        /// Processes an item property photo entity.
        /// </summary>
        /// <param name="userId">The current user id.</param>
        /// <param name="itemId">The item id.</param>
        /// <param name="propertyId">The property id.</param>
        /// <param name="observationRoundId">The observation round id.</param>
        /// <param name="photoId">The photo id.</param>
        /// <returns>The number of deleted rows.</returns>
        public int ProcessItemPropertyPhoto(string userId, string itemId, string propertyId, string observationRoundId, string photoId)
        {
            // Removing a key from the temp table marks that link as kept when
            // EndProcessItemPropertyPhotos runs.
            lock (LockObject)
            {
                const string query = @"DELETE FROM ProcessItemPropertyPhotoTempTable 
                WHERE UserId = ? AND ItemId = ? AND PropertyId = ? AND ObservationRoundId = ? AND PhotoId = ? ";

                // Returns the number of temp rows removed, so 0 means the key was not listed:
                // either it was never copied or it was already processed.
                return this._connection.Execute(query, userId, itemId, propertyId, observationRoundId, photoId);
            }
        }

        /// <summary>
        /// Ends processing itempropertyphotos for a given user.
        /// </summary>
        /// <param name="userId">The id of the user to process itempropertyphotos for.</param>
        public void EndProcessItemPropertyPhotos(string userId)
        {
            // Ends the round: each link still listed is deleted, then unlinked photos are cleaned
            // up, then the temp rows for this user are removed.
            lock (LockObject)
            {
                int rowsAffected;

                // delete item property photos
                try
                {
                    // Deletes link by link from the user's leftover keys, adding up the counts for
                    // the debug log. Any failure becomes DbContextException before the photo
                    // cleanup runs.
                    int recordsDeletedCount = 0;
                    var keys = this._connection.Query<ProcessItemPropertyPhotoTempTable>(
                        @"SELECT * FROM ProcessItemPropertyPhotoTempTable 
                            WHERE UserId = ?",
                        userId);
                    foreach (var key in keys)
                    {
                        rowsAffected = this._connection.Execute(
                            @"DELETE FROM ItemPropertyPhoto 
                            WHERE ItemId = ? AND PropertyId= ? AND ObservationRoundId = ? AND PhotoId = ?",
                            key.ItemId, key.PropertyId, key.ObservationRoundId, key.PhotoId);
                        recordsDeletedCount += rowsAffected;
                    }

                    Log.Debug(m => m("deleted # {0} item property photos", recordsDeletedCount));
                }
                catch (Exception ex)
                {
                    Log.Error(m => m("unable to delete item property photos"), ex);
                    throw new DbContextException("unable to delete item property photos", ex);
                }

                // Runs after the link deletes, so photos whose last link was just removed are
                // passed to the delete callback and then removed from Photo.
                this.DeleteUnusedPhotos();

                try
                {
                    // Clearing the user's temp rows closes the round, so the next
                    // BeginProcessItemPropertyPhotos starts from an empty list for this user.
                    rowsAffected = this._connection.Execute("delete from ProcessItemPropertyPhotoTempTable where UserId = ?", userId);
                    Log.Debug(m => m("deleted process item property photo temp table", rowsAffected));
                }
                catch (Exception ex)
                {
                    Log.Error(m => m("unable to delete process item property photo temp table"), ex);
                    throw new DbContextException("unable to delete process item property photo temp table", ex);
                }
            }
        }

        /// <summary>
        /// Merges an incoming batch into PropertyValue with three raw prepared statements. Each is
        /// prepared once, then bound, stepped and reset for every element, and finalized in the
        /// finally block. The caller must already hold LockObject and have run
        /// BeginProcessPropertyValues for the same user.
        /// </summary>
        private void ProcessPropertyValuesImpl(string userId, PropertyValue[] propertyValues)
        {
            SQLitePCL.sqlite3_stmt insertStatement;
            SQLitePCL.sqlite3_stmt updateStatement;
            SQLitePCL.sqlite3_stmt removePropertyValueFromTempTableStatement;
            using (LogUtils.TimedDebugLog(Log, ms => $"statements prepared in {ms} ms"))
            {
                // Parameters are bound by position, and SQLite numbers named parameters in the
                // order they first appear. Here @PropertyValueId is index 1 and @ItemId through
                // @ETag are indexes 2 to 11.
                insertStatement = SQLite3.Prepare2(
                    this._connection.Handle,
                    @"INSERT INTO PropertyValue (
                            PropertyValueId, 
                            ItemId, 
                            PropertyId, 
                            UserId, 
                            ObservationRoundId, 
                            ObservationDateTime, 
                            IsNew, 
                            IsChanged, 
                            IsDeleted, 
                            OriginalValueJson, 
                            ETag
                        ) VALUES (
                            @PropertyValueId, 
                            @ItemId, 
                            @PropertyId, 
                            @UserId, 
                            @ObservationRoundId, 
                            @ObservationDateTime, 
                            @IsNew, 
                            @IsChanged, 
                            @IsDeleted, 
                            @OriginalValueJson, 
                            @ETag)");
                // In this statement @ItemId through @ETag are indexes 1 to 10 and
                // @PropertyValueIdToUpdate is index 11, which is why UpdatePropertyValueImpl binds
                // the id last.
                updateStatement = SQLite3.Prepare2(
                    this._connection.Handle,
                    @"UPDATE PropertyValue SET 
                        ItemId = @ItemId, 
                        PropertyId = @PropertyId, 
                        UserId = @UserId, 
                        ObservationRoundId = @ObservationRoundId, 
                        ObservationDateTime = @ObservationDateTime, 
                        IsNew = @IsNew, 
                        IsChanged = @IsChanged,
                        IsDeleted = @IsDeleted,
                        OriginalValueJson = @OriginalValueJson,
                        ETag = @ETag
                    WHERE PropertyValueId = @PropertyValueIdToUpdate");
                removePropertyValueFromTempTableStatement = SQLite3.Prepare2(
                    this._connection.Handle,
                    @"DELETE FROM ProcessPropertyValueTempTable WHERE UserId = @UserId AND PropertyValueId = @PropertyValueId");
            }

            try
            {
                // The first pass removes every incoming id from the temp table before any insert
                // or update. That way EndProcessPropertyValues keeps all incoming values,
                // including ones whose write is later skipped because of local changes.
                using (LogUtils.TimedDebugLog(Log, ms => $"removed property values from temp table in {ms} ms"))
                {
                    foreach (var pv in propertyValues)
                    {
                        // Length -1 tells SQLite to read the string up to its terminator, and
                        // IntPtr(-1) is SQLITE_TRANSIENT, which makes SQLite copy the text at bind
                        // time. Index 1 is @UserId and index 2 is @PropertyValueId.
                        SQLite3.BindText(removePropertyValueFromTempTableStatement, 1, userId, -1, new IntPtr(-1));
                        SQLite3.BindText(removePropertyValueFromTempTableStatement, 2, pv.PropertyValueId, -1, new IntPtr(-1));
                        SQLite3.Step(removePropertyValueFromTempTableStatement);
                        // Reset rewinds the statement so it can run again for the next element.
                        // The next iteration rebinds both parameters anyway.
                        SQLite3.Reset(removePropertyValueFromTempTableStatement);
                    }
                }

                using (LogUtils.TimedDebugLog(Log, ms => $"inserted/updated property values in {ms} ms"))
                {
                    // Each slot of the caller's array is set to null once it has been handled, so
                    // the array holds no values after this method returns.
                    for (var i = 0; i < propertyValues.Length; i++)
                    {
                        var propertyValue = propertyValues[i];
                        // Null means no row has this id and no locally created row has the same
                        // item, property and round, so the value is inserted. Otherwise the update
                        // path decides whether local flags block the write.
                        var localChangeState = this.GetPropertyValueLocalChangeState(propertyValue);

                        if (localChangeState == null)
                        {
                            this.InsertPropertyValueWrapperImpl(
                                propertyValue,
                                insertStatement,
                                updateStatement);
                        }
                        else
                        {
                            this.UpdatePropertyValueWrapperImpl(
                                propertyValue,
                                localChangeState,
                                updateStatement);
                        }

                        // try to free some memory
                        propertyValues[i] = null;
                    }
                }
            }
            finally
            {
                using (LogUtils.TimedDebugLog(Log, ms => $"statements finalized in {ms} ms"))
                {
                    // Finalizing in finally releases all three statements even when
                    // RaiseErrorException or a strategy throws partway through the batch.
                    SQLite3.Finalize(insertStatement);
                    SQLite3.Finalize(updateStatement);
                    SQLite3.Finalize(removePropertyValueFromTempTableStatement);
                }
            }
        }

        /// <summary>
        /// Inserts one incoming value. On a conflict it adopts an existing row with the same item,
        /// property and round by renaming it to the incoming id and then running the normal update
        /// rules on it.
        /// </summary>
        private void InsertPropertyValueWrapperImpl(
            PropertyValue propertyValue,
            SQLitePCL.sqlite3_stmt insertStatement,
            SQLitePCL.sqlite3_stmt updateStatement)
        {
            const string findPropertyValueByNaturalKeyQuery = @"SELECT PropertyValueId 
                FROM [PropertyValue] 
                WHERE ItemId = ? 
                AND PropertyId = ? 
                AND ObservationRoundId = ?";

            // Done is the only success result. The PropertyValue row is then complete and its
            // typed value row is added through InsertImpl, which needs no extra lock because the
            // caller holds LockObject.
            var insertResult = InsertPropertyValueImpl(
                insertStatement,
                propertyValue);

            if (insertResult == SQLite3.Result.Done)
            {
                // also insert value data
                this.InsertImpl(propertyValue.Value);

                return;
            }

            // Read straight after the failed step so that no other statement on this connection
            // has replaced the stored code yet.
            var extendedResult = SQLite3.ExtendedErrCode(this._connection.Handle);
            var extendedResultName = Enum.GetName(typeof(SQLite3.ExtendedResult), extendedResult);

            Log.Warn(m => m("InsertPropertyValueWrapperImpl - connection handle: '{0}'", this._connection.Handle));
            Log.Warn(m => m("InsertPropertyValueWrapperImpl - unable to insert property value, ext. error code: {0} - '{1}'", (int)extendedResult, extendedResultName));

            // Constraint (unique) violation?
            if (extendedResult == SQLite3.ExtendedResult.ConstraintUnique || string.IsNullOrWhiteSpace(extendedResultName))
            {
                // Runs for a unique-constraint code, or when the extended code has no enum name.
                // It looks for the row that holds the same natural key; a null round is replaced
                // by the container id, matching what BindPropertyValueToStatement stores.
                // SingleOrDefault throws if more than one row matches.
                var findPropertyValueByNaturalKeyResult =
                    this._connection.Query<InsertPropertyValueCheckItemPropertyObservationRoundConstraintResult>(
                        findPropertyValueByNaturalKeyQuery,
                        propertyValue.ItemId,
                        propertyValue.PropertyId,
                        propertyValue.ObservationRoundId ?? SingleValuePropertyContainerId)
                        .SingleOrDefault();

                if (findPropertyValueByNaturalKeyResult != null)
                {
                    Log.Info(m => m(
                        "InsertPropertyValueWrapperImpl- found property value: '{0}'",
                       findPropertyValueByNaturalKeyResult.PropertyValueId));

                    // Renames the local row to the incoming id and takes the incoming ETag.
                    // Passing false keeps IsNew, IsChanged and IsDeleted, so a local edit still
                    // blocks the overwrite below.
                    this.UpdatePropertyValueFromIdMapping(
                        findPropertyValueByNaturalKeyResult.PropertyValueId,
                        propertyValue.PropertyValueId,
                        propertyValue.ETag,
                        false);

                    // Re-queried after the rename: the row now matches by PropertyValueId, so the
                    // state is not null when it reaches UpdatePropertyValueWrapperImpl.
                    var localChangeState = this.GetPropertyValueLocalChangeState(propertyValue);

                    this.UpdatePropertyValueWrapperImpl(
                        propertyValue,
                        localChangeState,
                        updateStatement);
                    return;
                }

                // No row with that natural key exists. The method logs and then falls through to
                // RaiseErrorException with the original insert result.
                Log.Warn(m => m(
                   "InsertPropertyValueWrapperImpl - not found property value for item: '{0}', property: '{1}', obs. round: '{2}'",
                   propertyValue.ItemId,
                   propertyValue.PropertyId,
                   propertyValue.ObservationRoundId));
            }

            // not a constraint violation (!?) or findPropertyValueByNaturalKeyResult is null
            this.RaiseErrorException("unable to insert property value", insertResult);
        }

        /// <summary>
        /// Matches either by PropertyValueId or, among rows still marked IsNew, by item, property
        /// and round. Example: a local new row with id L and an incoming value with id S for the
        /// same item, property and round matches through the second clause; IsNew is true, so the
        /// incoming write is skipped.
        /// </summary>
        private PropertyValueLocalChangeStateResult GetPropertyValueLocalChangeState(PropertyValue propertyValue)
        {
            const string getPropertyValueLocalChangeStateQuery = @"SELECT PropertyValueId, IsNew, IsChanged, IsDeleted 
                FROM PropertyValue 
                WHERE PropertyValueId = ? 
                OR (IsNew = 1 
                    AND ItemId = ? 
                    AND PropertyId = ? 
                    AND ObservationRoundId = ?)";
            // SingleOrDefault returns null for no match and throws InvalidOperationException if
            // the id match and a natural-key match are two different rows.
            return this._connection.Query<PropertyValueLocalChangeStateResult>(
                getPropertyValueLocalChangeStateQuery,
                propertyValue.PropertyValueId,
                propertyValue.ItemId,
                propertyValue.PropertyId,
                propertyValue.ObservationRoundId).SingleOrDefault();
        }

        /// <summary>
        /// Local modifications win: the incoming value is written only when the matched row has
        /// none of the three flags set. Otherwise it is dropped with an info log and the local row
        /// stays as it is.
        /// </summary>
        private void UpdatePropertyValueWrapperImpl(
            PropertyValue propertyValue,
            IPropertyValueLocalChangeState localChangeState,
            SQLitePCL.sqlite3_stmt updateStatement)
        {
            // can we update the property value or should we skip it
            if (!localChangeState.IsNew
                && !localChangeState.IsChanged
                && !localChangeState.IsDeleted)
            {
                // Rebinds all columns and writes them by PropertyValueId. Any result other than
                // Done raises; on success the typed value row is then updated through UpdateImpl
                // by its primary key.
                var updateResult = UpdatePropertyValueImpl(
                    updateStatement,
                    propertyValue);

                if (updateResult != SQLite3.Result.Done)
                {
                    this.RaiseErrorException("unable to update property value", updateResult);
                }

                // also update value data
                this.UpdateImpl(propertyValue.Value);
            }
            else
            {
                Log.Info(m => m(
                    "ProcessPropertyValues - property value not updated, there are local modifications (new: {0}, changed: {1}, delete: {2})",
                    localChangeState.IsNew,
                    localChangeState.IsChanged,
                    localChangeState.IsDeleted));
            }
        }

        /// <summary>
        /// Builds "&lt;message&gt;: &lt;Result name&gt; - '&lt;sqlite text&gt;'", for example
        /// "unable to update property value: Constraint - '&lt;text&gt;'", logs it and throws
        /// DbContextException with no inner exception.
        /// </summary>
        private void RaiseErrorException(string errorMessage, SQLite3.Result result)
        {
            var message = string.Format(
                "{0}: {1} - '{2}'",
                errorMessage,
                Enum.GetName(typeof(SQLite3.Result), result),
                SQLite3.GetErrmsg(this._connection.Handle));

            Log.Error(m => m(message));

            throw new DbContextException(message);
        }

        /// <summary>
        /// Processes a set of property values.
        /// </summary>
        /// <param name="userId">The id of the current user.</param>
        /// <param name="propertyValues">A set of property values.</param>
        public void ProcessPropertyValues(string userId, PropertyValue[] propertyValues)
        {
            // The whole begin, merge and end sequence runs under one lock hold, so no other call
            // can change PropertyValue while the user's temp table is in use.
            lock (LockObject)
            {
                // Foreign key checks stay off from here until the finally block below.
                this._connection.Execute("PRAGMA foreign_keys=OFF;");
                try
                {
                    using (LogUtils.TimedDebugLog(Log, ms => $"begin process property values in {ms} ms"))
                    {
                        // Begin must run before the merge. The merge removes incoming ids from the
                        // temp table, and End deletes every id still listed; a snapshot taken
                        // after the merge would list the values just written and End would delete
                        // them.
                        this.BeginProcessPropertyValues(userId);
                    }

                    this.ProcessPropertyValuesImpl(userId, propertyValues);

                    using (LogUtils.TimedDebugLog(Log, ms => $"end process property values in {ms} ms"))
                    {
                        // Deletes the user's locally unmodified values that the batch did not
                        // include, along with their typed value rows, and clears the temp table.
                        this.EndProcessPropertyValues(userId);
                    }
                }
                finally
                {
                    // Switches enforcement back on for the rest of the connection's life, also after
                    // a failure. Every later write in this class expects foreign keys to be on.
                    this._connection.Execute("PRAGMA foreign_keys=ON;");
                }
            }
        }

        /// <summary>
        /// Updates item extra info.
        /// </summary>
        /// <param name="userId">The user id.</param>
        /// <param name="extraInfos">Extra infos to update.</param>
        public void UpdateItemExtraInfoValues(string userId, ItemExtraInfo[] extraInfos)
        {
            // Replaces the extra-info rows of all items on the user's sheets with the given set,
            // under one lock hold.
            lock (LockObject)
            {
                using (LogUtils.TimedDebugLog(Log, ms => $"extra info values deleted in {ms} ms"))
                {
                    // Deletes the extra info of every item listed on any of the user's sheets, not
                    // only the items in extraInfos, so items missing from the new set end up with
                    // no row.
                    const string deleteCommandText = @"DELETE FROM [ItemExtraInfo] 
                    WHERE EXISTS (
                      SELECT * 
                      FROM [SheetItem] si 
                      INNER JOIN [Sheet] s ON s.SheetId = si.SheetId 
                      WHERE s.UserId = ? 
                      AND si.ItemId = [ItemExtraInfo].ItemId 
                    )";
                    this._connection.Execute(deleteCommandText, userId);
                }

                SQLitePCL.sqlite3_stmt insertStatement;
                using (LogUtils.TimedDebugLog(Log, ms => $"statements prepared in {ms} ms"))
                {
                    string commandText = @"INSERT INTO ItemExtraInfo (
                            ItemId, 
                            ExtraInfoValuesJsonData, 
                            ETag
                        ) VALUES (
                            @ItemId, 
                            @ExtraInfoValuesJsonData, 
                            @ETag)";
                    // Prepared once and reused for every element. The finally block below
                    // finalizes it even if binding or stepping throws.
                    insertStatement = SQLite3.Prepare2(this._connection.Handle, commandText);
                }

                try
                {
                    using (LogUtils.TimedDebugLog(Log, ms => $"#{extraInfos.Length} extra info values inserted in {ms} ms"))
                    {
                        foreach (var extraInfo in extraInfos)
                        {
                            // Restarts at 0 for every element, so the three binds always land on
                            // indexes 1, 2 and 3, matching @ItemId, @ExtraInfoValuesJsonData and
                            // @ETag in the order they appear.
                            int bindColumn = 0;

                            SQLite3.BindText(insertStatement, ++bindColumn, extraInfo.ItemId, -1, new IntPtr(-1));
                            SQLite3.BindText(insertStatement, ++bindColumn, extraInfo.ExtraInfoValuesJsonData, -1, new IntPtr(-1));
                            SQLite3.BindText(insertStatement, ++bindColumn, extraInfo.ETag, -1, new IntPtr(-1));

                            // The step result is not checked here. Reset then rewinds the
                            // statement for the next element.
                            SQLite3.Step(insertStatement);
                            SQLite3.Reset(insertStatement);
                        }
                    }
                }
                finally
                {
                    using (LogUtils.TimedDebugLog(Log, ms => $"statements finalized in {ms} ms"))
                    {
                        SQLite3.Finalize(insertStatement);
                    }
                }
            }
        }

        /// <summary>
        /// Binds PropertyValueId at index 1, and BindPropertyValueToStatement fills indexes 2 to
        /// 11. It returns the result of Step: Done means the row was inserted.
        /// </summary>
        private static SQLite3.Result InsertPropertyValueImpl(SQLitePCL.sqlite3_stmt insertStatement, PropertyValue propertyValue)
        {
            // primary key value
            int bindingIndex = 0;
            SQLite3.BindText(insertStatement, ++bindingIndex, propertyValue.PropertyValueId, -1, new IntPtr(-1));

            // non - pk values
            bindingIndex = BindPropertyValueToStatement(propertyValue, insertStatement, bindingIndex);

            var insertResult = SQLite3.Step(insertStatement);
            // Reset after Step lets the same statement run for the next value. The result captured
            // before the reset is what gets returned.
            SQLite3.Reset(insertStatement);
            return insertResult;
        }

        /// <summary>
        /// Binds the ten data columns at indexes 1 to 10 in SET order, then PropertyValueId at 11
        /// for the WHERE clause. Returns the result of Step, which is Done on success even when no
        /// row matched.
        /// </summary>
        private static SQLite3.Result UpdatePropertyValueImpl(SQLitePCL.sqlite3_stmt updateStatement, PropertyValue propertyValue)
        {
            int bindingIndex = 0;
            bindingIndex = BindPropertyValueToStatement(propertyValue, updateStatement, bindingIndex);

            // also bind propertyvalueid for where clause
            SQLite3.BindText(updateStatement, ++bindingIndex, propertyValue.PropertyValueId, -1, new IntPtr(-1));

            var updateResult = SQLite3.Step(updateStatement);
            SQLite3.Reset(updateStatement);
            return updateResult;
        }

        /// <summary>
        /// Binds ten values from the index after i: ItemId, PropertyId, UserId, ObservationRoundId,
        /// ObservationDateTime, IsNew, IsChanged, IsDeleted, OriginalValueJson and ETag. It returns
        /// the last index used, so starting at i = 1 the binds fill indexes 2 to 11 and it returns
        /// 11; starting at 0 it returns 10.
        /// </summary>
        private static int BindPropertyValueToStatement(PropertyValue pv, SQLitePCL.sqlite3_stmt stmt, int i)
        {
            SQLite3.BindText(stmt, ++i, pv.ItemId, -1, new IntPtr(-1));
            SQLite3.BindText(stmt, ++i, pv.PropertyId, -1, new IntPtr(-1));
            SQLite3.BindText(stmt, ++i, pv.UserId, -1, new IntPtr(-1));
            // A null round is stored as SingleValuePropertyContainerId, so single-value properties
            // share that one round id. The natural-key lookup in InsertPropertyValueWrapperImpl
            // uses the same replacement.
            SQLite3.BindText(stmt, ++i, pv.ObservationRoundId ?? SingleValuePropertyContainerId, -1, new IntPtr(-1));
            // Positional binding: the order of these Bind calls has to match the order of the
            // named parameters in the insert and update SQL text.
            SQLite3.BindInt64(stmt, ++i, pv.ObservationDateTime.Ticks);
            // The three flags are bound as the text "1" or "0", not as integers.
            SQLite3.BindText(stmt, ++i, pv.IsNew ? "1" : "0", -1, new IntPtr(-1));
            SQLite3.BindText(stmt, ++i, pv.IsChanged ? "1" : "0", -1, new IntPtr(-1));
            SQLite3.BindText(stmt, ++i, pv.IsDeleted ? "1" : "0", -1, new IntPtr(-1));
            SQLite3.BindText(stmt, ++i, pv.OriginalValueJson, -1, new IntPtr(-1));
            SQLite3.BindText(stmt, ++i, pv.ETag, -1, new IntPtr(-1));
            return i;
        }

        /// <summary>
        /// Starts a to-be- property values processing session for the given user id.
        /// </summary>
        /// <param name="userId">The user id.</param>
        /// <returns>The number of inserted rows.</returns>
        public int BeginProcessPropertyValues(string userId)
        {
            // Lists, under the user id, every PropertyValue not marked IsNew or IsChanged whose
            // item and property appear on one of the user's sheets (through either property set)
            // in the value's round, or in any round for single-value properties. Locally created
            // or edited values are never listed, so EndProcessPropertyValues can't delete them.
            // This method takes no lock of its own; ProcessPropertyValues calls it while holding
            // LockObject.
            const string insertCommand = @"INSERT INTO ProcessPropertyValueTempTable 
            SELECT ?, pv.PropertyValueId
            FROM PropertyValue pv
            WHERE NOT pv.IsNew 
            AND NOT pv.IsChanged 
            AND EXISTS ( 
                SELECT * 
                FROM Sheet s 
                INNER JOIN PropertySetProperty psp ON (psp.PropertySetId IN (s.PropertySetId, s.SubitemPropertySetId))
                INNER JOIN Property p ON (p.PropertyId = psp.PropertyId)
                INNER JOIN SheetItem si ON (si.SheetId = s.SheetId)
                WHERE s.UserId = ?
                AND (s.ObservationRoundId = pv.ObservationRoundId OR p.IsSingleValueProperty = 1)
                AND si.ItemId = pv.ItemId
                AND psp.PropertyId = pv.PropertyId 
            )";

            // The first placeholder fills the UserId column and the second filters the sheets.
            // Returns the number of values listed.
            return this._connection.Execute(insertCommand, userId, userId);
        }

        /// <summary>
        /// Ends a to-be- property values processing session for the given user id.
        /// </summary>
        /// <param name="userId">The user id.</param>
        private void EndProcessPropertyValues(string userId)
        {
            // Each step is logged and any failure is rethrown as DbContextException naming the
            // step, which leaves the remaining steps undone.
            int rowsAffected;
            // Typed value rows go first, then the PropertyValue rows they belong to, and the temp
            // rows last, because both earlier deletes read the temp table.
            foreach (var tableName in ValueTableNames)
            {
                var command = string.Format(@"delete from {0} where PropertyValueId in (select x.PropertyValueId from ProcessPropertyValueTempTable x where x.UserId = ?)", tableName);

                try
                {
                    rowsAffected = this._connection.Execute(command, userId);
                    Log.Debug(m => m("deleted # {0} '{1}' values", rowsAffected, tableName));
                }
                catch (Exception ex)
                {
                    Log.Error(m => m("unable to delete '{0}' values", tableName), ex);
                    throw new DbContextException(string.Format("unable to delete '{0}' values", tableName), ex);
                }
            }

            // delete property values
            try
            {
                rowsAffected = this._connection.Execute(
                    @"delete from PropertyValue where PropertyValueId in (select x.PropertyValueId from ProcessPropertyValueTempTable x where x.UserId = ?)",
                    userId);
                Log.Debug(m => m("deleted # {0} property values", rowsAffected));
            }
            catch (Exception ex)
            {
                Log.Error(m => m("unable to delete property values"), ex);
                throw new DbContextException("unable to delete property values", ex);
            }

            // delete process table
            try
            {
                rowsAffected = this._connection.Execute("delete from ProcessPropertyValueTempTable where UserId = ?", userId);
                Log.Debug(m => m("deleted process property value temp table", rowsAffected));
            }
            catch (Exception ex)
            {
                Log.Error(m => m("unable to delete process property value temp table"), ex);
                throw new DbContextException("unable to delete process property value temp table", ex);
            }
        }

        /// <summary>
        /// Loads the property's type id straight from the Property table and checks the value with
        /// that type's strategy. It doesn't take the lock itself; both callers already hold it.
        /// </summary>
        private void ValidatePropertyValue(PropertyValue propertyValue)
        {
            // retrieve propertype id from property by propertyId
            string propertyTypeId = this._connection.ExecuteScalar<string>(
                @"SELECT [PropertyTypeId] FROM [Property] WHERE [PropertyId] = ?",
                propertyValue.PropertyId);

            // A missing Property row also lands here, because ExecuteScalar<string> then yields no
            // type id.
            if (string.IsNullOrEmpty(propertyTypeId))
            {
                throw new ApplicationException(string.Format("invalid property type id (empty)"));
            }

            // A type id with no registered strategy throws InvalidOperationException from
            // GetGetValueStrategy.
            var getValueStrategy = this.GetGetValueStrategy(propertyTypeId);

            var value = propertyValue.Value;

            // The strategy decides what counts as valid. The message names the property type and
            // the value's runtime type, or "[null]" when there is no value.
            if (!getValueStrategy.IsValidValue(value))
            {
                // value is null or value is not of the expected type
                throw new InvalidOperationException(
                    string.Format(
                        "invalid property value (property type '{0}' / value type '{1}' mismatch)",
                        propertyTypeId,
                        value != null ? value.GetType().FullName : "[null]"));
            }
        }

        /// <summary>
        /// Gets a value strategy for a given property type id.
        /// </summary>
        /// <param name="propertyTypeId">The id of the property type to get the value strategy for.</param>
        /// <returns>A new value strategy.</returns>
        protected virtual IGetValueStrategy GetGetValueStrategy(string propertyTypeId)
        {
            IGetValueStrategy getValueStrategy;
            // The first lookup builds the whole map, including the subclass hook's entries.
            if (!this._lazyValueStrategyMap.Value.TryGetValue(propertyTypeId, out getValueStrategy))
            {
                throw new InvalidOperationException(string.Format("invalid propertytype id: '{0}'", propertyTypeId));
            }

            return getValueStrategy;
        }

        /// <summary>
        /// Gets a strategy for getting property constraints for a given property type id.
        /// </summary>
        /// <param name="propertyTypeId">The id of the property type to get constraints for.</param>
        /// <returns>A property constraints strategy.</returns>
        protected virtual IGetPropertyConstraintsStrategy GetGetPropertyConstraintsStrategy(string propertyTypeId)
        {
            IGetPropertyConstraintsStrategy getPropertyConstraintsStrategy;
            // The first lookup builds this map in the same way, including the subclass hook's
            // entries.
            if (!this._lazyPropertyConstraintsStrategyMap.Value.TryGetValue(propertyTypeId, out getPropertyConstraintsStrategy))
            {
                throw new InvalidOperationException(string.Format("invalid propertytype id: '{0}'", propertyTypeId));
            }

            return getPropertyConstraintsStrategy;
        }

        #region update methods

        /// <summary>
        /// Updates an item with a new item id.
        /// </summary>
        /// <param name="oldItemId">The old item id.</param>
        /// <param name="newItemId">The new item id.</param>
        /// <returns>The number of updated rows.</returns>
        public int UpdateItemFromIdMapping(string oldItemId, string newItemId)
        {
            // Renames the item and clears IsNewItem. Afterwards DeleteSubitem refuses the item and
            // GetItemsToSynchronize no longer returns it, since both require IsNewItem. Returns 0
            // if no row has the old id.
            lock (LockObject)
            {
                const string updateItemCommand = @"UPDATE [Item] 
                SET ItemId = ?, 
                    IsNewItem = 0
                WHERE ItemId = ?";

                return this._connection.Execute(updateItemCommand, newItemId, oldItemId);
            }
        }

        /// <summary>
        /// Updates a property value with a new property value id, typically used when mapping local ids to server ids.
        /// </summary>
        /// <param name="oldPropertyValueId">The old property value id.</param>
        /// <param name="newPropertyValueId">The new property value id.</param>
        /// <param name="newETag">The new e- tag.</param>
        /// <param name="resetLocalChangesIndicators"></param>
        /// <returns>The number of updated rows.</returns>
        public int UpdatePropertyValueFromIdMapping(
            string oldPropertyValueId,
            string newPropertyValueId,
            string newETag,
            bool resetLocalChangesIndicators = true)
        {
            lock (LockObject)
            {
                // Built by concatenation because the flag reset is optional. With
                // resetLocalChangesIndicators false the SQL is "UPDATE [PropertyValue] SET
                // PropertyValueId = ? ,ETag = ? WHERE PropertyValueId = ?".
                string updatePropertyValueCommand = "UPDATE [PropertyValue] SET "
                                              + "   PropertyValueId = ? "
                                              + "  ,ETag = ? ";

                if (resetLocalChangesIndicators)
                {
                    updatePropertyValueCommand +=
                        "  ,IsNew = 0 "
                        + "  ,IsChanged = 0 "
                        + "  ,IsDeleted = 0 ";
                }

                updatePropertyValueCommand += "WHERE PropertyValueId = ?";

                // The arguments follow the placeholder order: new id, new ETag, then old id for
                // the WHERE clause. The optional flag reset adds literal zeros, not placeholders.
                return this._connection.Execute(updatePropertyValueCommand, newPropertyValueId, newETag, oldPropertyValueId);
            }
        }

        /// <summary>
        /// Moves an uploaded photo and the given link to a new photo id by deleting the old rows
        /// and inserting changed copies; the given objects themselves are changed in place.
        /// </summary>
        public int UpdatePhotoIdAfterSync(ItemPropertyPhoto ipp, Photo photo
            , string newPhotoId, string fileName
            )
        {
            lock (LockObject)
            {
                // DeletePhoto removes every link to the old id, not only ipp, along with the Photo
                // row. The delete callback isn't called here, so nothing outside the database is
                // removed.
                this.DeletePhoto(photo.PhotoId);

                photo.PhotoId = newPhotoId;
                photo.FileName = fileName;
                ipp.PhotoId = newPhotoId;
                ipp.PhotoNeedsToBeUploaded = false;
                // The Photo row is inserted before the link that refers to it. Only the given link
                // is re-created; other links removed by DeletePhoto are not restored.
                this.Insert(photo);
                return this.Insert(ipp);
            }
        }

        /// <summary>
        /// Updates a property value.
        /// </summary>
        /// <param name="propertyValue">The property value to update.</param>
        /// <returns>The number of updated rows.</returns>
        public int UpdatePropertyValue(PropertyValue propertyValue)
        {
            lock (LockObject)
            {
                this.ValidatePropertyValue(propertyValue);

                // Read before the update so that its Value, loaded through the type strategy,
                // shows whether a typed value row already exists.
                var existingPropertyValue = this.GetPropertyValue(propertyValue.PropertyValueId);

                var updated = this.Update(propertyValue);

                // Three cases: no stored value means the new value is inserted; a stored value
                // plus a new one means it is updated; a stored value with a null new one means the
                // stored row is deleted.
                if (existingPropertyValue.Value == null)
                {
                    this.Insert(propertyValue.Value);
                }
                else if (propertyValue.Value != null)
                {
                    this.Update(propertyValue.Value);
                }
                else
                {
                    this.Delete(existingPropertyValue.Value);
                }

                if (updated > 0)
                {
                    Log.Debug(m => m(
                        "Updated property value with id '{0}' and value '{1}'",
                        propertyValue.PropertyValueId,
                        propertyValue.Value));
                }

                return updated;
            }
        }

        /// <summary>
        /// Insert or replace an object.
        /// </summary>
        /// <param name="obj">The object to insert or replace.</param>
        /// <returns>
        /// The number of affected rows.
        /// </returns>
        public int InsertOrReplace(object obj)
        {
            lock (LockObject)
            {
                // sqlite-net issues INSERT OR REPLACE, so a row with the same primary key is
                // replaced as a whole.
                return this._connection.InsertOrReplace(obj);
            }
        }

        /// <summary>
        /// Insert or replaces a given user.
        /// </summary>
        /// <param name="user">The user to insert.</param>
        /// <returns>The number of inserted usrs.</returns>
        public int InsertOrReplace(User user)
        {
            // The cast selects the object overload. Without it, overload resolution would pick
            // this same User overload and the method would call itself forever.
            var returnValue = this.InsertOrReplace((object) user);

            // Creates the proxy mapping from the user's id to itself. InsertOrReplaceProxyUser
            // looks the user up again, and since the row was just written, UserId resolves to
            // user.UserId.
            this.InsertOrReplaceProxyUser(new ProxyUser
            {
                ProxyUserId = user.UserId,
                UserId = user.UserId
            });
            return returnValue;
        }

        /// <summary>
        /// Deletes a user with a given user id.
        /// </summary>
        /// <param name="userId">The id of the user to delete.</param>
        /// <returns>The number of deleted users.</returns>
        public int DeleteUser(string userId)
        {
            lock (LockObject)
            {
                // An unknown user returns 0 without touching ProxyUser.
                if (this.GetUser(userId) == null)
                {
                    return 0;
                }

                // Detaches the proxy before the user row goes, so the ProxyUser row survives with
                // UserId null. The unlocked Impl is used because the public
                // InsertOrReplaceProxyUser would look up the still-existing user and set the id
                // back.
                this.InsertOrReplaceProxyUserImpl(new ProxyUser
                {
                    ProxyUserId = userId,
                    UserId = null
                });

                return this._connection.Execute("DELETE FROM User WHERE UserId = ?", userId);
            }
        }
        #endregion

        /// <summary>
        /// Rolls a transaction back.
        /// </summary>
        public void Rollback()
        {
            // Passed straight to sqlite-net without taking LockObject.
            this._connection.Rollback();
        }

        /// <summary>
        /// Commits a transaction.
        /// </summary>
        public void Commit()
        {
            // Passed straight to sqlite-net without taking LockObject.
            this._connection.Commit();
        }

        /// <summary>
        /// Begins a new transaction.
        /// </summary>
        public void BeginTransaction()
        {
            // Passed straight to sqlite-net without taking LockObject; sqlite-net tracks the
            // transaction on the shared connection.
            this._connection.BeginTransaction();
        }

        /// <summary>
        /// Executes a scalar query.
        /// </summary>
        /// <typeparam name="T">The return type of the query.</typeparam>
        /// <param name="query">The query to execute.</param>
        /// <param name="args">Query arguments.</param>
        /// <returns>The single value.</returns>
        public T ExecuteScalar<T>(string query, params object[] args)
        {
            lock (LockObject)
            {
                // Locked pass-through. The result is the first column of the first row, converted
                // to T.
                return this._connection.ExecuteScalar<T>(query, args);
            }
        }

        /// <summary>
        /// Executes a query.
        /// </summary>
        /// <param name="query">The query to execute.</param>
        /// <param name="args">The query arguments.</param>
        /// <returns>The number of rows affected by running this query.</returns>
        public int Execute(string query, params object[] args)
        {
            lock (LockObject)
            {
                // Locked pass-through. Returns the number of rows changed by the statement.
                return this._connection.Execute(query, args);
            }
        }

        /// <summary>
        /// Executes a database script.
        /// </summary>
        /// <param name="dbScriptFileName">The file name of the DDL script to execute (resource file name for default script).</param>
        /// <param name="disableForeignKeysForScript">If Foreign Key constraints in sqlite should be disabled while running the script.</param>
        public void ExecuteDBScript(string dbScriptFileName, bool disableForeignKeysForScript = false)
        {
            lock (LockObject)
            {
                if (disableForeignKeysForScript)
                {
                    // Turned off before BeginTransaction, because SQLite ignores changes to
                    // foreign_keys while a transaction is open.
                    this._connection.Execute("PRAGMA foreign_keys=OFF;");
                }

                // The script is split at every semicolon and each piece runs as a separate
                // statement. Blank pieces, such as the text after the final semicolon, are skipped
                // below.
                string[] commandQueries = GetDBScript(dbScriptFileName).Split(';');

                Log.Debug(m => m("Creating or upgrading database..."));
                // All statements run in one transaction, so a failing statement rolls back every
                // earlier one in the script.
                this._connection.BeginTransaction();

                try
                {
                    Log.Debug(m => m("Creating or upgrading tables..."));

                    foreach (var command in commandQueries.Where(x => !string.IsNullOrWhiteSpace(x)))
                    {
                        this.ExecuteDataDefinitionLanguageCommand(command);
                    }

                    if (disableForeignKeysForScript)
                    {
                        // The check runs inside the transaction, before the commit, while
                        // enforcement is still off.
                        this._connection.Execute("PRAGMA foreign_key_check;");
                        this._connection.Commit();
                        this._connection.Execute("PRAGMA foreign_keys=ON;");
                    }
                    else
                    {
                        this._connection.Commit();
                    }


                    Log.Debug(m => m("Finished."));
                }
                catch (SQLiteException ex)
                {
                    // Both catch blocks log, roll back the whole script and rethrow the original
                    // exception. This one also logs the SQLite source and result.
                    Log.Error(m => m("unable to execute DDL script (source: '{0}', result: '{1}')", ex.Source, ex.Result), ex);
                    this._connection.Rollback();
                    throw;
                }
                catch (Exception ex)
                {
                    Log.Error(m => m("unable to execute DDL script"), ex);
                    this._connection.Rollback();
                    throw;
                }
            }
        }

        private void ExecuteDataDefinitionLanguageCommand(string command)
        {
            this._connection.Execute(command);
        }

        private static string GetDBScript(string scriptFileName)
        {
            // Prefixes a fixed resource namespace, so a script named "Schema.sql" is looked up as
            // "NORVEVIA.ObservationApi.Client.Core.Droid.Scripts.Schema.sql" in the executing
            // assembly.
            return GetScript($"NORVEVIA.ObservationApi.Client.Core.Droid.Scripts.{scriptFileName}");
        }

        private static string GetScript(string resourceName)
        {
            // A missing resource (null stream) or an empty one both end in the
            // FileNotFoundException below, which carries the full resource name.
            using (Stream stream = Assembly.GetExecutingAssembly().GetManifestResourceStream(resourceName))
            {
                if (stream != null)
                {
                    using (StreamReader reader = new StreamReader(stream))
                    {
                        var result = reader.ReadToEnd();
                        if (!string.IsNullOrEmpty(result))
                        {
                            return result;
                        }
                    }
                }
            }

            throw new FileNotFoundException($"Error getting: {resourceName}");
        }

        /// <summary>
        /// Gets all items of a given type.
        /// </summary>
        /// <typeparam name="T">The type of the items to get.</typeparam>
        /// <returns>The items.</returns>
        public IEnumerable<T> GetItems<T>() where T : new()
        {
            lock (LockObject)
            {
                // ToList runs the query while the lock is held. Returning the lazy query instead
                // would run it later, outside the lock.
                return this._connection.Table<T>().ToList();
            }
        }

        /// <summary>
        /// Gets a set of items using a given predicate.
        /// </summary>
        /// <typeparam name="T">The type of the entity.</typeparam>
        /// <param name="predicate">A function to test each element for a condition</param>
        /// <returns>The items.</returns>
        public IEnumerable<T> GetItems<T>(System.Linq.Expressions.Expression<Func<T, bool>> predicate) where T : new()
        {
            lock (LockObject)
            {
                // sqlite-net turns the predicate into SQL, and ToList materializes the rows under
                // the lock.
                return this._connection.Table<T>().Where(predicate).ToList();
            }
        }

        /// <summary>
        /// Gets a user given a user id.
        /// </summary>
        /// <param name="userId">The user id.</param>
        /// <returns>The user.</returns>
        public User GetUser(string userId)
        {
            lock (LockObject)
            {
                // Returns null when no user has the id. DeleteUser and InsertOrReplaceProxyUser
                // depend on that.
                return this._connection.Find<User>(u => u.UserId == userId);
            }
        }

        /// <summary>
        /// Gets all sheets for a given user.
        /// </summary>
        /// <param name="userId">The user id.</param>
        /// <returns>The sheets.</returns>
        public IEnumerable<Sheet> GetSheetsForUser(string userId)
        {
            lock (LockObject)
            {
                // Materialized under the lock, like the other list queries.
                return this._connection.Table<Sheet>().Where(x => x.UserId == userId).ToList();
            }
        }

        /// <summary>
        /// Lists the sheets that show a given value: the sheet contains the item, the property is
        /// in either of its property sets, and the sheet's round matches or the property is
        /// single-value. propertyId is bound twice, once for the property set check and once for
        /// the single-value check.
        /// </summary>
        public IEnumerable<Sheet> GetSheetsContainingPropertyValue(string itemId, string propertyId, string observationRoundId)
        {
            lock (LockObject)
            {
                return
                    this._connection.Query<Sheet>(
                        @"SELECT s.* FROM Sheet s WHERE EXISTS 
                        (SELECT * FROM SheetItem si WHERE si.ItemId = ? AND si.SheetId = s.SheetId)
                        AND EXISTS (
                            SELECT *
                            FROM PropertySetProperty psp
                            WHERE psp.PropertySetId IN (s.PropertySetId, s.SubitemPropertySetId)
                            AND psp.PropertyId = ?)
                        AND (s.ObservationRoundId = ? OR EXISTS (SELECT * FROM Property p WHERE p.PropertyId = ? AND p.IsSingleValueProperty = 1))",
                        itemId,
                        propertyId,
                        observationRoundId,
                        propertyId);
            }
        }

        /// <summary>
        /// Gets sheet items with local changes.
        /// </summary>
        /// <returns>The set of sheet items with local changes.</returns>
        public IEnumerable<SheetItem> GetSheetItemsWithLocalChanges()
        {
            lock (LockObject)
            {
                // HasLocalChanges is kept up to date by the two UpdateHasLocalChangesFlags
                // methods, so the result is only as current as their last run.
                return this._connection.Query<SheetItem>(
                    "select * from SheetItem where HasLocalChanges = 1");
            }
        }

        /// <summary>
        /// Checks if a given sheet is marked as has local changes.
        /// </summary>
        /// <param name="sheetId">The id of the sheet to check.</param>
        /// <returns>True if the sheet has local changes, otherwise false.</returns>
        public bool IsSheetWithLocalChanges(string sheetId)
        {
            lock (LockObject)
            {
                // The LEFT JOIN condition includes IsNewItem = 1, so i.ItemId is non-null only for
                // new items. The count is above 0 when any sheet item is flagged or any item on
                // the sheet is still new.
                return this._connection.ExecuteScalar<int>(
                    @"SELECT COUNT(*) FROM [SheetItem] si
                    LEFT OUTER JOIN [Item] i ON (i.ItemId = si.ItemId AND i.IsNewItem = 1)
                    WHERE si.SheetId = ? AND (si.HasLocalChanges = 1 OR i.ItemId IS NOT NULL)",
                    sheetId) > 0;
            }
        }

        /// <summary>
        /// Gets all observation rounds for a given a user.
        /// </summary>
        /// <param name="userId">The user id.</param>
        /// <returns>The observation rounds</returns>
        public IEnumerable<ObservationRound> GetObservationRoundsForUser(string userId)
        {
            lock (LockObject)
            {
                // Only rounds used by one of the user's sheets are returned, and the single-value
                // container round is left out through IsSingleValuePropertyContainer.
                return this._connection.Query<ObservationRound>(
                    @"SELECT r.* FROM ObservationRound r WHERE EXISTS (SELECT * FROM Sheet s WHERE s.ObservationRoundId = r.ObservationRoundId AND s.UserId = ?) AND r.IsSingleValuePropertyContainer = 0 ",
                    userId);
            }
        }

        /// <summary>
        /// Gets item property photos for a given item and property.
        /// </summary>
        /// <param name="itemId">The item id.</param>
        /// <param name="propertyId">The property id.</param>
        /// <returns>The list of item property photos.</returns>
        public IEnumerable<ItemPropertyPhoto> GetItemPropertyPhotosForItemAndProperty(string itemId, string propertyId)
        {
            lock (LockObject)
            {
                // Returns links for the item and property across every round.
                return this._connection.Query<ItemPropertyPhoto>(
                    @"SELECT ipp.* FROM [ItemPropertyPhoto] ipp WHERE ipp.ItemId = ? AND ipp.PropertyId = ?",
                    itemId,
                    propertyId);
            }
        }

        /// <summary>
        /// Gets photos for given item and property ids.
        /// </summary>
        /// <param name="itemId">The item id.</param>
        /// <param name="propertyId">The property id.</param>
        /// <returns>The list of photos.</returns>
        public IEnumerable<Photo> GetPhotosForItemAndProperty(string itemId, string propertyId)
        {
            lock (LockObject)
            {
                // Joins through ItemPropertyPhoto, so a photo linked twice for the same item and
                // property appears twice.
                return this._connection.Query<Photo>(
                    @"SELECT p.* FROM [Photo] p INNER JOIN [ItemPropertyPhoto] ipp ON (ipp.PhotoId == p.PhotoId) WHERE ipp.ItemId = ? AND ipp.PropertyId = ?",
                    itemId,
                    propertyId);
            }
        }

        /// <summary>
        /// Gets sheet items for a given sheet.
        /// </summary>
        /// <param name="sheetId">The sheet id.</param>
        /// <returns>The list of sheet items.</returns>
        public IEnumerable<SheetItem> GetSheetItemsForSheet(string sheetId)
        {
            lock (LockObject)
            {
                // Subitem rows copy their parent's Sequence, so sorting by Sequence and then
                // IsSubitem puts each parent row before its subitems, with display values compared
                // case-insensitively last.
                return this._connection.Query<SheetItem>(
                    @"SELECT si.* FROM [SheetItem] si INNER JOIN [Item] i ON i.ItemId = si.ItemId WHERE si.SheetId = ? ORDER BY si.Sequence ASC, si.IsSubitem ASC, i.DisplayValue COLLATE NOCASE ASC",
                    sheetId);
            }
        }

        /// <summary>
        /// Updates sheet item subitems.
        /// </summary>
        /// <returns>The amount of inserted subitems.</returns>
        public int UpdateSheetItemSubitems()
        {
            lock (LockObject)
            {
                // Every subitem row on every sheet is dropped and rebuilt from ParentItemId.
                this._connection.Execute("DELETE FROM [SheetItem] WHERE IsSubitem");

                // Adds one subitem row for each sheet row of a parent and each child item. Because
                // subitem rows were just deleted, only top-level rows act as parents, so children
                // of subitems are not listed.
                const string insertCommand =
                    "INSERT INTO [SheetItem] " +
                    "SELECT si.SheetId, i.ItemId, si.Sequence, 1 [IsSubitem], 0 [HasLocalChanges], null [ETag] " +
                    "FROM " +
                    " [SheetItem] si " +
                    "INNER JOIN [Item] i ON i.ParentItemId = si.ItemId ";

                // Returns the number of subitem rows rebuilt.
                return this._connection.Execute(insertCommand);
            }
        }

        /// <summary>
        /// Gets a set of items for a given sheet.
        /// </summary>
        /// <param name="sheetId">The sheet id.</param>
        /// <returns>The set of items.</returns>
        public IEnumerable<Item> GetItemsForSheet(string sheetId)
        {
            lock (LockObject)
            {
                // Ordered by sheet Sequence, then ParentItemId, then case-insensitive display
                // value.
                return this._connection.Query<Item>(
                    @"SELECT 
                      i.ItemId, 
                      i.DisplayValue, 
                      i.Description, 
                      i.Barcode, 
                      i.ParentItemId, 
                      i.IsNewItem, 
                      i.ETag
                    FROM [Item] i 
                    INNER JOIN [SheetItem] si ON (si.ItemId = i.ItemId)
                    WHERE si.SheetId = ? 
                    ORDER BY si.Sequence, i.ParentItemId, i.DisplayValue COLLATE NOCASE ASC",
                    sheetId);
            }
        }

        /// <summary>
        /// Gets item extra info for a given item.
        /// </summary>
        /// <param name="itemId">The item id.</param>
        /// <returns>The extra info.</returns>
        public ItemExtraInfo GetItemExtraInfo(string itemId)
        {
            lock (LockObject)
            {
                const string query = @"SELECT 
                  ItemId, 
                  ExtraInfoValuesJsonData, 
                  ETag
                FROM [ItemExtraInfo]
                WHERE ItemId = ? ";

                // SingleOrDefault returns null when the item has no row and throws if the table
                // holds more than one row for it.
                var itemExtraInfo = this._connection.Query<ItemExtraInfo>(query, itemId).SingleOrDefault();

                // The stored JSON becomes Values, sorted by Sequence and then by Key without
                // regard to case. The ExtraInfoValuesJsonData text itself is left as it was read.
                if (itemExtraInfo != null)
                {
                    // create values object from extra info json data string
                    var extraInfoValues = JsonConverter.Deserialize<ItemExtraInfoValue[]>(itemExtraInfo.ExtraInfoValuesJsonData);

                    // order by sequence then by key
                    itemExtraInfo.Values = extraInfoValues
                        .OrderBy(x => x.Sequence)
                        .ThenBy(x => x.Key, StringComparer.InvariantCultureIgnoreCase)
                        .ToArray();
                }

                return itemExtraInfo;
            }
        }

        /// <summary>
        /// Checks if a given item display value is unique amongst subitems of a given parent item.
        /// </summary>
        /// <param name="parentItemId">The parent item id.</param>
        /// <param name="itemId">The item id.</param>
        /// <param name="displayValue">The display value to check.</param>
        /// <returns>True if the display value is unique, otherwise false.</returns>
        public bool IsSubitemDisplayValueUnique(string parentItemId, string itemId, string displayValue)
        {
            // Only parentItemId is required. A null itemId means the candidate isn't stored yet,
            // so there is no own row to exclude from the count.
            if (parentItemId == null)
            {
                throw new ArgumentNullException("parentItemId");
            }

            lock (LockObject)
            {
                int conflicts;
                // For an existing item its own row is excluded, so renaming an item to its current
                // display value still counts as unique.
                if (itemId != null)
                {
                    const string query = @"SELECT COUNT(*) FROM [Item] WHERE ParentItemId = ? AND ItemId <> ? AND DisplayValue = ?";
                    conflicts = this._connection.ExecuteScalar<int>(query, parentItemId, itemId, displayValue);
                }
                else
                {
                    const string query = @"SELECT COUNT(*) FROM [Item] WHERE ParentItemId = ? AND DisplayValue = ?";
                    conflicts = this._connection.ExecuteScalar<int>(query, parentItemId, displayValue);
                }

                // A null displayValue never equals anything in SQL, so the count is 0 and the
                // method returns true.
                return conflicts == 0;
            }
        }

        /// <summary>
        /// Checks if a given item barcode is unique amongst subitems of a given parent item.
        /// </summary>
        /// <param name="itemId">The item id.</param>
        /// <param name="barcode">The barcode to check.</param>
        /// <returns>True if the barcode is unique, otherwise false.</returns>
        public bool IsSubitemBarcodeUnique(string itemId, string barcode)
        {
            // A null barcode is always treated as unique, without any query.
            if (barcode == null)
            {
                return true;
            }

            lock (LockObject)
            {
                int conflicts;
                // The count covers every Item row, whatever its parent. Only the item's own row is
                // excluded, when itemId is given.
                if (itemId != null)
                {
                    const string query = @"SELECT COUNT(*) FROM [Item] WHERE ItemId <> ? AND Barcode = ?";
                    conflicts = this._connection.ExecuteScalar<int>(query, itemId, barcode);
                }
                else
                {
                    const string query = @"SELECT COUNT(*) FROM [Item] WHERE Barcode = ?";
                    conflicts = this._connection.ExecuteScalar<int>(query, barcode);
                }

                return conflicts == 0;
            }
        }

        /// <summary>
        /// Gets properties for a given sheet.
        /// </summary>
        /// <param name="sheetId">The sheet id.</param>
        /// <returns>The properties for the sheet.</returns>
        public IEnumerable<SheetPropertyView> GetPropertiesForSheet(string sheetId)
        {
            lock (LockObject)
            {
                // we query for both subitem- and item properties to avoid sqlite quirks where it is not possible to both sort
                // and filter using a boolean expression returning the initial set of properties
                const string query = @"SELECT 
                  p.PropertyId [PropertyId], 
                  p.Name [Name], 
                  p.PropertyTypeId [PropertyTypeId], 
                  p.IsSingleValueProperty [IsSingleValueProperty], 
                  (SELECT Sequence
                    FROM PropertySetProperty psp
                    INNER JOIN Sheet s ON s.PropertySetId = psp.PropertySetId 
                    WHERE s.SheetId = ? AND psp.PropertyId = p.PropertyId) ItemSequence,
                  (SELECT Sequence
                    FROM PropertySetProperty psp
                    INNER JOIN Sheet s ON IFNULL(s.SubitemPropertySetId, s.PropertySetId) = psp.PropertySetId 
                    WHERE s.SheetId = ? AND psp.PropertyId = p.PropertyId) SubitemSequence,
                  (SELECT IsReadOnly
                    FROM PropertySetProperty psp
                    INNER JOIN Sheet s ON s.PropertySetId = psp.PropertySetId 
                    WHERE s.SheetId = ? AND psp.PropertyId = p.PropertyId) IsReadOnlyItems,
                  (SELECT PhotosAvailable
                    FROM PropertySetProperty psp
                    INNER JOIN Sheet s ON s.PropertySetId = psp.PropertySetId 
                    WHERE s.SheetId = ? AND psp.PropertyId = p.PropertyId) PhotosAvailableItems,
                  (SELECT IsReadOnly
                    FROM PropertySetProperty psp
                    INNER JOIN Sheet s ON IFNULL(s.SubitemPropertySetId, s.PropertySetId) = psp.PropertySetId 
                    WHERE s.SheetId = ? AND psp.PropertyId = p.PropertyId) IsReadOnlySubitems,
                  (SELECT PhotosAvailable
                    FROM PropertySetProperty psp
                    INNER JOIN Sheet s ON IFNULL(s.SubitemPropertySetId, s.PropertySetId) = psp.PropertySetId 
                    WHERE s.SheetId = ? AND psp.PropertyId = p.PropertyId) PhotosAvailableSubitems,
                  p.ETag [ETag]
                FROM Property p 
                WHERE p.PropertyId IN (
                  SELECT psp.PropertyId
                  FROM PropertySetProperty psp
                  INNER JOIN Sheet s ON (psp.PropertySetId IN (s.PropertySetId, s.SubitemPropertySetId))
                  WHERE s.SheetId = ?
                )";

                // All seven placeholders take sheetId. OrderByDescending on a bool puts item
                // properties first, and each group is then sorted by its own sequence. The subitem
                // sequence falls back to the item property set through IFNULL when the sheet has
                // no subitem set.
                var properties = this._connection.Query<SheetPropertyView>(query,
                    sheetId, // 1
                    sheetId, // 2
                    sheetId, // 3
                    sheetId, // 4
                    sheetId, // 5
                    sheetId, // 6
                    sheetId) // 7
                    .OrderByDescending(x => x.IsItemProperty) // item properties first
                    .ThenBy(x => x.IsItemProperty ? x.ItemSequence : x.SubitemSequence) // sorted by sequence
                    .ToArray();

                //  set constrains on each property
                foreach (var property in properties)
                {
                    // Each property gets its constraints from the strategy for its type id. An
                    // unknown type id throws InvalidOperationException and stops the whole call.
                    var constraintsStategy = this.GetGetPropertyConstraintsStrategy(property.PropertyTypeId);
                    property.Constraints = constraintsStategy.GetPropertyConstraints(this, property.PropertyId);
                }

                // mark the last item property
                for (int i = properties.Length - 1; i >= 1; i--)
                {
                    // Walks back from the end to the boundary between subitem and item properties.
                    // For [item, item, subitem, subitem] the step at index 2 finds the boundary
                    // and marks index 1. If every property is an item property, or none is,
                    // nothing is marked.
                    var cur = properties[i];
                    var prev = properties[i - 1];

                    if (!cur.IsItemProperty && prev.IsItemProperty)
                    {
                        prev.IsLastItemProperty = true;
                        break;
                    }
                }

                return properties;
            }
        }

        /// <summary>
        /// Retrieves sheet properties by executing a given epcific query.
        /// </summary>
        /// <param name="query">The query to execute.</param>
        /// <param name="sheetId">The sheet id of the sheet to retrieve properties for.</param>
        /// <returns></returns>
        public IEnumerable<SheetPropertyView> GetPropertiesForSheetImpl(string query, string sheetId)
        {
            // Runs the caller's query with sheetId as its only argument, then attaches constraints
            // just as GetPropertiesForSheet does. The query must select the columns
            // SheetPropertyView maps.
            var properties = this._connection.Query<SheetPropertyView>(query, sheetId);
            //  set constrains on each property
            foreach (var property in properties)
            {
                var constraintsStategy = this.GetGetPropertyConstraintsStrategy(property.PropertyTypeId);
                property.Constraints = constraintsStategy.GetPropertyConstraints(this, property.PropertyId);
            }
            return properties;
        }

        /// <summary>
        /// Adds or updates an item.
        /// </summary>
        /// <typeparam name="T">The type of the item.</typeparam>
        /// <param name="item">The item to add or update.</param>
        /// <param name="keySelector">The key selector.</param>
        /// <returns>The number of added/updated rows.</returns>
        public int AddOrUpdateItem<T>(T item, System.Linq.Expressions.Expression<Func<T, bool>> keySelector) where T : class, new()
        {
            lock (LockObject)
            {
                // SingleOrDefault throws if keySelector matches more than one row. Update goes
                // through the cached primary key map, while the insert calls sqlite-net directly.
                return this._connection.Table<T>().Where(keySelector).SingleOrDefault() != null
                   ? this.Update(item)
                   : this._connection.Insert(item);
            }
        }

        /// <summary>
        /// Deletes an item given its id.
        /// </summary>
        /// <typeparam name="T">The type of the item.</typeparam>
        /// <param name="id">The id of the item to delete.</param>
        /// <returns>The number of deleted rows.</returns>
        public int DeleteItem<T>(int id)
        {
            lock (LockObject)
            {
                // sqlite-net deletes by the mapped primary key of T, so this suits types with an
                // integer key.
                return this._connection.Delete<T>(id);
            }
        }

        /// <summary>
        /// Gets a property value represented by a propertyValueId.
        /// </summary>
        /// <param name="propertyValueId">The id of the property value.</param>
        /// <returns>The value of the property.</returns>
        public PropertyValue GetPropertyValue(string propertyValueId)
        {
            lock (LockObject)
            {
                // Returns null for an unknown id. Otherwise the typed Value is attached through
                // the property's strategy.
                var propertyValue = this._connection.Find<PropertyValue>(x => x.PropertyValueId == propertyValueId);

                if (propertyValue != null)
                {
                    this.SetPropertyValueValueFromDb(propertyValue);
                }

                return propertyValue;
            }
        }

        /// <summary>
        /// Gets a set initial property values for a given sheet.
        /// </summary>
        /// <param name="sheetId">The sheet id.</param>
        /// <param name="itemIds">The item ids of items present in the sheet.</param>
        /// <returns>The set of initial property values.</returns>
        public IEnumerable<PropertyValue> GetInitialPropertyValues(string sheetId, params string[] itemIds)
        {
            lock (LockObject)
            {
                // One placeholder per item id, so three ids give "?, ?, ?". The arguments are then
                // sheetId followed by the ids in order.
                var itemIdPlaceholders = string.Join(", ", itemIds.Select(itemId => "?"));

                string query =
                    "SELECT pv2.* " +
                    "FROM PropertyValue pv2 " +
                    "WHERE pv2.PropertyValueId IN ( " +
                    "  SELECT pv.PropertyValueId " +
                    "  FROM PropertyValue pv " +
                    "  INNER JOIN PropertySetProperty psp ON (psp.PropertyId = pv.PropertyId) " +
                    "  INNER JOIN Property p ON (p.PropertyId = psp.PropertyId) " +
                    "  INNER JOIN Sheet s ON (psp.PropertySetId IN (s.PropertySetId, s.SubitemPropertySetId)) " +
                    "  WHERE s.SheetId = ? " +
                    "  AND pv.ItemId IN (" + itemIdPlaceholders + ") " +
                    "  AND (pv.ObservationRoundId = s.ObservationRoundId OR p.IsSingleValueProperty = 1)" +
                    "  ORDER BY pv.ObservationDateTime DESC " +
                    ")";

                var queryArgs = new List<object> { sheetId };
                queryArgs.AddRange(itemIds);
                queryArgs.Add(SingleValuePropertyContainerId);

                var result = this._connection.Query<PropertyValue>(query, queryArgs.ToArray());

                // Loads each row's typed value through the property's strategy, one Property
                // lookup and one value query per row.
                foreach (var propertyValue in result)
                {
                    this.SetPropertyValueValueFromDb(propertyValue);
                }

                return result;
            }
        }

        /// <summary>
        /// Queries for property values using a given predicate.
        /// </summary>
        /// <param name="predicate">A function to test each element for a condition</param>
        /// <returns>A set of property values.</returns>
        public IEnumerable<PropertyValue> GetPropertyValues(System.Linq.Expressions.Expression<Func<PropertyValue, bool>> predicate)
        {
            lock (LockObject)
            {
                // Starts at -1 and holds the real row count only once the query has finished; the
                // timing message reads it through the closure.
                int count = -1;
                using (LogUtils.TimedDebugLog(Log, x => $"Queried #{count} property values in {x} ms."))
                {
                    var result = this._connection.Table<PropertyValue>().Where(predicate).ToList();
                    foreach (var propertyValue in result)
                    {
                        this.SetPropertyValueValueFromDb(propertyValue);
                    }

                    count = result.Count;
                    return result;
                }
            }
        }

        /// <summary>
        /// Gets all items to synchronize (to the server.)
        /// </summary>
        /// <param name="userId">The id of the user to get items to synchronize for.</param>
        /// <returns>The set of items to synchronize.</returns>
        /// <remarks>
        /// Sheets with synchronizationstate 'final' are included since they may be revived later on and there may be items with local changes that
        /// should be synchronized.
        /// </remarks>
        public List<Item> GetItemsToSynchronize(string userId)
        {
            // Selects the new items on the user's sheets whose sheet is in the Synchronize or
            // Final state.
            const string getItemsToSynchronizeQuery =
                @"SELECT i.*
                FROM [Item] i 
                WHERE i.ItemId IN (
                  SELECT i2.ItemId
                  FROM [Item] i2
                  INNER JOIN [SheetItem] si ON si.ItemId = i2.ItemId
                  INNER JOIN [Sheet] s ON s.SheetId = si.SheetId
                  WHERE s.UserId = ?
                  AND s.SynchronisationState IN (?, ?)
                  AND i2.IsNewItem = 1
                )
                AND i.IsNewItem = 1 ";

            lock (LockObject)
            {
                int count = -1;
                using (LogUtils.TimedDebugLog(Log, ms => $"queried #{count} items (to synchronize) in {ms} ms"))
                {
                    // The two states fill the IN list. Items already mapped (IsNewItem 0) never
                    // appear.
                    var itemsToSynchronize = this._connection.Query<Item>(getItemsToSynchronizeQuery, userId, SheetSynchronisationState.Synchronize, SheetSynchronisationState.Final);
                    count = itemsToSynchronize.Count;
                    return itemsToSynchronize;
                }
            }
        }

        /// <summary>
        /// Gets all property values to synchronize (to the server.)
        /// </summary>
        /// <param name="userId">The id of the user to get property values to synchronize for.</param>
        /// <returns>The set of property values to synchronize.</returns>
        public List<PropertyValue> GetPropertyValuesToSynchronize(string userId)
        {
            // Selects the flagged values of items that are no longer new, shown on one of the
            // user's sheets in Synchronize or Final state, and whose item has no ItemError row.
            // Values of new items wait until UpdateItemFromIdMapping has cleared IsNewItem.
            const string getPropertyValuesToSynchronizeQuery = @"SELECT pv.* 
                FROM [PropertyValue] pv
                INNER JOIN [Item] i ON (i.ItemId = pv.ItemId AND i.IsNewItem = 0)
                WHERE (pv.IsNew OR pv.IsChanged OR pv.IsDeleted)
                AND EXISTS (
                  SELECT * 
                  FROM [Sheet] s 
                  INNER JOIN [PropertySetProperty] psp ON (psp.PropertySetId IN (s.PropertySetId, s.SubitemPropertySetId))
                  INNER JOIN [Property] p ON (p.PropertyId = psp.PropertyId)
                  INNER JOIN [SheetItem] si ON (si.SheetId = s.SheetId)
                  WHERE s.UserId = ?
                  AND (s.ObservationRoundId = pv.ObservationRoundId OR p.IsSingleValueProperty = 1)
                  AND s.SynchronisationState IN (?, ?)
                  AND psp.PropertyId = pv.PropertyId
                  AND si.ItemId = pv.ItemId
                )
                AND NOT EXISTS (
                  SELECT * 
                  FROM [ItemError] ie
                  WHERE ie.ItemId = i.ItemId
                )
                ";

            lock (LockObject)
            {
                int count = -1;
                using (LogUtils.TimedDebugLog(Log, ms => $"queried #{count} property values (to synchronize) in {ms} ms"))
                {
                    // Each returned value gets its typed Value loaded through the strategy, one
                    // extra query per row.
                    var propertyValuesToSynchronize = this._connection.Query<PropertyValue>(getPropertyValuesToSynchronizeQuery, userId, SheetSynchronisationState.Synchronize, SheetSynchronisationState.Final);

                    foreach (var propertyValue in propertyValuesToSynchronize)
                    {
                        this.SetPropertyValueValueFromDb(propertyValue);
                    }

                    count = propertyValuesToSynchronize.Count;
                    return propertyValuesToSynchronize;
                }
            }
        }

        /// <summary>
        /// Gets all item property photos to synchronize (to the server). Item property photos that are connected to a
        /// sheet that is marked as 'final' are also pulled for synchronization.
        /// </summary>
        /// <param name="userId">The id of the user to get item property photos to synchronize for.</param>
        /// <returns>The set of item property photos to synchronize.</returns>
        /// <remarks>
        /// Sheets with observation round id that is not valid (since sheet meta info has not been downloaded) are ignored.
        /// Sheets with synchronizationstate 'final' are included since they may be revived later on and there may be item property photos that
        /// should be synchronized.
        /// </remarks>
        public List<ItemPropertyPhoto> GetItemPropertyPhotosToSynchronize(string userId)
        {
            // Selects links still waiting to upload whose photo belongs to the user and whose item
            // is no longer new, shown on one of the user's sheets in Synchronize or Final state.
            // Inside EXISTS the alias p means Property; outside it, p is the Photo table.
            const string getItemPropertyPhotosToSynchronizeQuery =
                "SELECT ipp.* " +
                "FROM [ItemPropertyPhoto] ipp " +
                "INNER JOIN [Photo] p on (p.PhotoId = ipp.PhotoId) " +
                "INNER JOIN [Item] i on (i.ItemId = ipp.ItemId AND i.IsNewItem = 0) " +
                "WHERE p.UserId = ? " +
                "AND ipp.PhotoNeedsToBeUploaded = 1 " +
                "AND EXISTS ( " +
                "  SELECT * " +
                "  FROM [Sheet] s " +
                "  INNER JOIN [PropertySetProperty] psp ON (psp.PropertySetId IN (s.PropertySetId, s.SubitemPropertySetId)) " +
                "  INNER JOIN [Property] p ON (p.PropertyId = psp.PropertyId) " +
                "  INNER JOIN [SheetItem] si ON (si.SheetId = s.SheetId) " +
                "  WHERE s.UserId = ? " +
                "  AND s.SynchronisationState IN (?, ?) " +
                "  AND psp.PropertyId = ipp.PropertyId " +
                "  AND si.ItemId = ipp.ItemId " +
                "  AND (s.ObservationRoundId = ipp.ObservationRoundId OR p.IsSingleValueProperty = 1) " +
                ") ";

            lock (LockObject)
            {
                // userId fills both the Photo owner check and the sheet owner check.
                return this._connection.Query<ItemPropertyPhoto>(
                    getItemPropertyPhotosToSynchronizeQuery,
                    userId,
                    userId,
                    SheetSynchronisationState.Synchronize,
                    SheetSynchronisationState.Final);
            }
        }

        /// <summary>
        /// Gets all sheets with synchronization state final to some user, but where all "local changes" already
        /// have been synchronized.
        /// </summary>
        /// <param name="userId">The id of the user to get sheets for.</param>
        /// <returns>A list of sheets.</returns>
        public List<Sheet> GetSheetsToMarkAsFinal(string userId)
        {
            // Selects the user's Final sheets with no PropertyValueError on any value of their
            // items and properties (in any round), and no link of theirs for the sheet's round
            // still waiting to upload.
            const string getSheetsToMarkAsFinalQuery =
                @"select s1.* from Sheet s1
                where s1.UserId = ?
                and s1.SynchronisationState = ?
                and not exists (
                  select *
                  from Sheet s
                  inner join SheetItem si on (si.SheetId = s.SheetId)
                  inner join PropertySetProperty psp on (psp.PropertySetId IN (s.PropertySetId, s.SubitemPropertySetId))
                  inner join PropertyValue pv on (pv.ItemId = si.ItemId and pv.PropertyId = psp.PropertyId)
                  inner join PropertyValueError pve on (pve.PropertyValueId = pv.PropertyValueId)
                  where s.SheetId = s1.SheetId
                )and not exists (
                  select *
                  from Sheet s2
                  inner join SheetItem si on (si.SheetId = s2.SheetId)
                  inner join PropertySetProperty psp on (psp.PropertySetId IN (s2.PropertySetId, s2.SubitemPropertySetId))
                  inner join ItemPropertyPhoto ipp on (ipp.ItemId = si.ItemId and ipp.PropertyId = psp.PropertyId and ipp.ObservationRoundId = s2.ObservationRoundId and ipp.PhotoNeedsToBeUploaded = 1)
                  where s2.SheetId = s1.SheetId
                )";

            lock (LockObject)
            {
                return this._connection.Query<Sheet>(getSheetsToMarkAsFinalQuery, userId, SheetSynchronisationState.Final);
            }
        }

        /// <summary>
        /// Queries the database for the item property photo for a given item and property.
        /// </summary>
        /// <param name="itemId">The item id.</param>
        /// <param name="propertyId">The property id.</param>
        /// <param name="observationRoundId">The observation round id.</param>
        /// <returns>The item property photo.</returns>
        public List<Photo> GetItemPropertyPhotoForItem(string itemId, string propertyId, string observationRoundId)
        {
            lock (LockObject)
            {
                // Matches the round exactly, or any round when the property is single-value.
                return this._connection.Query<Photo>(
                    "SELECT p.* "
                    + "FROM Photo p "
                    + "INNER JOIN ItemPropertyPhoto ipp ON (ipp.PhotoId = p.PhotoId) "
                    + "INNER JOIN Property prop ON (prop.PropertyId = ipp.PropertyId) "
                    + "WHERE ipp.ItemId = ? "
                    + "AND ipp.PropertyId = ? "
                    + "AND (ipp.ObservationRoundId = ? OR prop.IsSingleValueProperty = 1) ",
                    itemId,
                    propertyId,
                    observationRoundId);
            }
        }

        /// <summary>
        /// Queries the database for the item property photos for a given property given an observation round.
        /// </summary>
        /// <param name="propertyId">The id of the property.</param>
        /// <param name="observationRoundId">
        /// The observation round id.
        /// </param>
        /// <returns>The item property photos.</returns>
        public List<ItemPropertyPhoto> GetItemPropertyPhotosForProperty(string propertyId, string observationRoundId)
        {
            lock (LockObject)
            {
                // Matches the round exactly, or any round when the property is single-value.
                return this._connection.Query<ItemPropertyPhoto>(
                    "SELECT ipp.* "
                    + "FROM ItemPropertyPhoto ipp "
                    + "INNER JOIN Property p ON (p.PropertyId = ipp.PropertyId) "
                    + "WHERE ipp.PropertyId = ? "
                    + "AND (ipp.ObservationRoundId = ? OR p.IsSingleValueProperty = 1) ",
                    propertyId,
                    observationRoundId);
            }
        }

        /// <summary>
        /// Looks up the property's type id, then asks that type's strategy to load the value row by
        /// PropertyValueId. Callers hold LockObject.
        /// </summary>
        private void SetPropertyValueValueFromDb(PropertyValue propertyValue)
        {
            var property = this._connection.Find<Property>(x => x.PropertyId == propertyValue.PropertyId);
            var getValueStrategy = this.GetGetValueStrategy(property.PropertyTypeId);
            propertyValue.Value = getValueStrategy.GetValue(this, propertyValue.PropertyValueId);
        }

        private IEnumerable<string> GetPrimaryKeyColumnNamesFromTableInfo(string tableName)
        {
            // In table_info the pk column is 0 for non-key columns and the 1-based position within
            // the key for key columns. For a key (ItemId, PropertyId) this returns ["ItemId",
            // "PropertyId"], in that order.
            var command = string.Format("PRAGMA table_info([{0}])", tableName);

            // return the list of column names ordered by the pk value (primary key index in primary key)
            return this._connection.CreateCommand(command).ExecuteQuery<PragmaTableInfo>()
                .Where(column => column.pk > 0)
                .OrderBy(column => column.pk)
                .Select(column => column.name)
                .ToArray();
        }

        private PrimaryKeyColumnMap GetPrimaryKeyColumnNames(Type objType)
        {
            PrimaryKeyColumnMap primaryKeyColumnNames;
            // Filled on first use for each type and reused afterwards.
            if (!this._primaryKeyColumnMappings.TryGetValue(objType, out primaryKeyColumnNames))
            {
                var map = this._connection.GetMapping(objType);

                var primaryKeyColumnNamesForType = this.GetPrimaryKeyColumnNamesFromTableInfo(map.TableName);

                // Every mapped column that isn't part of the key becomes a SET target in
                // UpdateImpl.
                var columnsToUpdate = map.Columns
                    .Where(column => primaryKeyColumnNamesForType.All(x => x != column.Name))
                    .ToArray();

                // Single throws if a key column reported by the table has no matching column in
                // sqlite-net's mapping.
                primaryKeyColumnNames = new PrimaryKeyColumnMap(
                    primaryKeyColumnNamesForType.Select(columnName => map.Columns.Single(c => c.Name == columnName)).ToArray(),
                    columnsToUpdate);

                this._primaryKeyColumnMappings.Add(objType, primaryKeyColumnNames);
            }

            return primaryKeyColumnNames;
        }

        /// <summary>
        /// Deletes a property value.
        /// </summary>
        /// <param name="propertyValue">The property value to delete.</param>
        /// <returns>The number of deleted rows.</returns>
        public int DeletePropertyValue(PropertyValue propertyValue)
        {
            lock (LockObject)
            {
                // The typed value row goes before its PropertyValue row. Delete returns 0 for a
                // null value, so this check only avoids the call.
                if (propertyValue.Value != null)
                {
                    this.Delete(propertyValue.Value);
                }

                // Returns only the PropertyValue delete count. The debug log prints the value
                // object that was already deleted.
                var deleted = this.Delete(propertyValue);
                if (deleted > 0)
                {
                    Log.Debug(m => m(
                        "Deleted property value with id '{0}' and value '{1}'",
                        propertyValue.PropertyValueId,
                        propertyValue.Value));
                }

                return deleted;
            }
        }

        /// <summary>
        /// Deletes a property value by its id.
        /// </summary>
        /// <param name="propertyValueId">The id of the property value to delete.</param>
        /// <returns>The number of deleted rows.</returns>
        public int DeletePropertyValueById(string propertyValueId)
        {
            lock (LockObject)
            {
                // Loads the row together with its typed value, so DeletePropertyValue can delete
                // both.
                var propertyValue = this.GetPropertyValue(propertyValueId);
                return this.DeletePropertyValue(propertyValue);
            }
        }

        /// <summary>
        /// Deletes an entity.
        /// </summary>
        /// <param name="obj">The entity to delete.</param>
        /// <returns>The number of deleted rows.</returns>
        public int Delete(object obj)
        {
            lock (LockObject)
            {
                if (obj == null)
                {
                    return 0;
                }

                var objType = obj.GetType();
                // Builds SQL such as "delete from [PropertyValue] where [PropertyValueId] = ? ",
                // joining composite keys with " and ". The key values are read from the object in
                // the same column order.
                var primaryKeyColumnMap = this.GetPrimaryKeyColumnNames(objType);
                var map = this._connection.GetMapping(objType);
                var pkValues = primaryKeyColumnMap.PrimaryKeyColumns.Select(x => x.GetValue(obj));
                var command = string.Format(
                    "delete from [{0}] where {1} ",
                    map.TableName,
                    string.Join(" and ", primaryKeyColumnMap.PrimaryKeyColumns.Select(x => string.Format("[{0}] = ?", x.Name))));

                int count;
                try
                {
                    count = this._connection.Execute(command, pkValues.ToArray());
                }
                catch (SQLiteException ex)
                {
                    // Only a not-null constraint failure is turned into
                    // NotNullConstraintViolationException; every other SQLiteException is rethrown
                    // unchanged.
                    if (ex.Result == SQLite3.Result.Constraint
                        && SQLite3.ExtendedErrCode(this._connection.Handle) == SQLite3.ExtendedResult.ConstraintNotNull)
                    {
                        throw NotNullConstraintViolationException.New(ex, map, obj);
                    }

                    throw;
                }

                return count;
            }
        }

        /// <summary>
        /// Updates an entity.
        /// </summary>
        /// <param name="obj">The entity to update.</param>
        /// <param name="checkETag">if set to <c>true</c> [check e tag].</param>
        /// <returns>The number of affected rows.</returns>
        public int Update(object obj, bool checkETag = false)
        {
            lock (LockObject)
            {
                return this.UpdateImpl(obj, checkETag);
            }
        }

        /// <summary>
        /// The unlocked body of Update, used directly by ProcessPropertyValues paths that already
        /// hold LockObject. A null object returns 0.
        /// </summary>
        public int UpdateImpl(object obj, bool checkETag = false)
        {
            if (obj == null)
            {
                return 0;
            }

            int rowsAffected;
            var objType = obj.GetType();
            var primaryKeyColumnMap = this.GetPrimaryKeyColumnNames(objType);
            var map = this._connection.GetMapping(objType);

            var nonPkValues = primaryKeyColumnMap.ColumnsToUpdate.Select(x => x.GetValue(obj));
            var pkValues = primaryKeyColumnMap.PrimaryKeyColumns.Select(x => x.GetValue(obj));

            // The parameters follow the SQL: non-key values for SET, then key values for WHERE,
            // then the optional ETag last.
            var allUpdateParameters = new List<object>(nonPkValues);
            allUpdateParameters.AddRange(pkValues);

            var hasETag = obj as IHasETag;
            // The ETag check is silently dropped for objects that don't implement IHasETag.
            checkETag = checkETag && hasETag != null;

            if (checkETag)
            {
                allUpdateParameters.Add(hasETag.ETag);
            }

            // For a table keyed by ItemId with columns A and B this builds "update [T] set [A] =
            // ?,[B] = ? where [ItemId] = ?". With checkETag it appends " and [ETag] <> ?", so a
            // row whose stored ETag already equals the object's ETag isn't updated and 0 is
            // returned.
            var command = string.Format(
                "update [{0}] set {1} where {2}{3}",
                map.TableName,
                string.Join(",", primaryKeyColumnMap.ColumnsToUpdate.Select(x => string.Format("[{0}] = ?", x.Name))),
                string.Join(" and ", primaryKeyColumnMap.PrimaryKeyColumns.Select(x => string.Format("[{0}] = ?", x.Name))),
                checkETag ? " and [ETag] <> ?" : string.Empty);

            try
            {
                rowsAffected = this._connection.Execute(command, allUpdateParameters.ToArray());
            }
            catch (SQLiteException ex)
            {
                // Same not-null mapping as Delete; any other failure is rethrown unchanged.
                if (ex.Result == SQLite3.Result.Constraint
                    && SQLite3.ExtendedErrCode(this._connection.Handle) == SQLite3.ExtendedResult.ConstraintNotNull)
                {
                    throw NotNullConstraintViolationException.New(ex, map, obj);
                }

                throw;
            }

            return rowsAffected;
        }

        /// <summary>
        /// Disposes this database context.
        /// </summary>
        public virtual void Dispose()
        {
            // Virtual so subclasses can release their own resources. It closes the connection,
            // after which every method fails.
            this._connection.Dispose();
        }

        /// <summary>
        /// Resets all sheet synchronization states (to None).
        /// </summary>
        /// <returns>The number of affected rows.</returns>
        public int ResetSheetSynchronizationStates()
        {
            lock (LockObject)
            {
                // Updates every Sheet row with no filter.
                const string resetSheetSynchronizationSatesCommand = "UPDATE [Sheet] SET SynchronisationState = ?";
                return this._connection.Execute(resetSheetSynchronizationSatesCommand, SheetSynchronisationState.None);
            }

        }

        /// <summary>
        /// Updates the synchronization state of a given sheet.
        /// </summary>
        /// <param name="sheetId">The id of the sheet.</param>
        /// <param name="synchronisationState">The state of the sheet.</param>
        /// <returns>The number of affected rows.</returns>
        public int UpdateSheetSynchronisationState(string sheetId, SheetSynchronisationState synchronisationState)
        {
            lock (LockObject)
            {
                const string updateSheetSynchronizationCommand = "UPDATE [Sheet] SET SynchronisationState = ? WHERE SheetId = ?";
                return this._connection.Execute(updateSheetSynchronizationCommand, synchronisationState, sheetId);
            }
        }

        /// <summary>
        /// Updates the refinement settings used for a given sheet.
        /// </summary>
        /// <param name="sheetId">The sheet id.</param>
        /// <param name="sheetRefinementSettingsJson">The refinement settings to save.</param>
        /// <returns>The number of affected rows.</returns>
        public int UpdateSheetRefinementSettings(string sheetId, string sheetRefinementSettingsJson)
        {
            lock (LockObject)
            {
                // INSERT OR REPLACE, so saving for a sheet that already has settings replaces the
                // stored JSON.
                const string insertOrReplaceSheetRefinementSettingsCommand =
                    "INSERT OR REPLACE INTO [SheetRefinementSettings] (SheetId, SheetRefinementSettingsJson) VALUES (?, ?)";
                return this._connection.Execute(insertOrReplaceSheetRefinementSettingsCommand, sheetId, sheetRefinementSettingsJson);
            }
        }

        /// <summary>
        /// Gets the refinement settings for a given sheet.
        /// </summary>
        /// <param name="sheetId">The sheet id.</param>
        /// <returns>The refinement settings (serialized as json) for the given sheet.</returns>
        public string GetSheetRefinementSettings(string sheetId)
        {
            lock (LockObject)
            {
                var result = this._connection.Query<SheetRefinementSettingsResult>(
                    "SELECT SheetId, SheetRefinementSettingsJson FROM SheetRefinementSettings WHERE SheetId = ?",
                    sheetId)
                    .SingleOrDefault();

                // Returns null when the sheet has no stored settings.
                return result != null
                       ? result.SheetRefinementSettingsJson
                       : null;
            }
        }

        /// <summary>
        /// Maps a proxy user id to a user.
        /// </summary>
        /// <param name="proxyUser">A mapping from a proxy user to a user.</param>
        /// <returns>The number of affected rows.</returns>
        public int InsertOrReplaceProxyUser(ProxyUser proxyUser)
        {
            lock (LockObject)
            {
                // Any UserId already set on the argument is replaced. A proxy "u1" gets UserId
                // "u1" when a User row "u1" exists, and null otherwise.
                var user = this.GetUser(proxyUser.ProxyUserId);
                proxyUser.UserId = user != null
                    ? user.UserId
                    : null;

                return this.InsertOrReplaceProxyUserImpl(proxyUser);
            }
        }

        private int InsertOrReplaceProxyUserImpl(ProxyUser proxyUser)
        {
            // Updates by primary key when a mapping exists and inserts otherwise. Callers hold
            // LockObject; the nested Find, Insert and Update re-enter it.
            var existing = this.Find<ProxyUser>(x => x.ProxyUserId == proxyUser.ProxyUserId);

            return existing == null
                ? this.Insert(proxyUser)
                : this.Update(proxyUser);
        }

        /// <summary>
        /// Updates 'has local changes' flags on all sheet items to reflect a new status.
        /// </summary>
        public void UpdateHasLocalChangesFlags()
        {
            lock (LockObject)
            {
                // Rebuilds HasLocalChanges for every sheet item from scratch. The helper table
                // must start empty, and the last step empties it again.
                using (LogUtils.TimedDebugLog(Log, ms => $"update 'has local changes' [check property values changes] in {ms} ms"))
                {
                    // Collects each sheet and item pair showing a flagged value, in the sheet's
                    // round or in any round for single-value properties. GROUP BY 1, 2 writes each
                    // pair once.
                    const string affectedSheetItemsInsert = @"
INSERT INTO [SheetItemWithLocalChanges]
SELECT 
  s.SheetId,
  pv.ItemId
FROM [PropertyValue] pv
INNER JOIN PropertySetProperty psp ON (psp.PropertyId = pv.PropertyId)
INNER JOIN Property p ON (p.PropertyId = psp.PropertyId)
INNER JOIN Sheet s ON (psp.PropertySetId IN (s.PropertySetId, s.SubitemPropertySetId) AND (s.ObservationRoundId = pv.ObservationRoundId OR p.IsSingleValueProperty = 1))
INNER JOIN SheetItem si ON si.SheetId = s.SheetId AND si.ItemId = pv.ItemId
WHERE pv.IsNew OR pv.IsChanged OR pv.IsDeleted
GROUP BY 1, 2
";
                    this._connection.Execute(affectedSheetItemsInsert);
                }

                using (LogUtils.TimedDebugLog(Log, ms => $"update 'has local changes' [check photo changes] in {ms} ms"))
                {
                    // Adds pairs that show a link still waiting to upload. INSERT OR REPLACE is
                    // used because a pair may already have been added by the value step.
                    const string affectedSheetItemsInsert = @"INSERT OR REPLACE INTO [SheetItemWithLocalChanges] " +
                                                            "SELECT s.SheetId, ipp.ItemId " +
                                                            "FROM ItemPropertyPhoto ipp " +
                                                            "INNER JOIN PropertySetProperty psp ON (psp.PropertyId = ipp.PropertyId) " +
                                                            "INNER JOIN Property p ON (p.PropertyId = psp.PropertyId) " +
                                                            "INNER JOIN Sheet s ON (psp.PropertySetId IN (s.PropertySetId, s.SubitemPropertySetId) AND (s.ObservationRoundId = ipp.ObservationRoundId OR p.IsSingleValueProperty = 1)) " +
                                                            "INNER JOIN SheetItem si ON si.SheetId = s.SheetId AND si.ItemId = ipp.ItemId " +
                                                            "WHERE ipp.PhotoNeedsToBeUploaded " +
                                                            "GROUP BY 1, 2 ";
                    this._connection.Execute(affectedSheetItemsInsert);
                }

                using (LogUtils.TimedDebugLog(Log, ms => $"update 'has local changes' [reset] in {ms} ms"))
                {
                    // All flags are reset before the next step sets them, so a pair with no
                    // remaining changes ends up at 0.
                    const string updateResetFlagsCommand = "UPDATE [SheetItem] SET HasLocalChanges = 0 WHERE HasLocalChanges = 1";
                    this._connection.Execute(updateResetFlagsCommand);
                }

                using (LogUtils.TimedDebugLog(Log, ms => $"update 'has local changes' [flag] in {ms} ms"))
                {
                    // Sets the flag on exactly the pairs collected in the helper table.
                    const string query = @"
UPDATE [SheetItem] 
SET HasLocalChanges = 1 
WHERE EXISTS (
    SELECT * 
    FROM [SheetItemWithLocalChanges] 
    WHERE SheetItemWithLocalChanges.SheetId = SheetItem.SheetId 
    AND SheetItemWithLocalChanges.ItemId = SheetItem.ItemId
)";
                    this._connection.Execute(query);
                }

                using (LogUtils.TimedDebugLog(Log, ms => $"update 'has local changes' [clean temp tbl] in {ms} ms"))
                {
                    // Empties the helper table so the next run, including the per-item overload,
                    // starts clean.
                    const string affectedSheetItemsDeleteCommand = @"DELETE FROM [SheetItemWithLocalChanges]";
                    this._connection.Execute(affectedSheetItemsDeleteCommand);
                }
            }
        }

        /// <summary>
        /// Updates 'has local changes' flags for a specific sheet item.
        /// </summary>
        /// <param name="sheetId">The sheet id.</param>
        /// <param name="itemId">The item id.</param>
        public void UpdateHasLocalChangesFlags(string sheetId, string itemId)
        {


            // A narrower version of the rebuild: only sheet items that can share values with the
            // given one are recomputed, and every other flag is left alone.
            lock (LockObject)
            {
                using (LogUtils.TimedDebugLog(Log, ms => $"update 'has local changes' [calculating affected sheetitem] in {ms} ms"))
                {
                    // The inner query lists the properties this sheet item shows, with its sheet's
                    // round. The outer part finds every sheet that lists the same item with one of
                    // those properties in the same round, or in any round for single-value
                    // properties. Those sheet items, including the given one, go into
                    // SheetItemTempTable.
                    const string affectedSheetItemsInsert = @"INSERT INTO SheetItemTempTable
SELECT 
  si.SheetId,
  si.ItemId
FROM (
    SELECT si.ItemId, s.ObservationRoundId, psp.PropertyId, p.IsSingleValueProperty
    FROM SheetItem si
    INNER JOIN Sheet s ON (s.SheetId = si.SheetId)
    INNER JOIN PropertySetProperty psp ON (psp.PropertySetId IN (s.PropertySetId, s.SubitemPropertySetId))
    INNER JOIN Property p ON (p.PropertyId = psp.PropertyId)
    WHERE si.SheetId = ?
    AND si.ItemId = ?
) i
INNER JOIN PropertySetProperty psp ON (psp.PropertyId = i.PropertyId)
INNER JOIN Sheet s ON (psp.PropertySetId IN (s.PropertySetId, s.SubitemPropertySetId) AND (s.ObservationRoundId = i.ObservationRoundId OR i.IsSingleValueProperty = 1))
INNER JOIN SheetItem si ON (si.SheetId = s.SheetId AND si.ItemId = i.ItemId)
GROUP BY 1, 2
";
                    this._connection.Execute(affectedSheetItemsInsert, sheetId, itemId);
                }

                using (LogUtils.TimedDebugLog(Log, ms => $"update 'has local changes' [check property values changes] in {ms} ms"))
                {
                    // Collects the affected pairs that show a flagged value. It assumes
                    // SheetItemWithLocalChanges starts empty, which the clean-up steps below
                    // restore.
                    const string affectedSheetItemsInsert = @"INSERT INTO SheetItemWithLocalChanges
SELECT 
  si.SheetId,
  si.ItemId
FROM SheetItemTempTable si
INNER JOIN Sheet s ON (s.SheetId = si.SheetId)
INNER JOIN PropertySetProperty psp ON (psp.PropertySetId IN (s.PropertySetId, s.SubitemPropertySetId))
INNER JOIN Property p ON (p.PropertyId = psp.PropertyId)
INNER JOIN PropertyValue pv ON (pv.ItemId = si.ItemId AND pv.PropertyId = psp.PropertyId AND (pv.ObservationRoundId = s.ObservationRoundId OR p.IsSingleValueProperty = 1) AND (pv.IsNew = 1 OR pv.IsChanged = 1 OR pv.IsDeleted = 1))
GROUP BY 1, 2
";
                    this._connection.Execute(affectedSheetItemsInsert);
                }

                using (LogUtils.TimedDebugLog(Log, ms => $"update 'has local changes' [check photo changes] in {ms} ms"))
                {
                    // Same check for links still waiting to upload. OR REPLACE allows a pair the
                    // value step already added.
                    const string affectedSheetItemsInsert = @"INSERT OR REPLACE INTO SheetItemWithLocalChanges " +
                                                            "SELECT si.SheetId, si.ItemId " +
                                                            "FROM SheetItemTempTable si " +
                                                            "INNER JOIN Sheet s ON s.SheetId = si.SheetId " +
                                                            "INNER JOIN PropertySetProperty psp ON (psp.PropertySetId IN (s.PropertySetId, s.SubitemPropertySetId)) " +
                                                            "INNER JOIN Property p ON (p.PropertyId = psp.PropertyId) " +
                                                            "INNER JOIN ItemPropertyPhoto ipp ON (ipp.ItemId = si.ItemId AND ipp.PropertyId = psp.PropertyId AND (ipp.ObservationRoundId = s.ObservationRoundId OR p.IsSingleValueProperty = 1) AND ipp.PhotoNeedsToBeUploaded = 1) " +
                                                            "GROUP BY 1, 2 ";
                    this._connection.Execute(affectedSheetItemsInsert);
                }

                using (LogUtils.TimedDebugLog(Log, ms => $"update 'has local changes' [reset] in {ms} ms"))
                {
                    // Resets only the affected pairs; flags of unrelated sheet items are left as
                    // they are.
                    const string updateResetFlagsCommand = @"
UPDATE SheetItem 
SET HasLocalChanges = 0 
WHERE HasLocalChanges = 1 
AND EXISTS (

    SELECT * 
    FROM SheetItemTempTable si 
    WHERE si.SheetId = SheetItem.SheetId 
    AND si.ItemId = SheetItem.ItemId

)";
                    this._connection.Execute(updateResetFlagsCommand);
                }

                using (LogUtils.TimedDebugLog(Log, ms => $"update 'has local changes' [flag] in {ms} ms"))
                {
                    // Sets the flag on the affected pairs that had changes.
                    const string query = @"
UPDATE SheetItem 
SET HasLocalChanges = 1 
WHERE EXISTS (

    SELECT * 
    FROM SheetItemWithLocalChanges 
    WHERE SheetItemWithLocalChanges.SheetId = SheetItem.SheetId 
    AND SheetItemWithLocalChanges.ItemId = SheetItem.ItemId

)";
                    this._connection.Execute(query);
                }

                using (LogUtils.TimedDebugLog(Log, ms => $"update 'has local changes' [clean temp tbl] in {ms} ms"))
                {
                    const string whscDeleteQuery = "DELETE FROM SheetItemWithLocalChanges";
                    // Both helper tables are emptied at the end so later runs see none of this
                    // call's rows.
                    this._connection.Execute(whscDeleteQuery);
                }

                using (LogUtils.TimedDebugLog(Log, ms => $"update 'has local changes' [clean affected sheet items] in {ms} ms"))
                {
                    const string affectedSheetItemsDeleteCommand = "DELETE FROM SheetItemTempTable";
                    this._connection.Execute(affectedSheetItemsDeleteCommand);
                }
            }
        }

        /// <summary>
        /// Backs up a database from a given path to a given target path.
        /// </summary>
        /// <param name="targetPath">The source path.</param>
        /// <param name="fileSystem">A filesystem implementation.</param>
        /// <returns>True if the backup was successful, otherwise false.</returns>
        public bool BackupDatabase(string targetPath, IFileSystem fileSystem)
        {
            // The path is read before the lock is taken; copying and editing the copy then run
            // under LockObject.
            var sourcePath = this._connection.DatabasePath;

            lock (LockObject)
            {
                Log.Debug(m => m("Creating database backup from '{0}' to '{1}'", sourcePath, targetPath));

                try
                {
                    // Holding LockObject during the copy means no write through DbContext in this
                    // process can change the file while it is being copied.
                    fileSystem.CopyFile(sourcePath, targetPath, overwrite: true);

                    // A separate connection edits only the copy. Proxy mappings are detached first
                    // and then every User row is removed, the same order DeleteUser uses, so the
                    // backup holds no users.
                    using (var clientConnection = new SQLiteConnection(targetPath))
                    {
                        clientConnection.Execute("update ProxyUser set UserId = null");
                        clientConnection.DeleteAll<User>();
                    }
                }
                catch (Exception ex)
                {
                    Log.Error(m => m("Database backup failed"), ex);
                    // Any failure in copying or editing the copy returns false instead of
                    // throwing.
                    return false;
                }

                Log.Debug(m => m("Backup success"));
            }

            return true;
        }

        /// <summary>
        /// Deletes a photo with a given id and related item property photos.
        /// </summary>
        /// <param name="photoId">The photo id.</param>
        public void DeletePhoto(string photoId)
        {
            lock (LockObject)
            {
                // Link rows go first so that no ItemPropertyPhoto is left pointing at the removed
                // Photo. The delete callback isn't called here.
                this._connection.Execute("delete from ItemPropertyPhoto where PhotoId = ?", photoId);
                this._connection.Execute("delete from Photo where PhotoId = ?", photoId);
            }
        }

        /// <summary>
        /// Deletes sheets with given ids, including all depending entities.
        /// </summary>
        /// <param name="sheetIds">The sheet ids.</param>
        public void DeleteSheets(string[] sheetIds)
        {
            lock (LockObject)
            {
                // One placeholder per sheet id, so two ids give "?,?". The ids are copied into an
                // object[] to serve as the bound arguments.
                var sheetIdsPlaceholders = string.Join(",", sheetIds.Select(x => "?"));
                var sheetIdsArray = new List<object>();
                sheetIdsArray.AddRange(sheetIds);
                var sheetIdsParameters = sheetIdsArray.ToArray();

                // delete sheet items
                int rowsAffected;
                try
                {
                    var command = string.Format(
                        "delete from SheetItem where SheetId in ({0})",
                        sheetIdsPlaceholders);
                    // SheetItem rows go first, because several later clean-ups treat any item no
                    // longer in SheetItem as orphaned.
                    rowsAffected = this._connection.Execute(command, sheetIdsParameters);
                    Log.Debug(m => m("deleted # {0} sheet items", rowsAffected));
                }
                catch (Exception ex)
                {
                    Log.Error(m => m("unable to delete sheet items"), ex);
                    throw new DbContextException("unable to delete sheet items", ex);
                }

                // delete item extra info values
                try
                {
                    // Removes extra info for every item no longer listed on any sheet, not only
                    // items of the deleted sheets.
                    rowsAffected = this._connection.Execute("delete from ItemExtraInfo where ItemId not in (select si.ItemId from SheetItem si)");
                    Log.Debug(m => m("deleted # {0} item extra info values", rowsAffected));
                }
                catch (Exception ex)
                {
                    Log.Error(m => m("unable to delete item extra info values"), ex);
                    throw new DbContextException("unable to delete item extra info values", ex);
                }

                // delete sheets
                try
                {
                    var command = string.Format(
                        "delete from Sheet where SheetId in ({0})",
                        sheetIdsPlaceholders);
                    rowsAffected = this._connection.Execute(command, sheetIdsParameters);
                    Log.Debug(m => m("deleted # {0} sheets", rowsAffected));
                }
                catch (Exception ex)
                {
                    Log.Error(m => m("unable to delete sheets"), ex);
                    throw new DbContextException("unable to delete sheets", ex);
                }

                // Collects the property set ids still used by the remaining sheets, from both
                // PropertySetId and SubitemPropertySetId, with nulls dropped and duplicates
                // removed.
                var tmpRemainingPropertySetIds = this._connection.Table<Sheet>().ToList()
                    .Select(s => s.PropertySetId)
                    .Distinct();
                var tmpRemainingSubitemPropertySetIds = this._connection.Table<Sheet>().ToList()
                    .Select(s => s.SubitemPropertySetId)
                    .Distinct();

                var remainingPropertySetIds = tmpRemainingPropertySetIds
                    .Union(tmpRemainingSubitemPropertySetIds)
                    .Where(id => id != null)
                    .ToArray();
                var remainingPropertySetIdsPlaceholders = string.Join(",", remainingPropertySetIds.Select(x => "?"));

                // delete property set properties
                try
                {
                    var command = string.Format(
                        "delete from PropertySetProperty where PropertySetId not in ({0})",
                        remainingPropertySetIdsPlaceholders);

                    // Any property set id not used by a remaining sheet loses its
                    // PropertySetProperty rows, and PropertySet is cleaned the same way below.
                    rowsAffected = this._connection.Execute(command, remainingPropertySetIds);
                    Log.Debug(m => m("deleted # {0} propertysetproperties", rowsAffected));
                }
                catch (Exception ex)
                {
                    Log.Error(m => m("unable to delete propertysetproperties"), ex);
                    throw new DbContextException("unable to delete propertysetproperties  ", ex);
                }

                // delete property sets
                try
                {
                    var command = string.Format(
                        "delete from PropertySet where PropertySetId not in ({0})",
                        remainingPropertySetIdsPlaceholders);

                    rowsAffected = this._connection.Execute(command, remainingPropertySetIds);
                    Log.Debug(m => m("deleted # {0} propertysets", rowsAffected));
                }
                catch (Exception ex)
                {
                    Log.Error(m => m("unable to delete propertysets"), ex);
                    throw new DbContextException("unable to delete propertysets  ", ex);
                }

                // delete property values
                foreach (var tableName in ValueTableNames)
                {
                    // Deletes typed value rows whose PropertyValue refers to a property no longer
                    // in any set, a round no longer on any sheet (except the single-value
                    // container, inlined as '{1}'), or an item no longer on any sheet (except
                    // items that are defaults containers). This has to run before the
                    // PropertyValue delete below because its filter reads PropertyValue.
                    var command = string.Format(@"delete from {0} where PropertyValueId in 
                    (select pv.PropertyValueId from PropertyValue pv where pv.PropertyId not in (select psp.PropertyId from PropertySetProperty psp) or 
                    (pv.ObservationRoundId not in (select s.ObservationRoundId from Sheet s) and pv.ObservationRoundId != '{1}'))
                    or (PropertyValueId in (select pv.PropertyValueId from PropertyValue pv where ItemId not in (select si.ItemId from SheetItem si))
                    and PropertyValueId not in (select pv.propertyValueId from PropertyValue pv inner join Item i on i.ItemId = pv.Itemid WHERE i.IsDefaultsPropertyValueContainer = 1))", tableName, SingleValuePropertyContainerId, sheetIdsPlaceholders);

                    try
                    {
                        rowsAffected = this._connection.Execute(command, sheetIdsParameters);
                        Log.Debug(m => m("deleted # {0} '{1}' values", rowsAffected, tableName));
                    }
                    catch (Exception ex)
                    {
                        Log.Error(m => m("unable to delete '{0}' values", tableName), ex);
                        throw new DbContextException(string.Format("unable to delete '{0}' values", tableName), ex);
                    }
                }

                // delete property values
                try
                {
                    // Applies the same three orphan rules, with the same two exceptions, to
                    // PropertyValue itself.
                    var command = string.Format("delete from PropertyValue where PropertyId not in " +
                                                "(select psp.PropertyId from PropertySetProperty psp) " +
                                                "or (ObservationRoundId not in (select s.ObservationRoundId from Sheet s) and ObservationRoundId != '{0}')" +
                                                "or (ItemId not in (select si.ItemId from SheetItem si)" +
                                                "and PropertyValueId not in (select pv.propertyValueId from PropertyValue pv inner join Item i on i.ItemId = pv.Itemid WHERE i.IsDefaultsPropertyValueContainer = 1))", SingleValuePropertyContainerId, sheetIdsPlaceholders);
                    rowsAffected = this._connection.Execute(command, sheetIdsParameters);
                    
                    Log.Debug(m => m("deleted # {0} property values", rowsAffected));
                }
                catch (Exception ex)
                {
                    Log.Error(m => m("unable to delete property values"), ex);
                    throw new DbContextException("unable to delete property values", ex);
                }


                // delete item property photos
                try
                {
                    // Applies the same orphan rules to photo links, except that links of defaults
                    // container items are not exempt here.
                    var command = string.Format(@"delete from [ItemPropertyPhoto] where (PropertyId not in
                    (select psp.PropertyId from PropertySetProperty psp) or 
                    (ObservationRoundId not in (select s.ObservationRoundId from Sheet s) and ObservationRoundId != '{0}') or
                    ItemId not in (select si.ItemId from SheetItem si))", SingleValuePropertyContainerId);
                    rowsAffected = this._connection.Execute(command);
                    Log.Debug(m => m("deleted # {0} item property photos", rowsAffected));
                }
                catch (Exception ex)
                {
                    Log.Error(m => m("unable to delete item property photos"), ex);
                    throw new DbContextException("unable to delete item property photos", ex);
                }

                // Photos that lost their last link in the step above are handed to the callback
                // and then deleted.
                this.DeleteUnusedPhotos();

                // delete observation rounds
                try
                {
                    // Rounds no longer used by any sheet are removed; the single-value container
                    // round is kept.
                    const string removeUnusedObservationRounds = @"DELETE FROM ObservationRound WHERE ObservationRoundId NOT IN (SELECT ObservationRoundId FROM Sheet) AND IsSingleValuePropertyContainer = 0";
                    rowsAffected = _connection.Execute(removeUnusedObservationRounds);
                    Log.Debug(m => m("deleted # {0} observationrounds", rowsAffected));
                }
                catch (Exception ex)
                {
                    Log.Error(m => m("unable to delete observationrounds"), ex);
                    throw new DbContextException("unable to delete observationrounds  ", ex);
                }

                // orphan property constraints tables
                foreach (var constraintTable in PropertyConstraintTableNames)
                {
                    // Constraint rows go before Property rows, for properties no longer in any
                    // property set.
                    var command =
                        string.Format(
                            "delete from {0} where PropertyId NOT IN (SELECT psp.PropertyId FROM PropertySetProperty psp)",
                            constraintTable);

                    try
                    {
                        rowsAffected = this._connection.Execute(command);
                        Log.Debug(m => m("deleted # {0} '{1}' constraints", rowsAffected, constraintTable));
                    }
                    catch (Exception ex)
                    {
                        Log.Error(m => m("unable to delete '{0}' constraints", constraintTable), ex);
                        throw new DbContextException(string.Format("unable to delete '{0}' constraints", constraintTable), ex);
                    }
                }

                // orphan properties
                try
                {
                    var command = string.Format(
                        "delete from Property where PropertyId NOT IN (SELECT psp.PropertyId FROM PropertySetProperty psp)"
                        );
                    rowsAffected = this._connection.Execute(command);

                    Log.Debug(m => m("deleted # {0} properties", rowsAffected));
                }
                catch (Exception ex)
                {
                    Log.Error(m => m("unable to delete properties"), ex);
                    throw new DbContextException("unable to delete properties  ", ex);
                }

                // orphan code table values
                try
                {
                    // Runs after the constraint clean-up, so code tables referenced only by
                    // deleted CodeTableValueConstraints rows now count as unused. Values are
                    // removed before their CodeTable rows.
                    var command = string.Format(
                        "delete from CodeTableValue where CodeTableId not in (select c.CodeTableId from CodeTableValueConstraints c)"
                        );
                    rowsAffected = this._connection.Execute(command);

                    Log.Debug(m => m("deleted # {0} codetablevalues", rowsAffected));
                }
                catch (Exception ex)
                {
                    Log.Error(m => m("unable to delete codetablevalues"), ex);
                    throw new DbContextException("unable to delete codetablevalues  ", ex);
                }

                // orphan code tables
                try
                {
                    var command = string.Format(
                        "delete from CodeTable where CodeTableId not in (select c.CodeTableId from CodeTableValueConstraints c)"
                        );
                    rowsAffected = this._connection.Execute(command);
                    Log.Debug(m => m("deleted # {0} codetables", rowsAffected));
                }
                catch (Exception ex)
                {
                    Log.Error(m => m("unable to delete codetables"), ex);
                    throw new DbContextException("unable to delete codetables  ", ex);
                }

                // orphan items
                try
                {
                    // Removes items no longer on any sheet, keeping defaults container items.
                    const string deleteItemsQuery =
                        "delete from Item where ItemId not in (select si.ItemId from SheetItem si) and IsDefaultsPropertyValueContainer = 0";

                    rowsAffected = _connection.Execute(deleteItemsQuery);
                    Log.Debug(m => m("deleted # {0} items", rowsAffected));
                }
                catch (Exception ex)
                {
                    Log.Error(m => m("unable to delete items"), ex);
                    throw new DbContextException("unable to delete items", ex);
                }
            }
        }

        /// <summary>
        /// Callers hold LockObject. The callback sees each unlinked Photo before its row is
        /// deleted. If the callback throws, the DELETE doesn't run and the error is rethrown as
        /// DbContextException.
        /// </summary>
        private void DeleteUnusedPhotos()
        {
            try
            {
                if (this._deletePhotoFunction != null)
                {
                    var photosToDelete = this._connection.Query<Photo>(
                        "SELECT * FROM Photo WHERE PhotoId NOT IN (SELECT ipp.PhotoId FROM ItemPropertyPhoto ipp)");
                    foreach (var photo in photosToDelete)
                    {
                        this._deletePhotoFunction(photo);
                    }
                }
                else
                {
                    Log.Warn(m => m("DeleteUnusedPhotos called without _deletePhotoFunction set in dbcontext"));
                }

                // orphan photos
                const string deletePhotosQuery = "DELETE FROM Photo WHERE PhotoId NOT IN (SELECT ipp.PhotoId FROM ItemPropertyPhoto ipp)";
                // Deletes the same set of unlinked Photo rows that was passed to the callback
                // above.
                int rowsAffected = _connection.Execute(deletePhotosQuery);
                Log.Debug(m => m("deleted # {0} photos", rowsAffected));
            }
            catch (Exception ex)
            {
                Log.Error(m => m("unable to delete photos"), ex);
                throw new DbContextException("unable to delete photos", ex);
            }
        }

        /// <summary>
        /// Value table names.
        /// </summary>
        public static string[] ValueTableNames => new[]
        {
            "IntegerValue",
            "StringValue",
            "DecimalValue",
            "BooleanValue",
            "DatetimeValue",
            "CodeTableValueValue"
        };

        /// <summary>
        /// Gets the property constraint table names.
        /// </summary>
        public static string[] PropertyConstraintTableNames => new[]
        {
            "IntegerConstraints",
            "StringConstraints",
            "DecimalConstraints",
            "DatetimeConstraints",
            "CodeTableValueConstraints"
        };

        /// <summary>
        /// Tries to get the database api version from a given database path
        /// </summary>
        /// <param name="databasePath"></param>
        /// <returns></returns>
        public static bool TryGetVersionString(string databasePath, out string versionString)
        {
            // Reads the ApplicationInfo row named ApplicationInfoConstants.VersionString.
            return TryGetApplicationInfoValue(databasePath, ApplicationInfoConstants.VersionString, out versionString);
        }

        /// <summary>
        /// Tries to get the database version from a given database path
        /// </summary>
        /// <param name="databasePath"></param>
        /// <param name="dbVersionString"></param>
        /// <returns></returns>
        public static bool TryGetDBVersionString(string databasePath, out string dbVersionString)
        {
            // Reads the ApplicationInfo row named ApplicationInfoConstants.DBVersionString.
            return TryGetApplicationInfoValue(databasePath, ApplicationInfoConstants.DBVersionString, out dbVersionString);
        }

        /// <summary>
        /// Tries to get a given ApplicationInfo from a given database path
        /// </summary>
        /// <param name="databasePath"></param>
        /// <param name="applicationInfoName"></param>
        /// <returns></returns>
        public static bool TryGetApplicationInfoValue(string databasePath, string applicationInfoName, out string applicationInfoValue)
        {
            // Opens a separate context on the given path and disposes it before returning. Any
            // exception from Find, such as a missing table, is turned into false with a null
            // value. Exceptions from opening the connection are not caught.
            using (var context = new DbContext(databasePath))
            {
                ApplicationInfo applicationInfo;
                try
                {
                    applicationInfo = context.Find<ApplicationInfo>(x => x.Name == applicationInfoName);
                }
                catch (Exception)
                {
                    applicationInfoValue = null;
                    return false;
                }

                if (applicationInfo != null)
                {
                    applicationInfoValue = applicationInfo.Value;
                    return true;
                }
            }

            applicationInfoValue = null;
            return false;
        }

        /// <summary>
        /// Updates service information.
        /// </summary>
        /// <param name="serviceInformation">The service information to udpate.</param>
        /// <remarks>
        /// Deletes all service information and supported features prior to inserting the new data.
        /// </remarks>
        public void UpdateServiceInformation(DataTransferObjects.ServiceInformation serviceInformation)
        {
            if (serviceInformation == null)
            {
                throw new ArgumentNullException("serviceInformation");
            }

            // Features are removed before the service row they belong to. Each statement takes the
            // lock through Execute.
            this.Execute("DELETE FROM SupportedFeature");
            this.Execute("DELETE FROM ServiceInformation");

            var mapper = new Models.Mapping.DtoMapper();

            var entity = mapper.FromDto(serviceInformation);
            // Null arrays are replaced with empty ones before serializing, so the stored JSON is
            // an empty array rather than null. GetServiceInformation skips deserializing only when
            // the stored text is empty.
            entity.ExtraInfoValues = entity.ExtraInfoValues ?? new ServiceExtraInfoValue[0];
            entity.AppSettings = entity.AppSettings ?? new AppSetting[0];
            entity.ExtraInfoValuesJsonData = JsonConverter.Serialize(entity.ExtraInfoValues);
            entity.AppSettingsJsonData = JsonConverter.Serialize(entity.AppSettings);

            this.InsertOrReplace(entity);

            foreach (var supportedFeature in serviceInformation.SupportedFeatures)
            {
                // Each feature row gets a new GUID as its id. VALUES has no column list, so the
                // order (id, service id, key) must match the table's column order.
                this.Execute("INSERT INTO [SupportedFeature] VALUES (?, ?, ?)", Guid.NewGuid().ToString(), serviceInformation.ServiceId, supportedFeature);
            }
        }
        /// <summary>
        /// Gets the service information from the database.
        /// </summary>
        /// <returns>Service information or null if no service information is present in the database.</returns>
        public ServiceInformation GetServiceInformation()
        {
            lock (LockObject)
            {
                // SingleOrDefault throws if more than one ServiceInformation row exists.
                // UpdateServiceInformation clears the table before each insert, which keeps it at
                // one.
                var serviceInformation = this.GetItems<ServiceInformation>().SingleOrDefault();
                if (serviceInformation == null)
                {
                    return null;
                }

                if (!string.IsNullOrEmpty(serviceInformation.ExtraInfoValuesJsonData))
                {
                    // Extra info values are sorted by Sequence and then by Key without regard to
                    // case, the same order GetItemExtraInfo uses.
                    var extraInfoValues = JsonConverter.Deserialize<ServiceExtraInfoValue[]>(serviceInformation.ExtraInfoValuesJsonData);

                    // order by sequence then by key
                    serviceInformation.ExtraInfoValues = extraInfoValues
                        .OrderBy(x => x.Sequence)
                        .ThenBy(x => x.Key, StringComparer.InvariantCultureIgnoreCase)
                        .ToArray();
                }

                if (!string.IsNullOrEmpty(serviceInformation.AppSettingsJsonData))
                {
                    serviceInformation.AppSettings = JsonConverter.Deserialize<AppSetting[]>(serviceInformation.AppSettingsJsonData);
                }

                return serviceInformation;
            }
        }
        /// <summary>
        /// Checks if a given feature is supported.
        /// </summary>
        /// <param name="key">The feature key.</param>
        /// <returns>True if the feature is supported, otherwise false.</returns>
        public bool IsFeatureSupported(string key)
        {
            // True when at least one SupportedFeature row has the key.
            return this.ExecuteScalar<int>("SELECT COUNT(*) FROM [SupportedFeature] WHERE Key = ?", key) > 0;
        }

        /// <summary>
        /// Gets the sqlite version used by this database context.
        /// </summary>
        /// <returns>The SQLite version string.</returns>
        public static string GetSqliteVersionString()
        {
            // Returns a fixed string; nothing is read from the connection.
            return "SQLite-net PCL 1.0.1";
        }

        /// <summary>
        /// Inserts database defaults container item for a given user.
        /// </summary>
        /// <param name="userId">The user id.</param>
        public void EnsureDefaultItemsContainerExists(string userId)
        {
            lock (LockObject)
            {
                // Uses the same per-user id as GetDefaultPropertyValueContainerItem, so calling
                // this first makes that lookup succeed.
                var itemContainerIdForUser = DbConstants.GetDefaultsContainerId(userId);

                // IsDefaultsPropertyValueContainer exempts this item and its values from
                // DeleteSheets' orphan clean-up. INSERT OR REPLACE means repeated calls rewrite
                // the same row.
                this._connection.InsertOrReplace(
                    new Item
                    {
                        ItemId = itemContainerIdForUser,
                        DisplayValue = "DefaultsItemContainer",
                        IsDefaultsPropertyValueContainer = true,
                        IsNewItem = false,
                        ETag = itemContainerIdForUser
                    });
            }
        }

        /// <summary>
        /// Ensures the existence of the db observation round entity which is used to store single value property container.
        /// </summary>
        public void EnsureSingleValuePropertyContainerExists()
        {
            lock (LockObject)
            {
                // IsSingleValuePropertyContainer keeps this round out of
                // GetObservationRoundsForUser and out of DeleteSheets' round clean-up. The values
                // that use it get this id in place of a null round.
                this._connection.InsertOrReplace(
                    new ObservationRound
                    {
                        ObservationRoundId = SingleValuePropertyContainerId,
                        IsSingleValuePropertyContainer = true,
                        ETag = SingleValuePropertyContainerId
                    });
            }
        }

        private class PragmaTableInfo
        {
            public string cid { get; set; }

            public string name { get; set; }

            public string type { get; set; }

            public string notnull { get; set; }

            public string dflt_value { get; set; }

            /// <summary>
            /// 0 for a non-key column; otherwise the column's 1-based position in the primary key,
            /// which sets the order of the WHERE terms.
            /// </summary>
            public int pk { get; set; }
        }

        /// <summary>
        /// Holds, per entity type, the key columns in key order and the non-key columns that
        /// UpdateImpl writes.
        /// </summary>
        private class PrimaryKeyColumnMap
        {
            private readonly TableMapping.Column[] _primaryKeyColumns;
            private readonly TableMapping.Column[] _columnsToUpdate;

            public PrimaryKeyColumnMap(TableMapping.Column[] primaryKeyColumns, TableMapping.Column[] columnsToUpdate)
            {
                this._primaryKeyColumns = primaryKeyColumns;
                this._columnsToUpdate = columnsToUpdate;
            }

            public IEnumerable<TableMapping.Column> PrimaryKeyColumns => this._primaryKeyColumns;

            public IEnumerable<TableMapping.Column> ColumnsToUpdate => this._columnsToUpdate;
        }

        /// <summary>
        /// Sheet refinement settings result.
        /// </summary>
        public class SheetRefinementSettingsResult
        {
            /// <summary>
            /// The sheet id.
            /// </summary>
            public string SheetId { get; set; }

            /// <summary>
            /// The sheet refinement settings serialized as json.
            /// </summary>
            public string SheetRefinementSettingsJson { get; set; }
        }

        /// <summary>
        /// Check item property observation round constraint result.
        /// </summary>
        public class InsertPropertyValueCheckItemPropertyObservationRoundConstraintResult
        {
            /// <summary>
            /// The property value id.
            /// </summary>
            public string PropertyValueId { get; set; }
        }

        /// <summary>
        /// Property value local change state query result.
        /// </summary>
        public class PropertyValueLocalChangeStateResult : IPropertyValueLocalChangeState
        {
            /// <summary>
            /// The property value id.
            /// </summary>
            public string PropertyValueId { get; set; }

            /// <summary>
            /// The property value is new flag.
            /// </summary>
            public bool IsNew { get; set; }

            /// <summary>
            /// The property value changed flag.
            /// </summary>
            public bool IsChanged { get; set; }

            /// <summary>
            /// The property value deleted flag.
            /// </summary>
            public bool IsDeleted { get; set; }
        }

        /// <summary>
        /// Contains information about a triggerName and the defining script.
        /// </summary>
        public class GetTriggerNameResult
        {
            /// <summary>
            /// The name of the trigger.
            /// </summary>
            public string TriggerName { get; set; }

            /// <summary>
            /// The script defining the trigger.
            /// </summary>
            public string Script { get; set; }
        }

        /// <summary>
        /// Sqlite version holder.
        /// </summary>
        private class SqliteVersionHolder
        {
            private readonly int _major;
            private readonly int _minor;
            private readonly int _patch;

            private int Major
            {
                get
                {
                    return this._major;
                }
            }

            private int Minor
            {
                get
                {
                    return this._minor;
                }
            }

            private int Patch
            {
                get
                {
                    return this._patch;
                }
            }

            /// <summary>
            /// Splits a packed version number: 3008002 gives major = 3, minor = 3008 - 3000 = 8,
            /// patch = 3008002 - 3000000 - 8000 = 2, shown as "3.8.2".
            /// </summary>
            public SqliteVersionHolder(int sqliteVersionNumber)
            {
                this._major = sqliteVersionNumber / 1000000;
                // Integer division keeps major and minor together in sqliteVersionNumber / 1000;
                // subtracting major * 1000 then leaves just the minor part.
                this._minor = (sqliteVersionNumber / 1000) - (this._major * 1000);
                this._patch = sqliteVersionNumber - (this._major * 1000000) - (this._minor * 1000);
            }

            public override string ToString()
            {
                return string.Format("{0}.{1}.{2}", this.Major, this.Minor, this.Patch);
            }
        }

        /// <summary>
        /// An interface containing four boolean flags - IsNew, IsChanged, IsDeleted and IsUnchanged.
        /// </summary>
        public interface IPropertyValueLocalChangeState
        {
            /// <summary>
            /// The id of the property value to query for.
            /// </summary>
            string PropertyValueId
            {
                // Implemented by PropertyValueLocalChangeStateResult, whose rows come from
                // GetPropertyValueLocalChangeState. The id tells which stored row matched, whether
                // by its own id or by the natural key of a new row.
                get;
            }

            /// <summary>
            /// A boolean flag indicating whether the property value is new.
            /// </summary>
            bool IsNew
            {
                // Any one of IsNew, IsChanged or IsDeleted being true makes
                // UpdatePropertyValueWrapperImpl skip the incoming value.
                get;
            }

            /// <summary>
            /// A boolean flag indicating whether the property value has been changed.
            /// </summary>
            bool IsChanged
            {
                get;
            }

            /// <summary>
            /// A boolean flag indicating whether the property value has been deleted.
            /// </summary>
            bool IsDeleted
            {
                get;
            }
        }
    }
}
