using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Formatters.Binary;
using Daltetec.Framework.Server.Core.Infrastructure;
using Daltetec.Framework.Server.Core.Infrastructure.DataAccess;
using Daltetec.Framework.Server.Modules.BasicServices;
using Daltetec.Framework.Shared.Core.BasicServices.Settings;
using Unity;
using Xunit;

namespace Backend.Tests.DataLayer {

    /// <summary>
    /// The settings data layer as the server joins it (Unity service locator, connections from the datastoresConfiguration
    /// of the tests' .config), on the SQL Server stand-in. Every test works on rows of its own (new keys).
    /// </summary>
    public class SettingDataLayerTests {
        /// <summary>
        /// xUnit makes a new instance of the class for every test, so each test gets its own
        /// container, and the RegisterInstance in the refused-database test reaches no other test.
        /// </summary>
        private readonly UnityContainer _Container = new UnityContainer();
        private readonly SettingDataLayer _DataLayer;

        public SettingDataLayerTests() {
            var serviceLocator = new UnityServiceLocator(_Container);
            _Container.RegisterType<IDatabaseConnectionsManager, DatabaseConnectionsManager>();
            _Container.RegisterType<IExceptionManager, ExceptionManager>();
            // The data layer is resolved with its constructor dependencies from the two
            // registrations above, as the server builds it.
            _DataLayer = serviceLocator.GetInstance<SettingDataLayer>();
        }

        private SettingPoco NewSetting(Guid definition, Guid? principal, Guid? company, string value = "v") {
            // An empty key and a null row version make this an insert. The returned poco carries
            // the new key and row version that the later reads and updates rely on.
            return _DataLayer.InsertOrUpdateSetting(new SettingPoco {
                SYSt_Setting_Id = Guid.Empty, SYSt_SettingDefinition_Id = definition, IsDefault = true, SettingKey = "Key", SettingValue = value,
                SYSt_Principal_Id = principal, Company_Id = company, RowVersion = null
            });
        }

        /// <summary>
        /// The stream holds BinaryFormatter objects back to back and is read to its end. It is
        /// copied first because the loop needs Position and Length. Errors from reading the source
        /// stream surface here.
        /// </summary>
        private static List<object> ReadBack(Stream stream) {
            var content = new MemoryStream();
            stream.CopyTo(content);
            content.Position = 0;
            var result = new List<object>();
            while (content.Position < content.Length) {
                result.Add(new BinaryFormatter().Deserialize(content));
            }
            return result;
        }

        [Fact]
        public void ReadsAllByKeyAndByTheOtherKeys() {
            Guid definition = Guid.NewGuid(), page = Guid.NewGuid();
            SettingPoco setting = NewSetting(definition, null, Guid.NewGuid());
            Assert.Equal("v", _DataLayer.GetAllSetting(setting.SYSt_Setting_Id).Single().SettingValue);
            Assert.Contains(_DataLayer.GetAllSetting(), s => s.SYSt_Setting_Id == setting.SYSt_Setting_Id);
            Assert.Contains(_DataLayer.GetAllSettingByDefault(true), s => s.SYSt_Setting_Id == setting.SYSt_Setting_Id);
            // The row was written with IsDefault = true, so it belongs only to the true set.
            Assert.DoesNotContain(_DataLayer.GetAllSettingByDefault(false), s => s.SYSt_Setting_Id == setting.SYSt_Setting_Id);
            Assert.Equal(setting.SYSt_Setting_Id, _DataLayer.GetAllSettingByDefinition(true, definition).Single().SYSt_Setting_Id);

            string key = "Option" + Guid.NewGuid().ToString("N");
            _DataLayer.InsertOrUpdateLegacyOption(new LegacyOptionPoco {
                idOptions = 0, flOptionTree = 1, dcKey = key, dcNameGUI = "g", dlGueltigkeit = 1, dlDatatype = 11, dcDefaultValue = "0",
                CellTemplate = 0, Obsolete = false, dlSetuptyp = 0, Timestamp = null
            });
            using (IDatabaseConnection connection = _Container.Resolve<IDatabaseConnectionsManager>().CreateConnection()) {
                // The key was written with the lower-case hex of "N" and is looked up upper-cased,
                // so this lookup must not depend on case.
                Assert.Equal((short)11, _DataLayer.GetAllLegacyOptionByKey(connection, key.ToUpperInvariant()).Single().dlDatatype);
                // SYSt_SettingPage has no write block: its row comes in by SQL
                connection.ExecuteNonQuery("INSERT INTO [dbo].[SYSt_SettingPage] ([SYSt_SettingPage_Id], [DisplayNameKey], [DisplayNameBaseKey], [SortId]) VALUES (@id, 'k', 'b', 3)",
                    CommandType.Text, connection.CreateParameter("@id", () => page, DbType.Guid));
            }
            SettingPagePoco pagePoco = _DataLayer.GetAllSettingPage(page).Single();
            Assert.Equal(3, pagePoco.SortId);
            // The inserted page row has no help topic column, so it reads back as null.
            Assert.Null(pagePoco.SYSt_HelpTopic_Id);
        }

