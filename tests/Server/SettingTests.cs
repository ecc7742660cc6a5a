/*
 * Checks the setting service on a server built per test: reads of the seeded data, inserting,
 * updating and deleting settings and definitions, and the server-side cmc and legacy table that
 * follow those changes. Dispose disposes the server after each test. Eventually polls values that
 * catch up only after a delay.
 */
using System;
using System.Linq;
using System.Threading;
using Daltetec.Framework.Server.Core.Infrastructure.DataAccess;
using Daltetec.Framework.Server.Core.Setting;
using Daltetec.Framework.Shared.Core.BasicServices.Common;
using Daltetec.Framework.Shared.Core.BasicServices.Settings;
using Daltetec.Framework.Shared.Modules.BasicServices;
using Xunit;

namespace Backend.Tests.Server {

    /// <summary>
    /// SettingService and ServerSettingCmc as the server joins them, on the seeded settings of db/Backend.sql.
    /// </summary>
    public class SettingTests : IDisposable {
        /// <summary>
        /// The fixed ids match rows the tests expect in the seeded data. AdminPrincipal is the
        /// principal that the tests' own settings are attached to.
        /// </summary>
        private static readonly Guid LanguageDefinition = new Guid("5e7a0c51-0000-4000-8000-000000000004");
        private static readonly Guid ShowToolTipsDefinition = new Guid("5e7a0c51-0000-4000-8000-000000000005");
        private static readonly Guid AdminPrincipal = new Guid("5e7a0c51-0000-4000-8000-00000000000a");
        private readonly Daltetec.Framework.Server.Host.Server _Server = new Daltetec.Framework.Server.Host.Server();
        private readonly ISettingService _Service;

        public SettingTests() {
            _Service = _Server.ServiceLocator.GetInstance<ISettingService>();
        }

        public void Dispose() {
            _Server.Dispose();
        }

        /// <summary>
        /// Tries up to 50 reads, 100 ms apart (about 5 seconds), until object.Equals matches. It
        /// then reads once more and returns that value, so a failing assert shows the actual value.
        /// </summary>
        private static T Eventually<T>(Func<T> read, T expected) {
            for (var i = 0; i < 50 && !Equals(read(), expected); i++)
                Thread.Sleep(100);
            return read();
        }

        [Fact]
        public void Reads_ReturnTheSeededSettings() {
            Assert.Contains(_Service.GetAllSettingDefinition(), d => d.SYSt_SettingDefinition_Id == ShowToolTipsDefinition);
            Assert.Contains(_Service.GetAllSettingPage(), p => p.DisplayNameKey == "General");
            Assert.Contains(_Service.GetAllSettingCategory(), c => c.DisplayNameKey == "Display");
            // Ordered by SortId, the seeded drop-down values of the language definition are "de"
            // then "en".
            Assert.Equal(new[] { "de", "en" }, _Service.GetAllSettingDropDownValue().Where(v => v.SYSt_SettingDefinition_Id == LanguageDefinition).OrderBy(v => v.SortId).Select(v => v.SettingValue));
            Assert.Contains(_Service.GetAllHelpTopic(), h => h.HelpUri == "help/settings.html");
            Assert.Equal("de", _Service.GetAllSettingByDefinition(true, LanguageDefinition).Single().SettingValue);
            Assert.Contains(_Service.GetAllSettingByIsDefault(true), s => s.SettingKey == "ShowToolTips" && s.SettingValue == "True");
            // With a null principal and company, no principal-specific setting is returned.
            Assert.DoesNotContain(_Service.GetAllSettingByPrincipalAndCompany(true, null, null), s => s.SYSt_Principal_Id != null);
        }

        [Fact]
        public void ModifySetting_InsertsUpdatesDeletesAndReachesTheServerCmc() {
            // The cmc is resolved by the name SettingCmcBase.Prefix, and caching is turned on so
            // the asserts read its cache.
            var cmc = _Server.ServiceLocator.GetInstance<ISettingCmc>(SettingCmcBase.Prefix);
            cmc.IsCacheEnabled = true;
            var setting = new SettingPoco { SYSt_Setting_Id = Guid.NewGuid(), SYSt_SettingDefinition_Id = LanguageDefinition, IsDefault = false,
                SettingKey = "Language", SettingValue = "en", SYSt_Principal_Id = AdminPrincipal, Company_Id = null, RowVersion = null };

            // Each change sends the poco returned by the previous ModifySetting, not the one built
            // above.
            setting = _Service.ModifySetting(SettingCmcBase.CreateChangeInfo(ChangeKind.Insert, setting));
            // The insert is visible at once, while the update and the delete below are polled with
            // Eventually.
            Assert.Equal("en", cmc.GetSetting("Language", AdminPrincipal, null).SettingValue);

            setting.SettingValue = "de";
            setting = _Service.ModifySetting(SettingCmcBase.CreateChangeInfo(ChangeKind.Update, setting));
            Assert.Equal("de", Eventually(() => cmc.GetSetting("Language", AdminPrincipal, null).SettingValue, "de"));

            _Service.ModifySetting(SettingCmcBase.CreateChangeInfo(ChangeKind.Delete, setting));
            // An empty result after the delete shows this principal has no other settings in the
            // seed.
            Assert.Empty(_Service.GetAllSettingByPrincipalAndCompany(false, AdminPrincipal, null));
            Assert.Null(Eventually(() => cmc.GetSetting("Language", AdminPrincipal, null), null));
        }

