/*
 * Supplies one nested watcher per settings table, each giving WatcherBase<T> the query that reads
 * its table and the code that maps the rows into pocos. Every Sql override builds an unfiltered
 * SELECT of a fixed column list from one table, using column and table names that are members of
 * the enclosing SettingDataLayerBase. Each Fill override passes the DbDataReader on unread,
 * together with the table's Is value and a row factory, to the shared GetAll helper. Watchers that
 * declare a constructor here forward the IServiceLocator to the base class and keep only the
 * factory.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using Microsoft.Practices.ServiceLocation;
using Daltetec.Framework.Server.Core.Infrastructure.DataAccess;
using Daltetec.Framework.Shared.Core.BasicServices.Settings;

namespace Daltetec.Framework.Server.Modules.BasicServices
{
    /// <summary>
    /// Base class for setting data layers
    /// </summary>
    public abstract partial class SettingDataLayerBase
    {
        #region watchers

        private partial class SettingDropDownValueWatcher : WatcherBase<SettingDropDownValuePoco>
        {
            #region WatcherBase<SettingDropDownValuePoco> members

            /// <summary>
            /// There is no WHERE clause, so every row of the drop-down value table is selected each
            /// time the query runs.
            /// </summary>
            protected override string Sql
            {
                get { return string.Format("SELECT {0} FROM {1}", SYSt_SettingDropDownValueDefaulSqlColums, SYSt_SettingDropDownValueTableName); }
            }

            /// <summary>
            /// Uses the _CreateNew factory of this partial class; the reader is handed over without
            /// being advanced, so reading rows is left to GetAll.
            /// </summary>
            protected override IEnumerable<SettingDropDownValuePoco> Fill(DbDataReader dbDataReader)
            {
                return GetAll(dbDataReader, IsSYSt_SettingDropDownValue, _CreateNew);
            }

            #endregion
        }

        /// <summary>
        /// Same query-and-map shape as the other watchers; only the column list, table name, Is
        /// value and factory differ.
        /// </summary>
        private class HelpTopicWatcher : WatcherBase<HelpTopicPoco>
        {
            #region private fields

            /// <summary>
            /// Row mapper supplied by whoever creates the watcher; it is set only in the
            /// constructor and is not checked for null here.
            /// </summary>
            private Func<DbDataReader, HelpTopicPoco> _CreateNew;

            #endregion

            #region constructor

            /// <summary>
            /// The service locator goes straight to WatcherBase; this class keeps nothing from it.
            /// </summary>
            public HelpTopicWatcher(IServiceLocator serviceLocator, Func<DbDataReader, HelpTopicPoco> createNew)
                : base(serviceLocator)
            {
                _CreateNew = createNew;
            }

            #endregion

            #region WatcherBase<HelpTopicPoco> members

            protected override string Sql
            {
                // The format string yields, for example, "SELECT A, B FROM T" when the column
                // member holds "A, B" and the table member holds "T"; the string is rebuilt on
                // every read of the property.
                get { return string.Format("SELECT {0} FROM {1}", SYSt_HelpTopicDefaulSqlColums, SYSt_HelpTopicTableName); }
            }

            protected override IEnumerable<HelpTopicPoco> Fill(DbDataReader dbDataReader)
            {
                // The reader, the help topic Is value and the stored factory are forwarded
                // together, so the factory must match the columns chosen in Sql.
                return GetAll(dbDataReader, IsSYSt_HelpTopic, _CreateNew);
            }

            #endregion
        }

        /// <summary>
        /// Reads the option category table, mapping each row with the injected factory.
        /// </summary>
        private class LegacyOptionCategoryWatcher : WatcherBase<LegacyOptionCategoryPoco>
        {
            #region private fields

            private Func<DbDataReader, LegacyOptionCategoryPoco> _CreateNew;

            #endregion

            #region constructor

            public LegacyOptionCategoryWatcher(IServiceLocator serviceLocator, Func<DbDataReader, LegacyOptionCategoryPoco> createNew)
                : base(serviceLocator)
            {
                _CreateNew = createNew;
            }

            #endregion

            #region WatcherBase<LegacyOptionCategoryPoco> members

            protected override string Sql
            {
                // Column and table members come from the enclosing class, so renaming a column
                // there changes this query without touching the watcher.
                get { return string.Format("SELECT {0} FROM {1}", tOptionCategoriesDefaulSqlColums, tOptionCategoriesTableName); }
            }

            protected override IEnumerable<LegacyOptionCategoryPoco> Fill(DbDataReader dbDataReader)
            {
                return GetAll(dbDataReader, IstOptionCategories, _CreateNew);
            }

            #endregion
        }

        /// <summary>
        /// Reads the option table, with the same structure as the category watcher above.
        /// </summary>
        private class LegacyOptionWatcher : WatcherBase<LegacyOptionPoco>
        {
            #region private fields

            private Func<DbDataReader, LegacyOptionPoco> _CreateNew;

            #endregion

            #region constructor

            public LegacyOptionWatcher(IServiceLocator serviceLocator, Func<DbDataReader, LegacyOptionPoco> createNew)
                : base(serviceLocator)
            {
                _CreateNew = createNew;
            }

            #endregion

            #region WatcherBase<LegacyOptionPoco> members

            protected override string Sql
            {
                // Every row of the option table is selected; any filtering has to happen after
                // GetAll returns.
                get { return string.Format("SELECT {0} FROM {1}", tOptionsDefaulSqlColums, tOptionsTableName); }
            }

            protected override IEnumerable<LegacyOptionPoco> Fill(DbDataReader dbDataReader)
            {
                return GetAll(dbDataReader, IstOptions, _CreateNew);
            }

            #endregion
        }

        /// <summary>
        /// Reads the option tree table.
        /// </summary>
        private class LegacyOptionTreeWatcher : WatcherBase<LegacyOptionTreePoco>
        {
            #region private fields

            private Func<DbDataReader, LegacyOptionTreePoco> _CreateNew;

            #endregion

            #region constructor

            public LegacyOptionTreeWatcher(IServiceLocator serviceLocator, Func<DbDataReader, LegacyOptionTreePoco> createNew)
                : base(serviceLocator)
            {
                _CreateNew = createNew;
            }

            #endregion

            #region WatcherBase<LegacyOptionTreePoco> members

            protected override string Sql
            {
                get { return string.Format("SELECT {0} FROM {1}", tOptionTreeDefaulSqlColums, tOptionTreeTableName); }
            }

            protected override IEnumerable<LegacyOptionTreePoco> Fill(DbDataReader dbDataReader)
            {
                // The tree rows are returned as GetAll produces them; this override neither sorts
                // nor links them.
                return GetAll(dbDataReader, IstOptionTree, _CreateNew);
            }

            #endregion
        }

        /// <summary>
        /// Reads the option lookup table.
        /// </summary>
        private class LegacyOptionLookupWatcher : WatcherBase<LegacyOptionLookupPoco>
        {
            #region private fields

            private Func<DbDataReader, LegacyOptionLookupPoco> _CreateNew;

            #endregion

            #region constructor

            public LegacyOptionLookupWatcher(IServiceLocator serviceLocator, Func<DbDataReader, LegacyOptionLookupPoco> createNew)
                : base(serviceLocator)
            {
                _CreateNew = createNew;
            }

            #endregion

            #region WatcherBase<LegacyOptionLookupPoco> members

            protected override string Sql
            {
                get { return string.Format("SELECT {0} FROM {1}", tOptionLookupsDefaulSqlColums, tOptionLookupsTableName); }
            }

            protected override IEnumerable<LegacyOptionLookupPoco> Fill(DbDataReader dbDataReader)
            {
                // If the factory reads a column that is not listed in the Sql column member, the
                // mismatch only shows up when this runs against a reader.
                return GetAll(dbDataReader, IstOptionLookups, _CreateNew);
            }

            #endregion
        }

        /// <summary>
        /// Reads the user settings table for all users at once, because the query carries no
        /// filter.
        /// </summary>
        private class LegacyUserSettingWatcher : WatcherBase<LegacyUserSettingPoco>
        {
            #region private fields

            private Func<DbDataReader, LegacyUserSettingPoco> _CreateNew;

            #endregion

            #region constructor

            public LegacyUserSettingWatcher(IServiceLocator serviceLocator, Func<DbDataReader, LegacyUserSettingPoco> createNew)
                : base(serviceLocator)
            {
                _CreateNew = createNew;
            }

            #endregion

            #region WatcherBase<LegacyUserSettingPoco> members

            protected override string Sql
            {
                get { return string.Format("SELECT {0} FROM {1}", tUserSettingsDefaulSqlColums, tUserSettingsTableName); }
            }

            protected override IEnumerable<LegacyUserSettingPoco> Fill(DbDataReader dbDataReader)
            {
                // The user settings Is value and the factory are passed on unchanged, as in every
                // other watcher here.
                return GetAll(dbDataReader, IstUserSettings, _CreateNew);
            }

            #endregion
        }

        #endregion
    }
}