        [Fact]
        public void KeysMatchNullOnlyToNull() {
            Guid definition = Guid.NewGuid(), company = Guid.NewGuid(), principal = Guid.NewGuid();
            SettingPoco withoutPrincipal = NewSetting(definition, null, company);
            SettingPoco withPrincipal = NewSetting(definition, principal, company);
            Assert.Equal(withoutPrincipal.SYSt_Setting_Id, _DataLayer.GetAllSettingByPrincipalAndCompany(true, null, company).Single().SYSt_Setting_Id);
            Assert.Equal(withPrincipal.SYSt_Setting_Id, _DataLayer.GetAllSettingByPrincipalAndCompany(true, principal, company).Single().SYSt_Setting_Id);
            // A null key matches only rows where it is null. With a principal and no company,
            // neither row is found.
            Assert.Empty(_DataLayer.GetAllSettingByPrincipalAndCompany(true, principal, null));

            // The random key from 100000 up keeps this test's rows apart from rows of other runs.
            int dlKey = new Random().Next(100000, int.MaxValue);
            foreach (int? employee in new int?[] { null, 5 }) {
                // "x" + null gives "x", so the row without an employee holds "x" and the row with
                // employee 5 holds "x5".
                _DataLayer.InsertOrUpdateLegacyUserSetting(new LegacyUserSettingPoco {
                    IDUserSettings = 0, flMitarbeiter = employee, dlKey = dlKey, dcSubKey = null, dmValue = "x" + employee, ddErstellt = DateTime.Now, dlTyp = 1, Timestamp = null
                });
            }
            using (IDatabaseConnection connection = _Container.Resolve<IDatabaseConnectionsManager>().CreateConnection()) {
                Assert.Equal("x", _DataLayer.GetAllLegacyUserSettingByKeyAndPrincipal(connection, dlKey, null, null).Single().dmValue);
                Assert.Equal("x5", _DataLayer.GetAllLegacyUserSettingByKeyAndPrincipal(connection, dlKey, null, 5).Single().dmValue);
                // Both rows have a null sub key, so a given sub key matches neither.
                Assert.Empty(_DataLayer.GetAllLegacyUserSettingByKeyAndPrincipal(connection, dlKey, "sub", 5));
            }
        }

        [Fact]
        public void ReadsByTemplateTheTemplatesColumnsOfTheRowsItsConditionsSelect() {
            string name = "Topic" + Guid.NewGuid().ToString("N");
            foreach (string suffix in new[] { "A", "B" }) {
                _DataLayer.InsertOrUpdateHelpTopic(new HelpTopicPoco { SYSt_HelpTopic_Id = Guid.Empty, HelpUri = "http://help/" + suffix, HelpTopicName = name + suffix, RowVersion = null });
            }
            // Assigning HelpUri, even to null, makes it the one column read. The result's
            // ValidProperties lists only it, not the condition columns.
            var template = new HelpTopicPoco { HelpUri = null };
            // The pattern is lower-cased yet matches "Topic…A" and "Topic…B", and the % covers
            // both suffixes. The next condition drops B.
            template.FilterConditions.Add(new FilterConditionPoco { PropertyName = "HelpTopicName", Operator = FilterOperator.Like, Value = name.ToLowerInvariant() + "%" });
            template.FilterConditions.Add(new FilterConditionPoco { PropertyName = "HelpUri", Operator = FilterOperator.NotEqual, Value = "http://help/B" });
            HelpTopicPoco topic = _DataLayer.GetHelpTopicByTemplate(template).Single();
            Assert.Equal("http://help/A", topic.HelpUri);
            Assert.Equal(new[] { "HelpUri" }, topic.ValidProperties);
        }

