/*
 * Holds one data-contract class per legacy options table, each property reading and writing
 * through PocoBase's Get and Set instead of a backing field. The classes carry both DataContract
 * and Serializable, and only the [DataMember] properties take part in data-contract serialization.
 * Integer keys, short values and byte[] timestamps appear here where the SYSt_ pocos use Guid keys
 * and RowVersion.
 */
using System;
using System.Runtime.Serialization;

namespace Daltetec.Framework.Shared.Core.BasicServices.Settings {

    /// <summary>A row of [dbo].[tOptionCategories].</summary>
    [DataContract, Serializable]
    public class LegacyOptionCategoryPoco : PocoBase {
        /// <summary>
        /// Neither this class nor LegacyOptionLookupPoco has a timestamp property.
        /// </summary>
        [DataMember]
        public int idOptionCategories { get => Get<int>(); set => Set(value); }
        [DataMember]
        public string dcName { get => Get<string>(); set => Set(value); }
        [DataMember]
        public string dcDescription { get => Get<string>(); set => Set(value); }
        /// <summary>
        /// A short, not a bool, so callers compare it with numbers.
        /// </summary>
        [DataMember]
        public short dbIsCollapsed { get => Get<short>(); set => Set(value); }
    }

    /// <summary>A row of [dbo].[tOptions].</summary>
    [DataContract, Serializable]
    public class LegacyOptionPoco : PocoBase {
        [DataMember]
        public int idOptions { get => Get<int>(); set => Set(value); }
        [DataMember]
        public int flOptionTree { get => Get<int>(); set => Set(value); }
        /// <summary>
        /// Nullable, so an option may have no flCategory; flOptionTree above is a plain int and
        /// always holds some value.
        /// </summary>
        [DataMember]
        public int? flCategory { get => Get<int?>(); set => Set(value); }
        /// <summary>
        /// The string that ISettingDataLayer.GetAllLegacyOptionByKey takes as its dcKey argument.
        /// </summary>
        [DataMember]
        public string dcKey { get => Get<string>(); set => Set(value); }
        [DataMember]
        public string dcNameGUI { get => Get<string>(); set => Set(value); }
        [DataMember]
        public short dlGueltigkeit { get => Get<short>(); set => Set(value); }
        [DataMember]
        public string dcDescription { get => Get<string>(); set => Set(value); }
        [DataMember]
        public short dlDatatype { get => Get<short>(); set => Set(value); }
        /// <summary>
        /// dcDefaultValue is a string whatever dlDatatype says, so any typed value is kept as text.
        /// </summary>
        [DataMember]
        public string dcDefaultValue { get => Get<string>(); set => Set(value); }
        [DataMember]
        public int? dlAktentyp { get => Get<int?>(); set => Set(value); }
        [DataMember]
        public string dcEditMask { get => Get<string>(); set => Set(value); }
        [DataMember]
        public string dcRegExp { get => Get<string>(); set => Set(value); }
        [DataMember]
        public int? dlEditRestriction { get => Get<int?>(); set => Set(value); }
        [DataMember]
        public string dcServer { get => Get<string>(); set => Set(value); }
        /// <summary>
        /// Capital-T Timestamp here and in LegacyUserSettingPoco, but lower-case timestamp in
        /// LegacyOptionTreePoco; name-based code must use each spelling as it stands.
        /// </summary>
        [DataMember]
        public byte[] Timestamp { get => Get<byte[]>(); set => Set(value); }
        [DataMember]
        public int CellTemplate { get => Get<int>(); set => Set(value); }
        /// <summary>
        /// A real bool, unlike dbIsCollapsed, which is a short.
        /// </summary>
        [DataMember]
        public bool Obsolete { get => Get<bool>(); set => Set(value); }
        [DataMember]
        public int dlSetuptyp { get => Get<int>(); set => Set(value); }
    }

    /// <summary>A row of [dbo].[tOptionTree].</summary>
    [DataContract, Serializable]
    public class LegacyOptionTreePoco : PocoBase {
        [DataMember]
        public int idOptionTree { get => Get<int>(); set => Set(value); }
        [DataMember]
        public string dcName { get => Get<string>(); set => Set(value); }
        [DataMember]
        public int dlPosition { get => Get<int>(); set => Set(value); }
        [DataMember]
        public int dlKey { get => Get<int>(); set => Set(value); }
        [DataMember]
        public int? dlColumnWidth { get => Get<int?>(); set => Set(value); }
        [DataMember]
        public int? dlDescriptionHeight { get => Get<int?>(); set => Set(value); }
        [DataMember]
        public int? dlShowRestriction { get => Get<int?>(); set => Set(value); }
        [DataMember]
        public int? dlHelpContextID { get => Get<int?>(); set => Set(value); }
        [DataMember]
        public string ResxKeyTitle { get => Get<string>(); set => Set(value); }
        [DataMember]
        public string ResxNameTitle { get => Get<string>(); set => Set(value); }
        [DataMember]
        public string ResxKeyImage { get => Get<string>(); set => Set(value); }
        [DataMember]
        public string ResxNameImage { get => Get<string>(); set => Set(value); }
        [DataMember]
        public byte[] timestamp { get => Get<byte[]>(); set => Set(value); }
    }

    /// <summary>A row of [dbo].[tOptionLookups].</summary>
    [DataContract, Serializable]
    public class LegacyOptionLookupPoco : PocoBase {
        [DataMember]
        public int idOptionLookups { get => Get<int>(); set => Set(value); }
        [DataMember]
        public int flOption { get => Get<int>(); set => Set(value); }
        [DataMember]
        public string dcName { get => Get<string>(); set => Set(value); }
        [DataMember]
        public int dlKey { get => Get<int>(); set => Set(value); }
        [DataMember]
        public int dlPosition { get => Get<int>(); set => Set(value); }
    }

    /// <summary>A row of [dbo].[tUserSettings].</summary>
    [DataContract, Serializable]
    public class LegacyUserSettingPoco : PocoBase {
        /// <summary>
        /// Capitalised IDUserSettings, unlike the idOptions style of the other legacy keys.
        /// </summary>
        [DataMember]
        public int IDUserSettings { get => Get<int>(); set => Set(value); }
        /// <summary>
        /// dlKey, dcSubKey and flMitarbeiter are the three values
        /// GetAllLegacyUserSettingByKeyAndPrincipal receives, with flMitarbeiter nullable in both
        /// places.
        /// </summary>
        [DataMember]
        public int? flMitarbeiter { get => Get<int?>(); set => Set(value); }
        [DataMember]
        public int dlKey { get => Get<int>(); set => Set(value); }
        [DataMember]
        public string dcSubKey { get => Get<string>(); set => Set(value); }
        [DataMember]
        public string dmValue { get => Get<string>(); set => Set(value); }
        [DataMember]
        public DateTime ddErstellt { get => Get<DateTime>(); set => Set(value); }
        /// <summary>
        /// ddErstellt is non-nullable, while ddGeaendert may be null.
        /// </summary>
        [DataMember]
        public DateTime? ddGeaendert { get => Get<DateTime?>(); set => Set(value); }
        [DataMember]
        public int dlTyp { get => Get<int>(); set => Set(value); }
        [DataMember]
        public byte[] Timestamp { get => Get<byte[]>(); set => Set(value); }
    }
}
