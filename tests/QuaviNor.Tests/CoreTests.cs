/*
 * Tests of core library code run directly, without a device or server: database creation and
 * upgrade, DTO mapping, validators, sort values, password encryption, log entries marked for
 * upload, file moves and copies, refinement-setting equality and translations. Tests that need the
 * core's process-wide setup or a database create a CoreContext, which also runs its static
 * constructor.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NORVEVIA.ObservationApi.Client.Core;
using NORVEVIA.ObservationApi.Client.Core.Communication;
using NORVEVIA.ObservationApi.Client.Core.Database;
using NORVEVIA.ObservationApi.Client.Core.Logging;
using NORVEVIA.ObservationApi.Client.Core.Models;
using NORVEVIA.ObservationApi.Client.Core.Models.Mapping;
using NORVEVIA.ObservationApi.Client.Core.Translations;
using NORVEVIA.ObservationApi.Client.Core.Validators;
using Xunit;
using Dto = NORVEVIA.ObservationApi.DataTransferObjects;

namespace QuaviNor.Tests
{
    public class CoreTests
    {
        [Fact]
        public void NewDatabaseIsCreatedAtTheCurrentVersionAndAnOlderOneIsUpgraded()
        {
            using (var core = new CoreContext())
            {
                using (var db = core.Context.DbContextFactory.Create())
                {
                    Assert.Empty(db.GetSheetsForUser("nobody"));
                }
                string version;
                // Reads the version straight from the database file, so it checks what was
                // written, not what the context holds in memory.
                Assert.True(DbContext.TryGetDBVersionString(core.Context.DatabasePath, out version));
                Assert.Equal(VersionInfo.CurrentVersion.DBVersion.ToString(), version);

                using (var db = core.Context.DbContextFactory.Create())
                {
                    // Setting the stored version to '1' makes the file look like an older
                    // database, so the check and the upgrade below have something to do.
                    db.Execute("UPDATE ApplicationInfo SET Value = '1' WHERE Name = 'DBVersionString'");
                }
                Assert.True(core.Context.IsDatabaseVersionSmallerThen(VersionInfo.CurrentVersion.DBVersion));
                core.Context.UpgradeDatabase();
                Assert.False(core.Context.IsDatabaseVersionSmallerThen(VersionInfo.CurrentVersion.DBVersion));
                // The test expects the upgrade to leave exactly one file in the backups folder
                // under PublicDirectory.
                Assert.Single(System.IO.Directory.GetFiles(System.IO.Path.Combine(core.Settings.PublicDirectory, "backups")));
            }
        }

        [Fact]
        public void DtoMapperMapsDownloadedItemsWithTheirTypedValues()
        {
            // Created and disposed only for the static constructor, which calls
            // MappingConfiguration.ConfigureMappings before the mapper is used.
            new CoreContext().Dispose();
            var item = new Dto.Item
            {
                ItemId = "i1", DisplayValue = "Tree 1", ETag = "e1",
                PropertyPhotos = new List<Dto.ItemPropertyPhoto> { new Dto.ItemPropertyPhoto { ItemId = "i1", PropertyId = "p1", PhotoId = "ph1", ObservationRoundId = "r1" } },
                PropertyValues = new List<Dto.PropertyValue>
                {
                    new Dto.PropertyValue { PropertyValueId = "v1", ItemId = "i1", PropertyId = "p1", UserId = "u1", Value = new Dto.IntegerValue { PropertyValueId = "v1", Integer = 7 } },
                    new Dto.PropertyValue { PropertyValueId = "v2", ItemId = "i1", PropertyId = "p2", UserId = "u2", Value = new Dto.StringValue { PropertyValueId = "v2", String = "oak" } },
                },
            };

            var result = new DtoMapper().FromDto(new[] { item });

            Assert.Equal("Tree 1", result.Items.Single().DisplayValue);
            Assert.Equal("ph1", result.ItemPropertyPhotos.Single().PhotoId);
            // Values are looked up by PropertyValueId and must come back as the typed core
            // classes, not the DTO ones.
            Assert.Equal(7, Assert.IsType<IntegerValue>(result.Values["v1"]).Integer);
            Assert.Equal("oak", Assert.IsType<StringValue>(result.Values["v2"]).String);
            // Downloaded values count as already stored, so none of them is marked new.
            Assert.All(result.PropertyValues, pv => Assert.False(pv.IsNew));
            // Users are collected from the values' UserIds, in the order the values appear.
            Assert.Equal(new[] { "u1", "u2" }, result.Users.Select(u => u.UserId));
            var constraints = new DtoMapper().FromDto(new[] { new Dto.Property { PropertyId = "p1", Constraints = new Dto.DecimalConstraints { PropertyId = "p1", Scale = 2 } } });
            Assert.Equal(2, Assert.IsType<DecimalConstraints>(constraints.PropertyConstraints.Single()).Scale);
            // The reverse direction: a core IntegerValue maps to the DTO IntegerValue with the
            // same number.
            Assert.Equal(7, Assert.IsType<Dto.IntegerValue>(new DtoMapper().ToDto(new IntegerValue { Integer = 7 })).Integer);
        }

        /// <summary>
        /// The ranges used below: integers 0 to 10, decimals 0 to 100 with two decimal places,
        /// strings of at most 5 lowercase letters; a null message means only validity is checked.
        /// </summary>
        [Theory]
        [InlineData("integer", "5", true, "")]
        [InlineData("integer", "11", false, "Cannot be larger than 10")]
        [InlineData("integer", "-1", false, "Cannot be smaller than 0")]
        [InlineData("integer", "x", false, "Invalid value")]
        [InlineData("decimal", "1.25", true, "")]
        [InlineData("decimal", "1.255", false, "Max. 2 decimal places")]
        [InlineData("decimal", "100.5", false, "Cannot be larger than 100")]
        [InlineData("string", "abc", true, "2")]
        [InlineData("string", "abcdef", false, null)]
        [InlineData("string", "ab1", false, null)]
        public void ValidatorsCheckValuesAgainstTheirConstraints(string kind, string input, bool valid, string message)
        {
            IValidatorStrategy validator;
            PropertyConstraints constraints;
            switch (kind)
            {
                case "integer":
                    validator = new IntegerValidatorStrategy();
                    constraints = new IntegerConstraints { MinValue = 0, MaxValue = 10 };
                    break;
                case "decimal":
                    validator = new DecimalValidatorStrategy();
                    constraints = new DecimalConstraints { MinValue = 0, MaxValue = 100, Scale = 2 };
                    break;
                default:
                    validator = new StringValidatorStrategy();
                    constraints = new StringConstraints { MaxLength = 5, RegEx = "^[a-z]*$" };
                    break;
            }

            string actualMessage;
            Assert.Equal(valid, validator.IsValid(input, constraints, null, out actualMessage));
            if (message != null)
                Assert.Equal(message, actualMessage);
        }

        [Fact]
        public void SortValuesOrderItemsByTypedValueAndCodeTableSequence()
        {
            // Sorting must be numeric: 9, 10, 100 gives b, a, c, whereas text order would give
            // "10", "100", "9", that is a, c, b.
            var values = new List<PropertyValue>
            {
                new PropertyValue { ItemId = "a", IsNew = false }.SetIntegerValue(10),
                new PropertyValue { ItemId = "b", IsNew = false }.SetIntegerValue(9),
                new PropertyValue { ItemId = "c", IsNew = false }.SetIntegerValue(100),
            };
            using (var utils = new SortValueUtils(new SheetPropertyView(), values, new CodeTableValue[0]))
            {
                // Ordering first by "is null" puts false before true, so an item with no value
                // ("none") goes last; the remaining items then follow their sort values.
                var sorted = new[] { "a", "b", "c", "none" }.OrderBy(id => utils.GetSortValueForItem(id) == null).ThenBy(id => utils.GetSortValueForItem(id)).ToArray();
                Assert.Equal(new[] { "b", "a", "c", "none" }, sorted);
            }

            // Code table values sort by Sequence, not by id or by list order: "high" has sequence
            // 1 and "low" sequence 2, so item b comes before item a.
            var codes = new[] { new CodeTableValue { CodeTableValueId = "low", Sequence = 2 }, new CodeTableValue { CodeTableValueId = "high", Sequence = 1 } };
            var codeValues = new List<PropertyValue>
            {
                new PropertyValue { ItemId = "a", IsNew = false }.SetCodeTableValueValue("low"),
                new PropertyValue { ItemId = "b", IsNew = false }.SetCodeTableValueValue("high"),
            };
            using (var utils = new SortValueUtils(new SheetPropertyView(), codeValues, codes))
            {
                Assert.True(utils.GetSortValueForItem("b").CompareTo(utils.GetSortValueForItem("a")) < 0);
            }
        }

        [Fact]
        public void StoredPasswordDecryptsOnlyForTheSameUserAndDevice()
        {
            // The user name and the device id both go into the encryption, so the ciphertext must
            // differ from the plain text.
            var cipher = RijndaelManagedEncryption.Encrypt("secret", "anna", "device-1");

            Assert.NotEqual("secret", cipher);
            Assert.Equal("secret", RijndaelManagedEncryption.Decrypt(cipher, "anna", "device-1"));
            // A different device id must fail to decrypt; ThrowsAny also accepts subclasses of
            // CryptographicException.
            Assert.ThrowsAny<System.Security.Cryptography.CryptographicException>(() => RijndaelManagedEncryption.Decrypt(cipher, "anna", "device-2"));
        }

        [Fact]
        public void LogDatabaseMarksTheEntriesBeforeAnErrorForUpload()
        {
            using (var core = new CoreContext())
            using (var log = LogDbContext.Create(core.Context.FileSystem, System.IO.Path.Combine(core.Folder, "log.sqlite")))
            {
                // Six entries in which only the fifth is an Error.
                var entries = Enumerable.Range(1, 6).Select(i => new LogEntry
                {
                    LogEntryGuid = Guid.NewGuid().ToString(),
                    LevelId = (int)(i == 5 ? LogLevel.Error : LogLevel.Info),
                    Level = "x",
                    Message = "entry " + i,
                    DateTimeCreated = DateTime.UtcNow,
                    Details = new List<LogEntryDetail>(),
                }).ToList();

                // With 3 passed to Insert, the test expects the error and the two entries before
                // it to be marked: entries 3, 4 and 5, while 1, 2 and the later 6 are not.
                log.Insert(entries, 3);

                // Sorted by message because the test does not fix the order in which the entries
                // come back.
                Assert.Equal(new[] { "entry 3", "entry 4", "entry 5" }, log.GetLogEntriesToSynchronize().Select(e => e.Message).OrderBy(m => m));
            }
        }

        [Fact]
        public void FileSystemMovesAFolderNamedWithATrailingSlashAndCopiesOverAWholeFile()
        {
            using (var core = new CoreContext())
            {
                var source = System.IO.Path.Combine(core.Folder, "pictures");
                System.IO.Directory.CreateDirectory(source);
                System.IO.File.WriteAllText(System.IO.Path.Combine(source, "one.jpg"), "1");
                var target = System.IO.Path.Combine(core.Folder, "photos");

                // The trailing "/" on the source must not stop the move: the source is gone and
                // its file is in the target afterwards.
                core.Context.FileSystem.MoveDirectory(source + "/", target);

                Assert.False(System.IO.Directory.Exists(source));
                Assert.Equal("1", System.IO.File.ReadAllText(System.IO.Path.Combine(target, "one.jpg")));

                // The old content is longer than the new one, so a copy that only overwrote the
                // start would leave "3 longer old content" behind; the assertion expects exactly
                // "3".
                System.IO.File.WriteAllText(System.IO.Path.Combine(target, "one.jpg"), "a longer old content");
                core.Context.FileSystem.CopyTo(System.IO.Path.Combine(target, "one.jpg"), new System.IO.MemoryStream(new byte[] { (byte)'3' }));
                Assert.Equal("3", System.IO.File.ReadAllText(System.IO.Path.Combine(target, "one.jpg")));
            }
        }

        [Fact]
        public void EqualRefinementSettingsFindEachOtherInAHashSet()
        {
            // Each call builds a new object with new arrays, so the HashSet lookup only succeeds
            // if Equals and GetHashCode compare contents rather than references.
            Func<SheetRefinementSettings> settings = () => new SheetRefinementSettings
            {
                ItemSortOptions = new SheetRefinementItemSortOptions(),
                SubitemSortOptions = new SheetRefinementSubitemSortOptions(),
                VisibleItemPropertyIds = new[] { "p1", "p2" },
                VisibleSubitemPropertyIds = new[] { "p1" },
                VisibleOverviewPropertyIds = new string[0],
            };

            Assert.Contains(settings(), new HashSet<SheetRefinementSettings> { settings() });
        }

        [Fact]
        public void TranslatorUsesTheAppsTextsThenTheDefaultOnesThenTheKey()
        {
            // The app name picks the text set: "DalmeLiaField" has its own text for "items".
            Assert.Equal("Items", new Translator("DalmeLiaField").Translate("items", true));
            // For "ebridafield" the result must equal the default text for "subitem", the fallback
            // when the app's own texts don't have the key.
            Assert.Equal(Translator.Translate("default", "subitem"), new Translator("ebridafield").Translate("subitem"));
            // A key found nowhere comes back unchanged.
            Assert.Equal("no-such-key", new Translator("mercado").Translate("no-such-key"));
        }
    }
}