        [Fact]
        public void FilterConditionsCompareInIsNullAndRangeAndRefuseUnknownProperties() {
            var ids = new List<int>();
            foreach (int? width in new int?[] { null, 10, 20 }) {
                ids.Add(_DataLayer.InsertOrUpdateLegacyOptionTree(new LegacyOptionTreePoco {
                    idOptionTree = 0, dcName = "t", dlPosition = 1, dlKey = 1, dlColumnWidth = width, timestamp = null
                }).idOptionTree);
            }
            Func<FilterConditionPoco, IEnumerable<int>> select = condition => {
                var template = new LegacyOptionTreePoco();
                // The In condition limits every query to this test's three rows, so rows that
                // others left in the table never count.
                template.FilterConditions.Add(new FilterConditionPoco { PropertyName = "idOptionTree", Operator = FilterOperator.In, Value = ids });
                template.FilterConditions.Add(condition);
                return _DataLayer.GetLegacyOptionTreeByTemplate(template).Select(t => t.idOptionTree);
            };
            Assert.Equal(new[] { ids[0] }, select(new FilterConditionPoco { PropertyName = "dlColumnWidth", Operator = FilterOperator.IsNull }));
            // 15 or more keeps only width 20. Width 10 fails, and the null width never passes a
            // comparison.
            Assert.Equal(new[] { ids[2] }, select(new FilterConditionPoco { PropertyName = "dlColumnWidth", Operator = FilterOperator.GreaterOrEqual, Value = 15 }));
            // An unknown property yields an empty result instead of an exception.
            Assert.Empty(select(new FilterConditionPoco { PropertyName = "NoSuchColumn", Operator = FilterOperator.Equal, Value = 1 }));
        }

        [Fact]
        public void InsertsRecordsWithoutKeyOrRowVersion_AndShapesTheCommandByEachPocoOfABatch() {
            // Key and timestamp are left at their defaults, and the row is still inserted with a
            // positive identity.
            Assert.True(_DataLayer.InsertOrUpdateLegacyOptionTree(new LegacyOptionTreePoco { dcName = "t", dlPosition = 1, dlKey = 1 }).idOptionTree > 0);
            Assert.NotNull(_DataLayer.InsertOrUpdateSetting(new SettingPoco { SYSt_Setting_Id = Guid.Empty, IsDefault = true, SettingKey = "Key", SettingValue = "v" }));

            // The second poco leaves dlColumnWidth unset. It must come back null, not 10 carried
            // over from the first poco's command.
            var batch = _DataLayer.InsertOrUpdatePreparedLegacyOptionTree(new[] {
                new LegacyOptionTreePoco { idOptionTree = 0, dcName = "a", dlPosition = 1, dlKey = 1, dlColumnWidth = 10, timestamp = null },
                new LegacyOptionTreePoco { idOptionTree = 0, dcName = "b", dlPosition = 2, dlKey = 1, timestamp = null } }).ToList();
            Assert.Equal(new int?[] { 10, null }, batch.Select(t => t.dlColumnWidth));
        }

        [Fact]
        public void StreamsTheCountThenThePocos() {
            SettingDefinitionPoco definition = _DataLayer.InsertOrUpdateSettingDefinition(new SettingDefinitionPoco {
                SYSt_SettingDefinition_Id = Guid.Empty, SYSt_SettingCategory_Id = Guid.NewGuid(), DisplayNameKey = "k", DisplayNameBaseKey = "b",
                DescriptionKey = "d", DescriptionBaseKey = "db", ControlType = "TextBox", ValidScopes = 3, SortId = 1, RowVersion = null
            });
            List<object> byKey = ReadBack(_DataLayer.GetAllSettingDefinitionAsStream(definition.SYSt_SettingDefinition_Id));
            // The stream begins with the row count as a long, followed by the pocos.
            Assert.Equal(1L, byKey[0]);
            Assert.Equal("TextBox", ((SettingDefinitionPoco)byKey.Single(o => o is SettingDefinitionPoco)).ControlType);

            // Only ControlType is assigned, so it is the one valid property of the result.
            var template = new SettingDefinitionPoco { ControlType = null };
            template.FilterConditions.Add(new FilterConditionPoco { PropertyName = "SYSt_SettingDefinition_Id", Operator = FilterOperator.Equal, Value = definition.SYSt_SettingDefinition_Id });
            List<object> byTemplate = ReadBack(_DataLayer.GetSettingDefinitionByTemplateAsStream(template));
            Assert.Equal(1L, byTemplate[0]);
            Assert.Equal(new[] { "ControlType" }, ((SettingDefinitionPoco)byTemplate[1]).ValidProperties);
        }

