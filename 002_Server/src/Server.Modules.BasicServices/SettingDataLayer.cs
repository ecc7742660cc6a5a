/*
 * Exposes the setting and legacy option tables through ISettingDataLayer by forwarding every
 * interface member, unchanged, to an inherited member of SettingDataLayerBase with the same or a
 * closely matching name. The class keeps no fields of its own: its three dependencies go straight
 * to the base constructor, and all behaviour lives in the base. Members come in groups of eight
 * per table. Each group has a string property, a string built from a template, two factories that
 * turn a DbDataReader into the group's POCO (one also taking a template), and an
 * IDatabaseTableColumnInformation property. It also has an IEnumerable query on a caller's
 * connection, a Stream query with a callback and context, and a DatabaseConditionResult builder.
 * Because every member is an explicit implementation, callers reach them only through an
 * ISettingDataLayer reference.
 */
namespace Daltetec.Framework.Server.Modules.BasicServices
{
    using Core.Setting;
    using Microsoft.Practices.ServiceLocation;
    using Daltetec.Framework.Server.Core.Infrastructure.DataAccess;
    using Daltetec.Framework.Shared.Core.BasicServices.Settings;
    using Daltetec.Framework.Shared.Core.SharedFunctions;
    using System;
    using System.Data.Common;
    using System.Collections.Generic;
    using System.IO;


    /// <summary>
    /// Contains Setting business logic that works against Database.
    /// Contains Setting Database Related codes.
    /// </summary>
    public class SettingDataLayer : SettingDataLayerBase, ISettingDataLayer
    {
        #region Public Constructors

        /// <summary>
        /// Initializes a new instance of the Setting's Data Layer.
        /// </summary>
        /// <param name="serviceLocator">Microsoft's Dependency Injection Framework.</param>
        /// <param name="databaseConnectionsManager">Manager that is responsible for creating database connections.</param>
        /// <param name="exceptionManager">Exception manager to use for exception handling.</param>
        public SettingDataLayer(
            IServiceLocator serviceLocator,
            IDatabaseConnectionsManager databaseConnectionsManager,
            IExceptionManager exceptionManager)
            : base(serviceLocator, databaseConnectionsManager, exceptionManager)
        {
        }

        #endregion
        #region SYSt_SettingCategory

        /// <summary>
        /// The interface property carries a Get prefix that the inherited property lacks. The
        /// expression body re-reads the base value on every access, so nothing is cached in this
        /// class.
        /// </summary>
        string ISettingDataLayer.GetSYSt_SettingCategoryDefaulSqlColums => SYSt_SettingCategoryDefaulSqlColums;

        /// <summary>
        /// The simple-name call cannot bind back to this explicit implementation, because explicit
        /// interface members are not callable by simple name. It therefore resolves to the
        /// inherited method and does not recurse.
        /// </summary>
        string ISettingDataLayer.GetSYSt_SettingCategoryDefaulSqlColumsFromTemplate(SettingCategoryPoco template) => GetSYSt_SettingCategoryDefaulSqlColumsFromTemplate(template);

        /// <summary>
        /// The reader is passed through as is, so the row it maps is whatever row the caller last
        /// advanced to; this forwarder neither calls Read nor closes the reader.
        /// </summary>
        SettingCategoryPoco ISettingDataLayer.CreateNewSYSt_SettingCategoryPoco(DbDataReader dbDataReader) => CreateNewSYSt_SettingCategoryPoco(dbDataReader);

        /// <summary>
        /// Template-driven counterpart of the factory above. The template object reaches the base
        /// unchanged and is not inspected or copied here.
        /// </summary>
        SettingCategoryPoco ISettingDataLayer.CreateNewSYSt_SettingCategoryPocoByTemplate(DbDataReader dbDataReader, SettingCategoryPoco template) => CreateNewSYSt_SettingCategoryPocoByTemplate(dbDataReader, template);

        /// <summary>
        /// Unlike the column string two members up, this metadata property keeps the same
        /// Get-prefixed name on both the interface side and the base side.
        /// </summary>
        IDatabaseTableColumnInformation ISettingDataLayer.GetSYSt_SettingCategoryDatabaseTableColumnInformation => GetSYSt_SettingCategoryDatabaseTableColumnInformation;

