/*
 * Declares the settings data access in two parts. First come whole-table readers and prepared
 * write methods for settings, definitions and legacy user settings. Then comes one block of the
 * same eight members for each of eleven tables: six SYSt_ tables followed by five legacy t tables.
 * Some members take an IDatabaseConnection from the caller and the rest take none, so only the
 * former let the caller choose the connection. Only signatures are declared here; the columns and
 * rows behind each member come from the implementing class.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.IO;
using Daltetec.Framework.Server.Core.Infrastructure.DataAccess;
using Daltetec.Framework.Shared.Core.BasicServices.Settings;

namespace Daltetec.Framework.Server.Core.Setting {

    /// <summary>
    /// The settings data layer (tables SYSt_Setting* / SYSt_HelpTopic and the legacy tOption* / tUserSettings).
    /// </summary>
    public interface ISettingDataLayer {
        /// <summary>
        /// Takes no filter and returns every definition; the same holds for the page, category,
        /// drop-down value and help topic readers below.
        /// </summary>
        IEnumerable<SettingDefinitionPoco> GetAllSettingDefinition();
        /// <summary>
        /// Its arguments have the types of SettingPoco.IsDefault, SYSt_Principal_Id and Company_Id,
        /// so a caller can pass null for either id just as those properties can hold null.
        /// </summary>
        IEnumerable<SettingPoco> GetAllSettingByPrincipalAndCompany(bool isDefault, Guid? sYSt_Principal_Id, Guid? company_Id);
        IEnumerable<SettingPagePoco> GetAllSettingPage();
        IEnumerable<SettingCategoryPoco> GetAllSettingCategory();
        IEnumerable<SettingDropDownValuePoco> GetAllSettingDropDownValue();
        /// <summary>
        /// The definition id is nullable here, matching SettingPoco.SYSt_SettingDefinition_Id,
        /// although SettingDefinitionPoco's own key is a plain Guid.
        /// </summary>
        IEnumerable<SettingPoco> GetAllSettingByDefinition(bool isDefault, Guid? sYSt_SettingDefinition_Id);
        /// <summary>
        /// The only setting reader that takes nothing but the isDefault flag.
        /// </summary>
        IEnumerable<SettingPoco> GetAllSettingByDefault(bool isDefault);
        /// <summary>
        /// Unlike the SYSt_ readers above, the two legacy readers require an IDatabaseConnection.
        /// dcKey has the type of LegacyOptionPoco.dcKey.
        /// </summary>
        IEnumerable<LegacyOptionPoco> GetAllLegacyOptionByKey(IDatabaseConnection connection, string dcKey);
        /// <summary>
        /// dlKey, dcSubKey and flMitarbeiter mirror the properties of the same names on
        /// LegacyUserSettingPoco, including flMitarbeiter being int?.
        /// </summary>
        IEnumerable<LegacyUserSettingPoco> GetAllLegacyUserSettingByKeyAndPrincipal(IDatabaseConnection connection, int dlKey, string dcSubKey, int? flMitarbeiter);
        /// <summary>
        /// The delete methods return nothing, while each InsertOrUpdate counterpart returns a
        /// sequence of the same poco type, so the written rows come back to the caller as a result.
        /// </summary>
        void DeletePreparedLegacyUserSetting(IDatabaseConnection connection, IEnumerable<LegacyUserSettingPoco> pocos);
        IEnumerable<LegacyUserSettingPoco> InsertOrUpdatePreparedLegacyUserSetting(IDatabaseConnection connection, IEnumerable<LegacyUserSettingPoco> pocos);
        /// <summary>
        /// Takes a non-nullable SYSt_Setting_Id yet returns a sequence rather than a single
        /// SettingPoco, so callers receive a result that may be empty or hold several rows.
        /// </summary>
        IEnumerable<SettingPoco> GetAllSetting(Guid sYSt_Setting_Id);
        /// <summary>
        /// Setting and legacy user setting writes take the caller's connection, so several of them
        /// can be issued on one connection.
        /// </summary>
        void DeletePreparedSetting(IDatabaseConnection connection, IEnumerable<SettingPoco> pocos);
        IEnumerable<SettingPoco> InsertOrUpdatePreparedSetting(IDatabaseConnection connection, IEnumerable<SettingPoco> pocos);
        /// <summary>
        /// The definition writes take no connection parameter, unlike the setting writes just
        /// above.
        /// </summary>
        void DeletePreparedSettingDefinition(IEnumerable<SettingDefinitionPoco> pocos);
        IEnumerable<SettingDefinitionPoco> InsertOrUpdatePreparedSettingDefinition(IEnumerable<SettingDefinitionPoco> pocos);
        /// <summary>
        /// Help topics can also be read through GetHelpTopicByTemplate in their block further down.
        /// </summary>
        IEnumerable<HelpTopicPoco> GetAllHelpTopic();

        /// <summary>
        /// Each table block starts here with a default column list exposed as a property. It
        /// continues with a variant computed from a template poco and two factories that build a
        /// poco from a DbDataReader, with and without a template. The block ends with the table's
        /// column information, a template query on a given connection, a stream variant of that
        /// query and a filter condition builder.
        /// </summary>
        string GetSYSt_SettingCategoryDefaulSqlColums { get; }
        string GetSYSt_SettingCategoryDefaulSqlColumsFromTemplate(SettingCategoryPoco template);
        SettingCategoryPoco CreateNewSYSt_SettingCategoryPoco(DbDataReader dbDataReader);
        SettingCategoryPoco CreateNewSYSt_SettingCategoryPocoByTemplate(DbDataReader dbDataReader, SettingCategoryPoco template);
        IDatabaseTableColumnInformation GetSYSt_SettingCategoryDatabaseTableColumnInformation { get; }
        /// <summary>
        /// Within a block, this query and the filter condition builder are the only members that
        /// take an IDatabaseConnection.
        /// </summary>
        IEnumerable<SettingCategoryPoco> GetSettingCategoryByTemplate(IDatabaseConnection connection, SettingCategoryPoco template);
        /// <summary>
        /// The stream variant takes no connection but an untyped callback and an untyped context
        /// object; both are typed object, so the signature checks nothing about them.
        /// </summary>
        Stream GetSettingCategoryByTemplateAsStream(SettingCategoryPoco template, Action<object, object> extendedDataAction, object extendedDataContext);
        /// <summary>
        /// Returns a DatabaseConditionResult rather than rows, built from filterTemplate on the
        /// given connection, with includePermissions passed as a bare flag.
        /// </summary>
        DatabaseConditionResult GetSettingCategoryFilterCondition(IDatabaseConnection connection, SettingCategoryPoco filterTemplate, bool includePermissions);
        /// <summary>
        /// Same eight-member pattern for SYSt_SettingPage.
        /// </summary>
        string GetSYSt_SettingPageDefaulSqlColums { get; }
        string GetSYSt_SettingPageDefaulSqlColumsFromTemplate(SettingPagePoco template);
        SettingPagePoco CreateNewSYSt_SettingPagePoco(DbDataReader dbDataReader);
        SettingPagePoco CreateNewSYSt_SettingPagePocoByTemplate(DbDataReader dbDataReader, SettingPagePoco template);
        IDatabaseTableColumnInformation GetSYSt_SettingPageDatabaseTableColumnInformation { get; }
        IEnumerable<SettingPagePoco> GetSettingPageByTemplate(IDatabaseConnection connection, SettingPagePoco template);
        Stream GetSettingPageByTemplateAsStream(SettingPagePoco template, Action<object, object> extendedDataAction, object extendedDataContext);
        DatabaseConditionResult GetSettingPageFilterCondition(IDatabaseConnection connection, SettingPagePoco filterTemplate, bool includePermissions);
        /// <summary>
        /// Same pattern for SYSt_SettingDefinition.
        /// </summary>
        string GetSYSt_SettingDefinitionDefaulSqlColums { get; }
        string GetSYSt_SettingDefinitionDefaulSqlColumsFromTemplate(SettingDefinitionPoco template);
        SettingDefinitionPoco CreateNewSYSt_SettingDefinitionPoco(DbDataReader dbDataReader);
        SettingDefinitionPoco CreateNewSYSt_SettingDefinitionPocoByTemplate(DbDataReader dbDataReader, SettingDefinitionPoco template);
        IDatabaseTableColumnInformation GetSYSt_SettingDefinitionDatabaseTableColumnInformation { get; }
        IEnumerable<SettingDefinitionPoco> GetSettingDefinitionByTemplate(IDatabaseConnection connection, SettingDefinitionPoco template);
        Stream GetSettingDefinitionByTemplateAsStream(SettingDefinitionPoco template, Action<object, object> extendedDataAction, object extendedDataContext);
        DatabaseConditionResult GetSettingDefinitionFilterCondition(IDatabaseConnection connection, SettingDefinitionPoco filterTemplate, bool includePermissions);
        /// <summary>
        /// SYSt_Setting block; the GetAll readers and prepared writes above cover the same table
        /// without templates.
        /// </summary>
        string GetSYSt_SettingDefaulSqlColums { get; }
        string GetSYSt_SettingDefaulSqlColumsFromTemplate(SettingPoco template);
        SettingPoco CreateNewSYSt_SettingPoco(DbDataReader dbDataReader);
        SettingPoco CreateNewSYSt_SettingPocoByTemplate(DbDataReader dbDataReader, SettingPoco template);
        IDatabaseTableColumnInformation GetSYSt_SettingDatabaseTableColumnInformation { get; }
        IEnumerable<SettingPoco> GetSettingByTemplate(IDatabaseConnection connection, SettingPoco template);
        Stream GetSettingByTemplateAsStream(SettingPoco template, Action<object, object> extendedDataAction, object extendedDataContext);
        DatabaseConditionResult GetSettingFilterCondition(IDatabaseConnection connection, SettingPoco filterTemplate, bool includePermissions);
        /// <summary>
        /// Same pattern for SYSt_SettingDropDownValue.
        /// </summary>
        string GetSYSt_SettingDropDownValueDefaulSqlColums { get; }
        string GetSYSt_SettingDropDownValueDefaulSqlColumsFromTemplate(SettingDropDownValuePoco template);
        SettingDropDownValuePoco CreateNewSYSt_SettingDropDownValuePoco(DbDataReader dbDataReader);
        SettingDropDownValuePoco CreateNewSYSt_SettingDropDownValuePocoByTemplate(DbDataReader dbDataReader, SettingDropDownValuePoco template);
        IDatabaseTableColumnInformation GetSYSt_SettingDropDownValueDatabaseTableColumnInformation { get; }
        IEnumerable<SettingDropDownValuePoco> GetSettingDropDownValueByTemplate(IDatabaseConnection connection, SettingDropDownValuePoco template);
        Stream GetSettingDropDownValueByTemplateAsStream(SettingDropDownValuePoco template, Action<object, object> extendedDataAction, object extendedDataContext);
        DatabaseConditionResult GetSettingDropDownValueFilterCondition(IDatabaseConnection connection, SettingDropDownValuePoco filterTemplate, bool includePermissions);
        /// <summary>
        /// The help topic block is the last of the SYSt_ tables.
        /// </summary>
        string GetSYSt_HelpTopicDefaulSqlColums { get; }
        string GetSYSt_HelpTopicDefaulSqlColumsFromTemplate(HelpTopicPoco template);
        HelpTopicPoco CreateNewSYSt_HelpTopicPoco(DbDataReader dbDataReader);
        HelpTopicPoco CreateNewSYSt_HelpTopicPocoByTemplate(DbDataReader dbDataReader, HelpTopicPoco template);
        IDatabaseTableColumnInformation GetSYSt_HelpTopicDatabaseTableColumnInformation { get; }
        IEnumerable<HelpTopicPoco> GetHelpTopicByTemplate(IDatabaseConnection connection, HelpTopicPoco template);
        Stream GetHelpTopicByTemplateAsStream(HelpTopicPoco template, Action<object, object> extendedDataAction, object extendedDataContext);
        DatabaseConditionResult GetHelpTopicFilterCondition(IDatabaseConnection connection, HelpTopicPoco filterTemplate, bool includePermissions);
        /// <summary>
        /// From here on, the five legacy blocks name their column and factory members after the
        /// table, with Get joined directly to it (GettOptionCategories). Their query, stream and
        /// filter members use the Legacy poco names instead, so search for both spellings when
        /// changing one.
        /// </summary>
        string GettOptionCategoriesDefaulSqlColums { get; }
        string GettOptionCategoriesDefaulSqlColumsFromTemplate(LegacyOptionCategoryPoco template);
        LegacyOptionCategoryPoco CreateNewtOptionCategoriesPoco(DbDataReader dbDataReader);
        LegacyOptionCategoryPoco CreateNewtOptionCategoriesPocoByTemplate(DbDataReader dbDataReader, LegacyOptionCategoryPoco template);
        IDatabaseTableColumnInformation GettOptionCategoriesDatabaseTableColumnInformation { get; }
        /// <summary>
        /// tOptionCategories, tOptionTree and tOptionLookups have no GetAll reader above, so their
        /// template members are their only read path in this interface.
        /// </summary>
        IEnumerable<LegacyOptionCategoryPoco> GetLegacyOptionCategoryByTemplate(IDatabaseConnection connection, LegacyOptionCategoryPoco template);
        Stream GetLegacyOptionCategoryByTemplateAsStream(LegacyOptionCategoryPoco template, Action<object, object> extendedDataAction, object extendedDataContext);
        DatabaseConditionResult GetLegacyOptionCategoryFilterCondition(IDatabaseConnection connection, LegacyOptionCategoryPoco filterTemplate, bool includePermissions);
        /// <summary>
        /// Same pattern for tOptions.
        /// </summary>
        string GettOptionsDefaulSqlColums { get; }
        string GettOptionsDefaulSqlColumsFromTemplate(LegacyOptionPoco template);
        LegacyOptionPoco CreateNewtOptionsPoco(DbDataReader dbDataReader);
        LegacyOptionPoco CreateNewtOptionsPocoByTemplate(DbDataReader dbDataReader, LegacyOptionPoco template);
        IDatabaseTableColumnInformation GettOptionsDatabaseTableColumnInformation { get; }
        IEnumerable<LegacyOptionPoco> GetLegacyOptionByTemplate(IDatabaseConnection connection, LegacyOptionPoco template);
        Stream GetLegacyOptionByTemplateAsStream(LegacyOptionPoco template, Action<object, object> extendedDataAction, object extendedDataContext);
        DatabaseConditionResult GetLegacyOptionFilterCondition(IDatabaseConnection connection, LegacyOptionPoco filterTemplate, bool includePermissions);
        /// <summary>
        /// Same pattern for tOptionTree.
        /// </summary>
        string GettOptionTreeDefaulSqlColums { get; }
        string GettOptionTreeDefaulSqlColumsFromTemplate(LegacyOptionTreePoco template);
        LegacyOptionTreePoco CreateNewtOptionTreePoco(DbDataReader dbDataReader);
        LegacyOptionTreePoco CreateNewtOptionTreePocoByTemplate(DbDataReader dbDataReader, LegacyOptionTreePoco template);
        IDatabaseTableColumnInformation GettOptionTreeDatabaseTableColumnInformation { get; }
        IEnumerable<LegacyOptionTreePoco> GetLegacyOptionTreeByTemplate(IDatabaseConnection connection, LegacyOptionTreePoco template);
        Stream GetLegacyOptionTreeByTemplateAsStream(LegacyOptionTreePoco template, Action<object, object> extendedDataAction, object extendedDataContext);
        DatabaseConditionResult GetLegacyOptionTreeFilterCondition(IDatabaseConnection connection, LegacyOptionTreePoco filterTemplate, bool includePermissions);
        /// <summary>
        /// Same pattern for tOptionLookups.
        /// </summary>
        string GettOptionLookupsDefaulSqlColums { get; }
        string GettOptionLookupsDefaulSqlColumsFromTemplate(LegacyOptionLookupPoco template);
        LegacyOptionLookupPoco CreateNewtOptionLookupsPoco(DbDataReader dbDataReader);
        LegacyOptionLookupPoco CreateNewtOptionLookupsPocoByTemplate(DbDataReader dbDataReader, LegacyOptionLookupPoco template);
        IDatabaseTableColumnInformation GettOptionLookupsDatabaseTableColumnInformation { get; }
        IEnumerable<LegacyOptionLookupPoco> GetLegacyOptionLookupByTemplate(IDatabaseConnection connection, LegacyOptionLookupPoco template);
        Stream GetLegacyOptionLookupByTemplateAsStream(LegacyOptionLookupPoco template, Action<object, object> extendedDataAction, object extendedDataContext);
        DatabaseConditionResult GetLegacyOptionLookupFilterCondition(IDatabaseConnection connection, LegacyOptionLookupPoco filterTemplate, bool includePermissions);
        /// <summary>
        /// tUserSettings is also read and written by the legacy user setting members near the top
        /// of the interface.
        /// </summary>
        string GettUserSettingsDefaulSqlColums { get; }
        string GettUserSettingsDefaulSqlColumsFromTemplate(LegacyUserSettingPoco template);
        LegacyUserSettingPoco CreateNewtUserSettingsPoco(DbDataReader dbDataReader);
        LegacyUserSettingPoco CreateNewtUserSettingsPocoByTemplate(DbDataReader dbDataReader, LegacyUserSettingPoco template);
        IDatabaseTableColumnInformation GettUserSettingsDatabaseTableColumnInformation { get; }
        IEnumerable<LegacyUserSettingPoco> GetLegacyUserSettingByTemplate(IDatabaseConnection connection, LegacyUserSettingPoco template);
        Stream GetLegacyUserSettingByTemplateAsStream(LegacyUserSettingPoco template, Action<object, object> extendedDataAction, object extendedDataContext);
        DatabaseConditionResult GetLegacyUserSettingFilterCondition(IDatabaseConnection connection, LegacyUserSettingPoco filterTemplate, bool includePermissions);
    }
}