        [Fact]
        public void InsertsANewRowAndUpdatesItAgainstItsRowVersion() {
            var poco = new SettingDefinitionPoco {
                SYSt_SettingDefinition_Id = Guid.Empty, SYSt_SettingCategory_Id = Guid.NewGuid(), DisplayNameKey = "k", DisplayNameBaseKey = "b",
                DescriptionKey = "d", DescriptionBaseKey = "db", ControlType = "TextBox", ValidScopes = 3, SortId = 1, EditMask = null, RowVersion = null
            };
            SettingDefinitionPoco inserted = _DataLayer.InsertOrUpdatePreparedSettingDefinition(new[] { poco }).Single();
            Assert.NotEqual(Guid.Empty, inserted.SYSt_SettingDefinition_Id);
            Assert.Null(inserted.EditMask);
            inserted.EditMask = "##";
            // This update is checked against the row version from the insert. It must return a new
            // version.
            SettingDefinitionPoco updated = _DataLayer.InsertOrUpdateSettingDefinition(inserted);
            Assert.Equal("##", _DataLayer.GetAllSettingDefinition(inserted.SYSt_SettingDefinition_Id).Single().EditMask);
            Assert.NotEqual(inserted.RowVersion, updated.RowVersion);

            // The unique sub key keeps this row apart from other rows with employee 1 and key 1.
            LegacyUserSettingPoco legacy = _DataLayer.InsertOrUpdateLegacyUserSetting(new LegacyUserSettingPoco {
                IDUserSettings = 0, flMitarbeiter = 1, dlKey = 1, dcSubKey = "Sub" + Guid.NewGuid(), dmValue = "x", ddErstellt = DateTime.Now, dlTyp = 1, Timestamp = null
            });
            Assert.True(legacy.IDUserSettings > 0);
            legacy.dmValue = "y";
            Assert.Equal("y", _DataLayer.InsertOrUpdateLegacyUserSetting(legacy).dmValue);
        }

        [Fact]
        public void RefusesAnUpdateWithAStaleRowVersion() {
            SettingPoco setting = NewSetting(Guid.NewGuid(), null, null);
            setting.SettingValue = "first";
            // This update changes the row's version, and setting keeps the old one, which the
            // prepared update below relies on.
            Assert.NotNull(_DataLayer.InsertOrUpdateSetting(setting));
            setting.SettingValue = "second";
            using (IDatabaseConnection connection = _Container.Resolve<IDatabaseConnectionsManager>().CreateConnection()) {
                // The stale row version matches no row. The update returns nothing, does not
                // throw, and leaves "first" in place.
                Assert.Empty(_DataLayer.InsertOrUpdatePreparedSetting(connection, new[] { setting }).ToList());
            }
            Assert.Equal("first", _DataLayer.GetAllSetting(setting.SYSt_Setting_Id).Single().SettingValue);
        }

        [Fact]
        public void DeletesTheRowsByKey() {
            SettingPoco setting = NewSetting(Guid.NewGuid(), null, null);
            LegacyOptionLookupPoco lookup = _DataLayer.InsertOrUpdateLegacyOptionLookup(new LegacyOptionLookupPoco { idOptionLookups = 0, flOption = 1, dcName = "l", dlKey = 1, dlPosition = 1 });
            using (IDatabaseConnection connection = _Container.Resolve<IDatabaseConnectionsManager>().CreateConnection()) {
                _DataLayer.DeletePreparedSetting(connection, new[] { setting });
            }
            _DataLayer.DeletePreparedLegacyOptionLookup(new[] { lookup });
            Assert.Empty(_DataLayer.GetAllSetting(setting.SYSt_Setting_Id));
            Assert.Empty(_DataLayer.GetAllLegacyOptionLookup(lookup.idOptionLookups));
        }

        [Fact]
        public void GivesTheEmptyDefaultForReadsAndThrowsForWritesWhenTheDatabaseRefuses() {
            // This replaces the earlier type registration, but only on this test's own container.
            _Container.RegisterInstance<IDatabaseConnectionsManager>(new RefusedDatabase());
            var dataLayer = _Container.Resolve<SettingDataLayer>();
            // A read that fails gives an empty result.
            Assert.Empty(dataLayer.GetAllSettingByDefault(true));
            // A write that fails throws.
            Assert.ThrowsAny<DbException>(() => dataLayer.InsertOrUpdateSetting(new SettingPoco { SYSt_Setting_Id = Guid.Empty }));
            // ReadBack counts a failure both at the call and while the stream is read.
            Assert.ThrowsAny<DbException>(() => ReadBack(dataLayer.GetAllSettingAsStream()));
        }

        /// <summary>Connections to a database the server cannot open (no Initial Catalog).</summary>
        private class RefusedDatabase : IDatabaseConnectionsManager {
            public IDatabaseConnection CreateConnection() {
                return new DatabaseConnection(DbProviderFactories.GetFactory("SqlServerStandIn"), "Data Source=data");
            }

            public void ClearPool(IDatabaseConnection connection) {
            }
        }
    }
}