        /// <summary>
        /// Runs on the connection the caller supplies; this forwarder does not open, close or
        /// dispose it, so ownership of the connection stays with the caller.
        /// </summary>
        IEnumerable<SettingCategoryPoco> ISettingDataLayer.GetSettingCategoryByTemplate(IDatabaseConnection connection, SettingCategoryPoco template) => GetSettingCategoryByTemplate(connection, template);

        /// <summary>
        /// Takes no connection, unlike the enumerable query above. The callback and its context
        /// object are handed to the base untouched and are never invoked in this class.
        /// </summary>
        Stream ISettingDataLayer.GetSettingCategoryByTemplateAsStream(SettingCategoryPoco template, Action<object, object> extendedDataAction, object extendedDataContext) => GetSettingCategoryByTemplateAsStream(template, extendedDataAction, extendedDataContext);

        /// <summary>
        /// includePermissions is passed through exactly as given. Whether permission rules are
        /// added to the returned condition is decided entirely by the base member.
        /// </summary>
        DatabaseConditionResult ISettingDataLayer.GetSettingCategoryFilterCondition(IDatabaseConnection connection, SettingCategoryPoco filterTemplate, bool includePermissions) => GetSettingCategoryFilterCondition(connection, filterTemplate, includePermissions);

        #endregion
        #region SYSt_SettingPage

        /// <summary>
        /// Same eight-member shape as the category group. Only the POCO type and the base member
        /// names change, so each forwarder here mirrors its counterpart in the previous group line
        /// for line.
        /// </summary>
        string ISettingDataLayer.GetSYSt_SettingPageDefaulSqlColums => SYSt_SettingPageDefaulSqlColums;

        string ISettingDataLayer.GetSYSt_SettingPageDefaulSqlColumsFromTemplate(SettingPagePoco template) => GetSYSt_SettingPageDefaulSqlColumsFromTemplate(template);

        /// <summary>
        /// A reader positioned on a row from some other query is mapped as if it were this table's
        /// row. No column or type check is added in this class.
        /// </summary>
        SettingPagePoco ISettingDataLayer.CreateNewSYSt_SettingPagePoco(DbDataReader dbDataReader) => CreateNewSYSt_SettingPagePoco(dbDataReader);

        SettingPagePoco ISettingDataLayer.CreateNewSYSt_SettingPagePocoByTemplate(DbDataReader dbDataReader, SettingPagePoco template) => CreateNewSYSt_SettingPagePocoByTemplate(dbDataReader, template);

        IDatabaseTableColumnInformation ISettingDataLayer.GetSYSt_SettingPageDatabaseTableColumnInformation => GetSYSt_SettingPageDatabaseTableColumnInformation;

        /// <summary>
        /// The sequence is returned as the base produces it, with no buffering added here. Its
        /// laziness and its tie to the open connection are therefore exactly those of the base
        /// member.
        /// </summary>
        IEnumerable<SettingPagePoco> ISettingDataLayer.GetSettingPageByTemplate(IDatabaseConnection connection, SettingPagePoco template) => GetSettingPageByTemplate(connection, template);

        /// <summary>
        /// The returned Stream is not wrapped or disposed here, so whoever receives it through the
        /// interface is left to dispose it.
        /// </summary>
        Stream ISettingDataLayer.GetSettingPageByTemplateAsStream(SettingPagePoco template, Action<object, object> extendedDataAction, object extendedDataContext) => GetSettingPageByTemplateAsStream(template, extendedDataAction, extendedDataContext);

        /// <summary>
        /// The filter template is forwarded by reference. Any change the base makes to it while
        /// building the condition is visible to the caller afterwards.
        /// </summary>
        DatabaseConditionResult ISettingDataLayer.GetSettingPageFilterCondition(IDatabaseConnection connection, SettingPagePoco filterTemplate, bool includePermissions) => GetSettingPageFilterCondition(connection, filterTemplate, includePermissions);

        #endregion
        #region SYSt_SettingDefinition

        /// <summary>
        /// Maps the interface name to the base name by dropping the leading Get, following the same
        /// rule as the other groups' column-string properties.
        /// </summary>
        string ISettingDataLayer.GetSYSt_SettingDefinitionDefaulSqlColums => SYSt_SettingDefinitionDefaulSqlColums;