        [Fact]
        public void ModifySetting_KeepsTheLegacyUserSettingMirrored() {
            var dataLayer = _Server.ServiceLocator.GetInstance<ISettingDataLayer>();
            Func<string> legacyValue = () => {
                // The arguments 1, "ShowToolTips" and 1 select the legacy row, and a missing row
                // yields null through SingleOrDefault and ?.
                using (var connection = _Server.ServiceLocator.GetInstance<IDatabaseConnectionsManager>().CreateConnection())
                    return dataLayer.GetAllLegacyUserSettingByKeyAndPrincipal(connection, 1, "ShowToolTips", 1).SingleOrDefault()?.dmValue;
            };
            var setting = new SettingPoco { SYSt_Setting_Id = Guid.NewGuid(), SYSt_SettingDefinition_Id = ShowToolTipsDefinition, IsDefault = false,
                SettingKey = "ShowToolTips", SettingValue = "False", SYSt_Principal_Id = AdminPrincipal, Company_Id = null, RowVersion = null };

            setting = _Service.ModifySetting(SettingCmcBase.CreateChangeInfo(ChangeKind.Insert, setting));
            // The mirror maps "False" to "0" and "True" to "-1", and removes the row when the
            // setting is deleted.
            Assert.Equal("0", legacyValue());

            setting.SettingValue = "True";
            setting = _Service.ModifySetting(SettingCmcBase.CreateChangeInfo(ChangeKind.Update, setting));
            Assert.Equal("-1", legacyValue());

            _Service.ModifySetting(SettingCmcBase.CreateChangeInfo(ChangeKind.Delete, setting));
            Assert.Null(legacyValue());
        }

        [Fact]
        public void ModifySetting_RefusesAChangeWithoutKind() {
            var change = SettingCmcBase.CreateChangeInfo(ChangeKind.None, new SettingPoco { SYSt_Setting_Id = Guid.NewGuid(), SettingKey = "Language", SettingValue = "en" });
            // ChangeKind.None is rejected with ArgumentException before anything is stored.
            Assert.Throws<ArgumentException>(() => _Service.ModifySetting(change));
        }

        [Fact]
        public void ModifySettingDefinition_InsertsAndDeletes() {
            var definition = new SettingDefinitionPoco { SYSt_SettingDefinition_Id = Guid.NewGuid(), SYSt_SettingCategory_Id = new Guid("5e7a0c51-0000-4000-8000-000000000003"),
                DisplayNameKey = "Zoom", DisplayNameBaseKey = "R", DescriptionKey = "ZoomDescription", DescriptionBaseKey = "R", ControlType = "TextBox",
                ValidScopes = 1, SortId = 3, RegExp = null, EditMask = null, CustomDialogAction = null, CustomValidationFunc = null, RowVersion = null };
            var change = new ChangeInfo { ChangeKind = ChangeKind.Insert };
            // The definition travels serialized inside the ChangeInfo, and the insert returns the
            // stored definition.
            change.Serialize(definition);
            Assert.Equal("Zoom", _Service.ModifySettingDefinition(change).DisplayNameKey);
            Assert.Contains(_Service.GetAllSettingDefinition(), d => d.SYSt_SettingDefinition_Id == definition.SYSt_SettingDefinition_Id);

            // A delete identifies the definition only by an IdInfo with HasValue set, and returns
            // null.
            Assert.Null(_Service.ModifySettingDefinition(new ChangeInfo { ChangeKind = ChangeKind.Delete,
                Ids = new[] { new IdInfo { Id = definition.SYSt_SettingDefinition_Id, HasValue = true } }.ToList() }));
            Assert.DoesNotContain(_Service.GetAllSettingDefinition(), d => d.SYSt_SettingDefinition_Id == definition.SYSt_SettingDefinition_Id);
        }
    }
}
