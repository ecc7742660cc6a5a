/*
 * Defines one data-contract class per SYSt_ settings table: pages, categories holding a
 * SYSt_SettingPage_Id, definitions holding a SYSt_SettingCategory_Id, stored settings, drop-down
 * values and help topics. Rows refer to each other only through Guid properties, each class
 * carries a byte[] RowVersion, and all values pass through PocoBase's Get and Set. SettingPoco and
 * SettingDropDownValuePoco also expose their property names as string constants.
 */
using System;
using System.Runtime.Serialization;

namespace Daltetec.Framework.Shared.Core.BasicServices.Settings {

    /// <summary>A row of [dbo].[SYSt_SettingCategory].</summary>
    [DataContract, Serializable]
    public class SettingCategoryPoco : PocoBase {
        [DataMember]
        public Guid SYSt_SettingCategory_Id { get => Get<Guid>(); set => Set(value); }
        [DataMember]
        public string DisplayNameKey { get => Get<string>(); set => Set(value); }
        /// <summary>
        /// DisplayNameKey and DisplayNameBaseKey form the same key and base-key pair that ErrorInfo
        /// uses for its resource message.
        /// </summary>
        [DataMember]
        public string DisplayNameBaseKey { get => Get<string>(); set => Set(value); }
        [DataMember]
        public int SortId { get => Get<int>(); set => Set(value); }
        [DataMember]
        public byte[] RowVersion { get => Get<byte[]>(); set => Set(value); }
        /// <summary>
        /// A plain Guid, so every category carries some page id, whereas a page's own
        /// SYSt_HelpTopic_Id is nullable.
        /// </summary>
        [DataMember]
        public Guid SYSt_SettingPage_Id { get => Get<Guid>(); set => Set(value); }
    }

    /// <summary>A row of [dbo].[SYSt_SettingPage].</summary>
    [DataContract, Serializable]
    public class SettingPagePoco : PocoBase {
        [DataMember]
        public Guid SYSt_SettingPage_Id { get => Get<Guid>(); set => Set(value); }
        [DataMember]
        public string DisplayNameKey { get => Get<string>(); set => Set(value); }
        [DataMember]
        public string DisplayNameBaseKey { get => Get<string>(); set => Set(value); }
        [DataMember]
        public int SortId { get => Get<int>(); set => Set(value); }
        [DataMember]
        public byte[] RowVersion { get => Get<byte[]>(); set => Set(value); }
        [DataMember]
        public Guid? SYSt_HelpTopic_Id { get => Get<Guid?>(); set => Set(value); }
    }

    /// <summary>A row of [dbo].[SYSt_SettingDefinition].</summary>
    [DataContract, Serializable]
    public class SettingDefinitionPoco : PocoBase {
        [DataMember]
        public Guid SYSt_SettingDefinition_Id { get => Get<Guid>(); set => Set(value); }
        [DataMember]
        public Guid SYSt_SettingCategory_Id { get => Get<Guid>(); set => Set(value); }
        [DataMember]
        public string DisplayNameKey { get => Get<string>(); set => Set(value); }
        [DataMember]
        public string DisplayNameBaseKey { get => Get<string>(); set => Set(value); }
        [DataMember]
        public string DescriptionKey { get => Get<string>(); set => Set(value); }
        [DataMember]
        public string DescriptionBaseKey { get => Get<string>(); set => Set(value); }
        /// <summary>
        /// ControlType, CustomDialogAction and CustomValidationFunc are plain strings, and nothing
        /// here checks their content.
        /// </summary>
        [DataMember]
        public string ControlType { get => Get<string>(); set => Set(value); }
        [DataMember]
        public int ValidScopes { get => Get<int>(); set => Set(value); }
        [DataMember]
        public int SortId { get => Get<int>(); set => Set(value); }
        /// <summary>
        /// RegExp and EditMask parallel dcRegExp and dcEditMask on LegacyOptionPoco, with the same
        /// string type.
        /// </summary>
        [DataMember]
        public string RegExp { get => Get<string>(); set => Set(value); }
        [DataMember]
        public string EditMask { get => Get<string>(); set => Set(value); }
        [DataMember]
        public string CustomDialogAction { get => Get<string>(); set => Set(value); }
        [DataMember]
        public string CustomValidationFunc { get => Get<string>(); set => Set(value); }
        [DataMember]
        public byte[] RowVersion { get => Get<byte[]>(); set => Set(value); }
    }