        string ISettingDataLayer.GetSYSt_SettingDefinitionDefaulSqlColumsFromTemplate(SettingDefinitionPoco template) => GetSYSt_SettingDefinitionDefaulSqlColumsFromTemplate(template);

        SettingDefinitionPoco ISettingDataLayer.CreateNewSYSt_SettingDefinitionPoco(DbDataReader dbDataReader) => CreateNewSYSt_SettingDefinitionPoco(dbDataReader);

        /// <summary>
        /// As with the other template factories, a null template is passed on to the base rather
        /// than rejected here.
        /// </summary>
        SettingDefinitionPoco ISettingDataLayer.CreateNewSYSt_SettingDefinitionPocoByTemplate(DbDataReader dbDataReader, SettingDefinitionPoco template) => CreateNewSYSt_SettingDefinitionPocoByTemplate(dbDataReader, template);

        IDatabaseTableColumnInformation ISettingDataLayer.GetSYSt_SettingDefinitionDatabaseTableColumnInformation => GetSYSt_SettingDefinitionDatabaseTableColumnInformation;

        /// <summary>
        /// Connection and template go through in the same order as the interface declares them.
        /// Swapping the forwarded arguments would still compile only if the types matched, which
        /// they do not.
        /// </summary>
        IEnumerable<SettingDefinitionPoco> ISettingDataLayer.GetSettingDefinitionByTemplate(IDatabaseConnection connection, SettingDefinitionPoco template) => GetSettingDefinitionByTemplate(connection, template);

        Stream ISettingDataLayer.GetSettingDefinitionByTemplateAsStream(SettingDefinitionPoco template, Action<object, object> extendedDataAction, object extendedDataContext) => GetSettingDefinitionByTemplateAsStream(template, extendedDataAction, extendedDataContext);

        /// <summary>
        /// Produces the condition object only; executing it against a connection is left to whoever
        /// consumes the DatabaseConditionResult.
        /// </summary>
        DatabaseConditionResult ISettingDataLayer.GetSettingDefinitionFilterCondition(IDatabaseConnection connection, SettingDefinitionPoco filterTemplate, bool includePermissions) => GetSettingDefinitionFilterCondition(connection, filterTemplate, includePermissions);

        #endregion
        #region SYSt_Setting

        /// <summary>
        /// Same forwarding rule for the group whose POCO is SettingPoco: the base property
        /// SYSt_SettingDefaulSqlColums is read afresh on every interface access.
        /// </summary>
        string ISettingDataLayer.GetSYSt_SettingDefaulSqlColums => SYSt_SettingDefaulSqlColums;

        string ISettingDataLayer.GetSYSt_SettingDefaulSqlColumsFromTemplate(SettingPoco template) => GetSYSt_SettingDefaulSqlColumsFromTemplate(template);

        /// <summary>
        /// No try/catch surrounds the forwarding call, even though an exception manager was passed
        /// to the base constructor. A failure while reading a column propagates to the caller
        /// unchanged.
        /// </summary>
        SettingPoco ISettingDataLayer.CreateNewSYSt_SettingPoco(DbDataReader dbDataReader) => CreateNewSYSt_SettingPoco(dbDataReader);

        SettingPoco ISettingDataLayer.CreateNewSYSt_SettingPocoByTemplate(DbDataReader dbDataReader, SettingPoco template) => CreateNewSYSt_SettingPocoByTemplate(dbDataReader, template);

        IDatabaseTableColumnInformation ISettingDataLayer.GetSYSt_SettingDatabaseTableColumnInformation => GetSYSt_SettingDatabaseTableColumnInformation;

        /// <summary>
        /// Each call forwards once to the base; repeated calls with the same template are not
        /// deduplicated or cached here.
        /// </summary>
        IEnumerable<SettingPoco> ISettingDataLayer.GetSettingByTemplate(IDatabaseConnection connection, SettingPoco template) => GetSettingByTemplate(connection, template);

