using System;
using System.Configuration;

namespace Daltetec.Pelriro.Utils
{
    /// <summary>
    /// Setup-Typ der Installation.
    /// </summary>
    public enum SetupType
    {
        Pelriro,
        EAModul,
        DALTETEC2000
    }

    public static class PelriroApplicationSettings
    {
        /// <summary>
        /// Liest den Setup-Typ aus der Konfiguration der Anwendung (appSettings "SetupType"); ohne Eintrag Pelriro.
        /// </summary>
        public static SetupType GetSetupType()
        {
            SetupType setupType;
            if (Enum.TryParse(ConfigurationManager.AppSettings["SetupType"], true, out setupType))
            {
                return setupType;
            }
            return SetupType.Pelriro;
        }
    }

    /// <summary>
    /// Angaben zur laufenden Anwendung.
    /// </summary>
    public static class SrpApplicationInformation
    {
        public static int LoggedOnUserId { get; set; }
        public static string LoggedOnUsername { get; set; }
    }
}
