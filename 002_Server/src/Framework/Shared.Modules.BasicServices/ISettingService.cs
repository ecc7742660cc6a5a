/*
 * Declares the settings operations of a module. The read methods return lists of definitions,
 * pages, categories, drop-down values, help topics and settings, filtered by an isDefault flag and
 * optional Guids. The two Modify methods take a ChangeInfo and return a single poco.
 */
using System;
using System.Collections.Generic;
using Daltetec.Framework.Shared.Core.BasicServices.Common;
using Daltetec.Framework.Shared.Core.BasicServices.Settings;

namespace Daltetec.Framework.Shared.Modules.BasicServices {

    /// <summary>
    /// Settings of the application: definitions, pages, categories, values per principal and company.
    /// </summary>
    public interface ISettingService {
        List<SettingDefinitionPoco> GetAllSettingDefinition();
        /// <summary>
        /// Both Guid filters are nullable, so callers may pass null for either one.
        /// </summary>
        List<SettingPoco> GetAllSettingByPrincipalAndCompany(bool isDefault, Guid? sYSt_Principal_Id, Guid? company_Id);
        List<SettingPagePoco> GetAllSettingPage();
        List<SettingCategoryPoco> GetAllSettingCategory();
        List<SettingDropDownValuePoco> GetAllSettingDropDownValue();
        List<SettingPoco> GetAllSettingByDefinition(bool isDefault, Guid? sYSt_SettingDefinition_Id);
        List<SettingPoco> GetAllSettingByIsDefault(bool isDefault);
        SettingPoco ModifySetting(ChangeInfo changeInfo);
        SettingDefinitionPoco ModifySettingDefinition(ChangeInfo changeInfo);
        List<HelpTopicPoco> GetAllHelpTopic();
    }
}