        /// <summary>
        /// Both extendedDataAction and extendedDataContext are typed as object pairs. Their meaning
        /// comes from the base member that invokes the callback, not from anything in this class.
        /// </summary>
        Stream ISettingDataLayer.GetSettingByTemplateAsStream(SettingPoco template, Action<object, object> extendedDataAction, object extendedDataContext) => GetSettingByTemplateAsStream(template, extendedDataAction, extendedDataContext);

        DatabaseConditionResult ISettingDataLayer.GetSettingFilterCondition(IDatabaseConnection connection, SettingPoco filterTemplate, bool includePermissions) => GetSettingFilterCondition(connection, filterTemplate, includePermissions);

        #endregion
        #region SYSt_SettingDropDownValue

        /// <summary>
        /// Drop-down value group: its members follow the same one-to-one forwarding, so the base
        /// names can be found by removing the interface's Get prefix where one was added.
        /// </summary>
        string ISettingDataLayer.GetSYSt_SettingDropDownValueDefaulSqlColums => SYSt_SettingDropDownValueDefaulSqlColums;

        string ISettingDataLayer.GetSYSt_SettingDropDownValueDefaulSqlColumsFromTemplate(SettingDropDownValuePoco template) => GetSYSt_SettingDropDownValueDefaulSqlColumsFromTemplate(template);

        SettingDropDownValuePoco ISettingDataLayer.CreateNewSYSt_SettingDropDownValuePoco(DbDataReader dbDataReader) => CreateNewSYSt_SettingDropDownValuePoco(dbDataReader);

        /// <summary>
        /// The template and the reader go to the base in that order and are not retained here after
        /// the call returns.
        /// </summary>
        SettingDropDownValuePoco ISettingDataLayer.CreateNewSYSt_SettingDropDownValuePocoByTemplate(DbDataReader dbDataReader, SettingDropDownValuePoco template) => CreateNewSYSt_SettingDropDownValuePocoByTemplate(dbDataReader, template);

        IDatabaseTableColumnInformation ISettingDataLayer.GetSYSt_SettingDropDownValueDatabaseTableColumnInformation => GetSYSt_SettingDropDownValueDatabaseTableColumnInformation;

        /// <summary>
        /// Returns IEnumerable of SettingDropDownValuePoco directly from the base, so an empty
        /// result is whatever empty sequence the base yields.
        /// </summary>
        IEnumerable<SettingDropDownValuePoco> ISettingDataLayer.GetSettingDropDownValueByTemplate(IDatabaseConnection connection, SettingDropDownValuePoco template) => GetSettingDropDownValueByTemplate(connection, template);

        Stream ISettingDataLayer.GetSettingDropDownValueByTemplateAsStream(SettingDropDownValuePoco template, Action<object, object> extendedDataAction, object extendedDataContext) => GetSettingDropDownValueByTemplateAsStream(template, extendedDataAction, extendedDataContext);

        DatabaseConditionResult ISettingDataLayer.GetSettingDropDownValueFilterCondition(IDatabaseConnection connection, SettingDropDownValuePoco filterTemplate, bool includePermissions) => GetSettingDropDownValueFilterCondition(connection, filterTemplate, includePermissions);

        #endregion
        #region SYSt_HelpTopic

        /// <summary>
        /// Help topic group: it follows the identical forwarding pattern as the setting groups
        /// above it, with HelpTopicPoco as its POCO type.
        /// </summary>
        string ISettingDataLayer.GetSYSt_HelpTopicDefaulSqlColums => SYSt_HelpTopicDefaulSqlColums;

        string ISettingDataLayer.GetSYSt_HelpTopicDefaulSqlColumsFromTemplate(HelpTopicPoco template) => GetSYSt_HelpTopicDefaulSqlColumsFromTemplate(template);

        HelpTopicPoco ISettingDataLayer.CreateNewSYSt_HelpTopicPoco(DbDataReader dbDataReader) => CreateNewSYSt_HelpTopicPoco(dbDataReader);

        HelpTopicPoco ISettingDataLayer.CreateNewSYSt_HelpTopicPocoByTemplate(DbDataReader dbDataReader, HelpTopicPoco template) => CreateNewSYSt_HelpTopicPocoByTemplate(dbDataReader, template);