    /// <summary>A row of [dbo].[SYSt_Setting].</summary>
    [DataContract, Serializable]
    public class SettingPoco : PocoBase {
        /// <summary>
        /// These literals must equal the property names below, since nothing ties them together.
        /// Renaming a property without its constant leaves name-based code pointing at a name that
        /// no longer exists.
        /// </summary>
        public const string SYSt_Setting_IdPropertyName = "SYSt_Setting_Id";
        public const string SYSt_SettingDefinition_IdPropertyName = "SYSt_SettingDefinition_Id";
        public const string IsDefaultPropertyName = "IsDefault";
        public const string SettingKeyPropertyName = "SettingKey";
        public const string SettingValuePropertyName = "SettingValue";
        public const string SYSt_Principal_IdPropertyName = "SYSt_Principal_Id";
        public const string Company_IdPropertyName = "Company_Id";
        public const string RowVersionPropertyName = "RowVersion";

        [DataMember]
        public Guid SYSt_Setting_Id { get => Get<Guid>(); set => Set(value); }
        /// <summary>
        /// Nullable here, though SettingDropDownValuePoco.SYSt_SettingDefinition_Id is not, so a
        /// setting can exist with no definition id.
        /// </summary>
        [DataMember]
        public Guid? SYSt_SettingDefinition_Id { get => Get<Guid?>(); set => Set(value); }
        /// <summary>
        /// The bool that three of ISettingDataLayer's setting readers take as isDefault.
        /// </summary>
        [DataMember]
        public bool IsDefault { get => Get<bool>(); set => Set(value); }
        /// <summary>
        /// SettingKey and SettingValue are both strings, so any typed value is stored as text.
        /// </summary>
        [DataMember]
        public string SettingKey { get => Get<string>(); set => Set(value); }
        [DataMember]
        public string SettingValue { get => Get<string>(); set => Set(value); }
        /// <summary>
        /// SYSt_Principal_Id and Company_Id are nullable and have the types of the ids
        /// GetAllSettingByPrincipalAndCompany takes.
        /// </summary>
        [DataMember]
        public Guid? SYSt_Principal_Id { get => Get<Guid?>(); set => Set(value); }
        [DataMember]
        public Guid? Company_Id { get => Get<Guid?>(); set => Set(value); }
        [DataMember]
        public byte[] RowVersion { get => Get<byte[]>(); set => Set(value); }
    }

    /// <summary>A row of [dbo].[SYSt_SettingDropDownValue].</summary>
    [DataContract, Serializable]
    public class SettingDropDownValuePoco : PocoBase {
        /// <summary>
        /// Apart from SettingPoco, this is the only class in the file with property-name constants;
        /// the same rule of keeping them equal to the names applies.
        /// </summary>
        public const string SYSt_SettingDropDownValue_IdPropertyName = "SYSt_SettingDropDownValue_Id";
        public const string SYSt_SettingDefinition_IdPropertyName = "SYSt_SettingDefinition_Id";
        public const string SettingValuePropertyName = "SettingValue";
        public const string DisplayNameKeyPropertyName = "DisplayNameKey";
        public const string DisplayNameBaseKeyPropertyName = "DisplayNameBaseKey";
        public const string SortIdPropertyName = "SortId";
        public const string RowVersionPropertyName = "RowVersion";

        [DataMember]
        public Guid SYSt_SettingDropDownValue_Id { get => Get<Guid>(); set => Set(value); }
        [DataMember]
        public Guid SYSt_SettingDefinition_Id { get => Get<Guid>(); set => Set(value); }
        /// <summary>
        /// Same name and type as SettingValue on SettingPoco.
        /// </summary>
        [DataMember]
        public string SettingValue { get => Get<string>(); set => Set(value); }
        [DataMember]
        public string DisplayNameKey { get => Get<string>(); set => Set(value); }
        [DataMember]
        public string DisplayNameBaseKey { get => Get<string>(); set => Set(value); }
        [DataMember]
        public int SortId { get => Get<int>(); set => Set(value); }
        [DataMember]
        public byte[] RowVersion { get => Get<byte[]>(); set => Set(value); }
    }

    /// <summary>A row of [dbo].[SYSt_HelpTopic].</summary>
    [DataContract, Serializable]
    public class HelpTopicPoco : PocoBase {
        [DataMember]
        public Guid SYSt_HelpTopic_Id { get => Get<Guid>(); set => Set(value); }
        /// <summary>
        /// Kept as a string, not a Uri, so no format is enforced on it here.
        /// </summary>
        [DataMember]
        public string HelpUri { get => Get<string>(); set => Set(value); }
        [DataMember]
        public string HelpTopicName { get => Get<string>(); set => Set(value); }
        [DataMember]
        public byte[] RowVersion { get => Get<byte[]>(); set => Set(value); }
    }
}