        IDatabaseTableColumnInformation ISettingDataLayer.GetSYSt_HelpTopicDatabaseTableColumnInformation => GetSYSt_HelpTopicDatabaseTableColumnInformation;

        /// <summary>
        /// Forwards on the caller's connection, just as the other ByTemplate members do. Any
        /// transaction on that connection is therefore shared with the base query.
        /// </summary>
        IEnumerable<HelpTopicPoco> ISettingDataLayer.GetHelpTopicByTemplate(IDatabaseConnection connection, HelpTopicPoco template) => GetHelpTopicByTemplate(connection, template);

        Stream ISettingDataLayer.GetHelpTopicByTemplateAsStream(HelpTopicPoco template, Action<object, object> extendedDataAction, object extendedDataContext) => GetHelpTopicByTemplateAsStream(template, extendedDataAction, extendedDataContext);

        /// <summary>
        /// The filter-condition builder for help topics takes the same three arguments in the same
        /// order as every other group's builder.
        /// </summary>
        DatabaseConditionResult ISettingDataLayer.GetHelpTopicFilterCondition(IDatabaseConnection connection, HelpTopicPoco filterTemplate, bool includePermissions) => GetHelpTopicFilterCondition(connection, filterTemplate, includePermissions);

        #endregion
        #region tOptionCategories

        /// <summary>
        /// Legacy groups pair a table-style base name with a Legacy-prefixed POCO type. For
        /// example, GettOptionCategoriesDefaulSqlColums maps to tOptionCategoriesDefaulSqlColums by
        /// dropping only the leading Get.
        /// </summary>
        string ISettingDataLayer.GettOptionCategoriesDefaulSqlColums => tOptionCategoriesDefaulSqlColums;

        string ISettingDataLayer.GettOptionCategoriesDefaulSqlColumsFromTemplate(LegacyOptionCategoryPoco template) => GettOptionCategoriesDefaulSqlColumsFromTemplate(template);

        LegacyOptionCategoryPoco ISettingDataLayer.CreateNewtOptionCategoriesPoco(DbDataReader dbDataReader) => CreateNewtOptionCategoriesPoco(dbDataReader);

        LegacyOptionCategoryPoco ISettingDataLayer.CreateNewtOptionCategoriesPocoByTemplate(DbDataReader dbDataReader, LegacyOptionCategoryPoco template) => CreateNewtOptionCategoriesPocoByTemplate(dbDataReader, template);

        IDatabaseTableColumnInformation ISettingDataLayer.GettOptionCategoriesDatabaseTableColumnInformation => GettOptionCategoriesDatabaseTableColumnInformation;

        /// <summary>
        /// In the legacy groups the query members switch to the POCO-based name,
        /// GetLegacyOptionCategoryByTemplate, while the column and factory members keep the table
        /// name. Searching the base therefore needs both spellings.
        /// </summary>
        IEnumerable<LegacyOptionCategoryPoco> ISettingDataLayer.GetLegacyOptionCategoryByTemplate(IDatabaseConnection connection, LegacyOptionCategoryPoco template) => GetLegacyOptionCategoryByTemplate(connection, template);

        Stream ISettingDataLayer.GetLegacyOptionCategoryByTemplateAsStream(LegacyOptionCategoryPoco template, Action<object, object> extendedDataAction, object extendedDataContext) => GetLegacyOptionCategoryByTemplateAsStream(template, extendedDataAction, extendedDataContext);

        DatabaseConditionResult ISettingDataLayer.GetLegacyOptionCategoryFilterCondition(IDatabaseConnection connection, LegacyOptionCategoryPoco filterTemplate, bool includePermissions) => GetLegacyOptionCategoryFilterCondition(connection, filterTemplate, includePermissions);

        #endregion
        #region tOptions

        /// <summary>
        /// tOptions group, forwarded the same way. Its POCO is LegacyOptionPoco, while its column
        /// and factory members keep the tOptions spelling.
        /// </summary>
        string ISettingDataLayer.GettOptionsDefaulSqlColums => tOptionsDefaulSqlColums;

        string ISettingDataLayer.GettOptionsDefaulSqlColumsFromTemplate(LegacyOptionPoco template) => GettOptionsDefaulSqlColumsFromTemplate(template);

        /// <summary>
        /// Maps the current reader row to LegacyOptionPoco through the base factory named after the
        /// table, CreateNewtOptionsPoco.
        /// </summary>
        LegacyOptionPoco ISettingDataLayer.CreateNewtOptionsPoco(DbDataReader dbDataReader) => CreateNewtOptionsPoco(dbDataReader);

        LegacyOptionPoco ISettingDataLayer.CreateNewtOptionsPocoByTemplate(DbDataReader dbDataReader, LegacyOptionPoco template) => CreateNewtOptionsPocoByTemplate(dbDataReader, template);

        IDatabaseTableColumnInformation ISettingDataLayer.GettOptionsDatabaseTableColumnInformation => GettOptionsDatabaseTableColumnInformation;

        IEnumerable<LegacyOptionPoco> ISettingDataLayer.GetLegacyOptionByTemplate(IDatabaseConnection connection, LegacyOptionPoco template) => GetLegacyOptionByTemplate(connection, template);

        /// <summary>
        /// The stream variant here uses the POCO-based name GetLegacyOptionByTemplateAsStream,
        /// matching the enumerable query above it rather than the table name.
        /// </summary>
        Stream ISettingDataLayer.GetLegacyOptionByTemplateAsStream(LegacyOptionPoco template, Action<object, object> extendedDataAction, object extendedDataContext) => GetLegacyOptionByTemplateAsStream(template, extendedDataAction, extendedDataContext);

        DatabaseConditionResult ISettingDataLayer.GetLegacyOptionFilterCondition(IDatabaseConnection connection, LegacyOptionPoco filterTemplate, bool includePermissions) => GetLegacyOptionFilterCondition(connection, filterTemplate, includePermissions);

        #endregion
        #region tOptionTree

        /// <summary>
        /// tOptionTree group: its column string, column metadata and factories keep the tOptionTree
        /// spelling on both sides apart from the Get prefix.
        /// </summary>
        string ISettingDataLayer.GettOptionTreeDefaulSqlColums => tOptionTreeDefaulSqlColums;

        string ISettingDataLayer.GettOptionTreeDefaulSqlColumsFromTemplate(LegacyOptionTreePoco template) => GettOptionTreeDefaulSqlColumsFromTemplate(template);

        LegacyOptionTreePoco ISettingDataLayer.CreateNewtOptionTreePoco(DbDataReader dbDataReader) => CreateNewtOptionTreePoco(dbDataReader);

        LegacyOptionTreePoco ISettingDataLayer.CreateNewtOptionTreePocoByTemplate(DbDataReader dbDataReader, LegacyOptionTreePoco template) => CreateNewtOptionTreePocoByTemplate(dbDataReader, template);

        IDatabaseTableColumnInformation ISettingDataLayer.GettOptionTreeDatabaseTableColumnInformation => GettOptionTreeDatabaseTableColumnInformation;

        /// <summary>
        /// Forwards to GetLegacyOptionTreeByTemplate with the connection first, consistent with
        /// every other group's enumerable query.
        /// </summary>
        IEnumerable<LegacyOptionTreePoco> ISettingDataLayer.GetLegacyOptionTreeByTemplate(IDatabaseConnection connection, LegacyOptionTreePoco template) => GetLegacyOptionTreeByTemplate(connection, template);

        Stream ISettingDataLayer.GetLegacyOptionTreeByTemplateAsStream(LegacyOptionTreePoco template, Action<object, object> extendedDataAction, object extendedDataContext) => GetLegacyOptionTreeByTemplateAsStream(template, extendedDataAction, extendedDataContext);

        DatabaseConditionResult ISettingDataLayer.GetLegacyOptionTreeFilterCondition(IDatabaseConnection connection, LegacyOptionTreePoco filterTemplate, bool includePermissions) => GetLegacyOptionTreeFilterCondition(connection, filterTemplate, includePermissions);

        #endregion
        #region tOptionLookups

        /// <summary>
        /// tOptionLookups group: its LegacyOptionLookupPoco members are forwarded one-to-one like
        /// the other legacy tables.
        /// </summary>
        string ISettingDataLayer.GettOptionLookupsDefaulSqlColums => tOptionLookupsDefaulSqlColums;

        string ISettingDataLayer.GettOptionLookupsDefaulSqlColumsFromTemplate(LegacyOptionLookupPoco template) => GettOptionLookupsDefaulSqlColumsFromTemplate(template);

        LegacyOptionLookupPoco ISettingDataLayer.CreateNewtOptionLookupsPoco(DbDataReader dbDataReader) => CreateNewtOptionLookupsPoco(dbDataReader);

        LegacyOptionLookupPoco ISettingDataLayer.CreateNewtOptionLookupsPocoByTemplate(DbDataReader dbDataReader, LegacyOptionLookupPoco template) => CreateNewtOptionLookupsPocoByTemplate(dbDataReader, template);

        IDatabaseTableColumnInformation ISettingDataLayer.GettOptionLookupsDatabaseTableColumnInformation => GettOptionLookupsDatabaseTableColumnInformation;

        IEnumerable<LegacyOptionLookupPoco> ISettingDataLayer.GetLegacyOptionLookupByTemplate(IDatabaseConnection connection, LegacyOptionLookupPoco template) => GetLegacyOptionLookupByTemplate(connection, template);

        Stream ISettingDataLayer.GetLegacyOptionLookupByTemplateAsStream(LegacyOptionLookupPoco template, Action<object, object> extendedDataAction, object extendedDataContext) => GetLegacyOptionLookupByTemplateAsStream(template, extendedDataAction, extendedDataContext);

        /// <summary>
        /// The lookup filter builder passes includePermissions through unchanged, as every other
        /// group's builder does.
        /// </summary>
        DatabaseConditionResult ISettingDataLayer.GetLegacyOptionLookupFilterCondition(IDatabaseConnection connection, LegacyOptionLookupPoco filterTemplate, bool includePermissions) => GetLegacyOptionLookupFilterCondition(connection, filterTemplate, includePermissions);

        #endregion
        #region tUserSettings

        /// <summary>
        /// tUserSettings group: its POCO type is LegacyUserSettingPoco, and it is the last of the
        /// table groups forwarded by this class.
        /// </summary>
        string ISettingDataLayer.GettUserSettingsDefaulSqlColums => tUserSettingsDefaulSqlColums;

        string ISettingDataLayer.GettUserSettingsDefaulSqlColumsFromTemplate(LegacyUserSettingPoco template) => GettUserSettingsDefaulSqlColumsFromTemplate(template);

        LegacyUserSettingPoco ISettingDataLayer.CreateNewtUserSettingsPoco(DbDataReader dbDataReader) => CreateNewtUserSettingsPoco(dbDataReader);

        LegacyUserSettingPoco ISettingDataLayer.CreateNewtUserSettingsPocoByTemplate(DbDataReader dbDataReader, LegacyUserSettingPoco template) => CreateNewtUserSettingsPocoByTemplate(dbDataReader, template);

        IDatabaseTableColumnInformation ISettingDataLayer.GettUserSettingsDatabaseTableColumnInformation => GettUserSettingsDatabaseTableColumnInformation;

        /// <summary>
        /// Returns user-setting rows for the template on the caller's connection, with no filtering
        /// added on top of what the base applies.
        /// </summary>
        IEnumerable<LegacyUserSettingPoco> ISettingDataLayer.GetLegacyUserSettingByTemplate(IDatabaseConnection connection, LegacyUserSettingPoco template) => GetLegacyUserSettingByTemplate(connection, template);

        Stream ISettingDataLayer.GetLegacyUserSettingByTemplateAsStream(LegacyUserSettingPoco template, Action<object, object> extendedDataAction, object extendedDataContext) => GetLegacyUserSettingByTemplateAsStream(template, extendedDataAction, extendedDataContext);

        /// <summary>
        /// The filter builder for user settings is the final forwarder. Like the rest, it adds no
        /// checks and returns the base's DatabaseConditionResult as is.
        /// </summary>
        DatabaseConditionResult ISettingDataLayer.GetLegacyUserSettingFilterCondition(IDatabaseConnection connection, LegacyUserSettingPoco filterTemplate, bool includePermissions) => GetLegacyUserSettingFilterCondition(connection, filterTemplate, includePermissions);

        #endregion
    }
}
