using System;

namespace SpecialItems
{
    /// <summary>
    /// Noms des propriétés utilisées pour le binding de l'interface
    /// </summary>
    public static class PropertiesNames
    {
        /// <summary>
        /// Visibilité du cadre "ECG non affiché"
        /// </summary>
        public const string Visibility = "Visibility";

        /// <summary>
        /// Courbe à afficher
        /// </summary>
        public const string Curve = "Curve";

        /// <summary>
        /// Etat de l'oximètre
        /// </summary>
        public const string Monitoring = "Monitoring";

        /// <summary>
        /// Etat de la localization
        /// </summary>
        public const string Location = "Location";
    }

    /// <summary>
    /// Codes des trames reçues par l'appli PC
    /// </summary>
    public static class FrameCodes
    {

        /// <summary>
        /// Code de trame de la liste des patients (contient les noms)
        /// </summary>
        public const byte PatientsListText = (byte)'M';

        /// <summary>
        /// Code de trame de la liste des patients (contient les numéros de chambre)
        /// </summary>
        public const byte PatientsListNumber = (byte)'H';

        /// <summary>
        /// Code d'une trame de localisation d'un lit
        /// </summary>
        public const byte Localization = (byte)'F';

        /// <summary>
        /// Code d'une trame de réponse à la demande d'infos d'un patient (numéro de chambre)
        /// </summary>
        public const byte SinglePatientNumber = (byte)'L';

        /// <summary>
        /// Code d'une trame de réponse à la demande d'infos d'un patient (nom)
        /// </summary>
        public const byte SinglePatientText = (byte)'N';

        /// <summary>
        /// Code d'une trame de réponse à la demande de la valeur PANI
        /// </summary>
        public const byte PaniAnswer = (byte)'@';

        /// <summary>
        /// Code d'une trame de réponse à la demande de la valeur TEMP
        /// </summary>
        public const byte TempAnswer = (byte)'P';
    }

    /// <summary>
    /// Codes des écrans sur le M2M 
    /// </summary>
    public static class ScreenCodes
    {
        /// <summary>
        /// Code de l'écran d'accueil
        /// </summary>
        public const byte HomePage = (byte)'H';

        /// <summary>
        /// Code de l'écran "chambre"
        /// </summary>
        public const byte Room = (byte)'L';
    }

    /// <summary>
    /// Codes des courbes possibles à visualiser
    /// </summary>
    public static class CurveCode
    {
        /// <summary>
        /// code de courbe aucune courbe
        /// </summary>
        public const byte NONE = 0;
        /// <summary>
        /// code de courbe oxy
        /// </summary>
        public const byte SPO2 = 1;
        /// <summary>
        /// code de courbe DI
        /// </summary>
        public const byte DI = 2;
        /// <summary>
        /// code de courbe DII
        /// </summary>
        public const byte DII = 4;
        /// <summary>
        /// code de courbe DIII
        /// </summary>
        public const byte DIII = 8;

        /// <summary>
        /// code de courbe PANI
        /// </summary>
        public const byte PANI = 0x40;

        /// <summary>
        /// code de courbe TEMP
        /// </summary>
        public const byte TEMP = 0x50;

        /// <summary>
        /// Masque pour filtrer le code de la courbe visualisée dans PMS
        /// </summary>
        public const byte MonitorMask = 0b0001111;        // on enlève Pani et Temp

        /// <summary>
        /// // Masque pour filtrer le code de la courbe visualisée dans le viewer
        /// </summary>
        public const byte ViewerMask = 0b0111111;        // on enlève Pani
    }

    /// <summary>
    /// Flags indiquant les différents modes de surveillance possibles sur l'état de la surveillance
    /// </summary>
    public static class MonitoringFlags
    {
        /// <summary>
        /// flag ECG
        /// </summary>
        public const byte ECG = 0b00000001;
        /// <summary>
        /// flag oxy
        /// </summary>
        public const byte OXI = 0b00000010;
        /// <summary>
        /// flag bpm
        /// </summary>
        public const byte BPM = 0b00000100;
        /// <summary>
        /// flag ST
        /// </summary>
        public const byte ST = 0b00001000;
        /// <summary>
        /// flag SpO2
        /// </summary>
        public const byte SPO2 = 0b00010000;

        /// <summary>
        /// Masque ECG
        /// </summary>
        public const byte ECGMask = 0b11111110;
        /// <summary>
        /// Masque Oxy
        /// </summary>
        public const byte OXIMask = 0b11111101;
        /// <summary>
        /// Masque BPM
        /// </summary>
        public const byte BPMMask = 0b11111011;
        /// <summary>
        /// Masque ST
        /// </summary>
        public const byte STMask = 0b11110111;
        /// <summary>
        /// Masque SpO2
        /// </summary>
        public const byte SPO2Mask = 0b11101111;
    }

    /// <summary>
    /// Structure d'un numéro d'IM
    /// </summary>
    public struct IMVersion
    {
        /// <summary>
        /// MSB
        /// </summary>
        public byte Msb;
        /// <summary>
        /// LSB
        /// </summary>
        public byte Lsb;
        /// <summary>
        /// Revision
        /// </summary>
        public byte Revision;
    }

    /// <summary>
    /// Commandes à envoyer au M2M pour les visionneuses ou pour le PC 12 canaux
    /// </summary>
    public static class DeviceCommands
    {
        /// <summary>
        /// Commande de synchro du M2M
        /// </summary>
        public const byte Sync = 0b00100000;

        /// <summary>
        /// Commande de demande de mise en veille d'un NODE
        /// </summary>
        public const byte TurnOff = 0b01000000;

        /// <summary>
        /// Commande d'acquittement d'information
        /// </summary>
        public const byte Ack = 0b00010000;

        /// <summary>
        /// Commande d'activation de la mesure ECG
        /// </summary>
        public const byte EnableEcgMonitoring = 0b00000100;

        /// <summary>
        /// Commande d'activation de la mesure Oxy
        /// </summary>
        public const byte EnableOxiMonitoring = 0b00001000;

        /// <summary>
        /// Commande de désactivation de la mesure ECG
        /// </summary>
        public const byte DisableEcgMonitoring = 0b11111011;

        /// <summary>
        /// Commande pour demander un point manquant
        /// </summary>
        public const byte AskForLostPackage = 0b00000001;

        /// <summary>
        /// Commande de désactivation de la mesure Oxy
        /// </summary>
        public const byte DisableOxiMonitoring = 0b11110111;

        /// <summary>
        /// Commande d'activation de la mesure PMS
        /// </summary>
        public const byte EnablePmsMonitoring = 0b00000010;

        /// <summary>
        /// Commande de désactivation de la mesure PMS
        /// </summary>
        public const byte DisablePmsMonitoring = 0b11111101;
    }

    /// <summary>
    /// Noms des templates de boutons dans les ressources du brushpanel
    /// </summary>
    public static class TemplatesNames
    {
        #region Templates boutons > 215
        /// <summary>
        /// Template du bouton Exit fond banc foncé > 215 pouces
        /// </summary>
        public const string ExitDarkRedButton = "templateExitDarkRed";

        /// <summary>
        /// Template du bouton Langue fond banc foncé > 215 pouces
        /// </summary>
        public const string LanguageDarkGrayButton = "templateLanguageDarkGray";

        /// <summary>
        /// Template du bouton Minimize fond banc foncé > 215 pouces
        /// </summary>
        public const string MinimizeDarkGrayButton = "templateMinimizeDarkGray";

        /// <summary>
        /// Template du bouton Localize fond banc foncé > 215 pouces
        /// </summary>
        public const string LocalizeDarkRedButton = "templateLocalizeDarkRed";

        /// <summary>
        /// Template du bouton Localize fond banc foncé > 215 pouces
        /// </summary>
        public const string LocalizeDarkGrayButton = "templateLocalizeDarkGray";

        /// <summary>
        /// Template du bouton Exit fond banc rouge > 215 pouces
        /// </summary>
        public const string ExitRedButton = "templateExitRed";

        /// <summary>
        /// Template du bouton Langue fond clair > 215 pouces
        /// </summary>
        public const string LanguageGrayButton = "templateLanguageGray";

        /// <summary>
        /// Template du bouton Minimize fond gris > 215 pouces
        /// </summary>
        public const string MinimizeGrayButton = "templateMinimizeGray";

        /// <summary>
        /// Template du bouton Localize fond clair > 215 pouces
        /// </summary>
        public const string LocalizeGrayButton = "templateLocalizeGray";

        /// <summary>
        /// Template du bouton Localize fond invisible, 3ème cible sans marqueur > 215 pouces
        /// </summary>
        public const string LocalizeOrangeButtonRedTarget1 = "templateLocalizeRedTarget1";

        /// <summary>
        /// Template du bouton Localize fond invisible, 4ème cible sans marqueur > 215 pouces
        /// </summary>
        public const string LocalizeOrangeButtonRedTarget2 = "templateLocalizeRedTarget2";

        /// <summary>
        /// Template du bouton Localize fond invisible, 3ème cible sans marqueur > 215 pouces
        /// </summary>
        public const string LocalizeOrangeButtonRedTarget3 = "templateLocalizeRedTarget3";

        /// <summary>
        /// Template du bouton alarme blanc > 215 pouces
        /// </summary>
        public const string BellWhite = "templateBellWhite";

        /// <summary>
        /// Template du bouton alarme noir > 215 pouces
        /// </summary>
        public const string BellBlack = "templateBellBlack";

        /// <summary>
        /// Template du bouton PMS version 2020 sur fond banc foncé
        /// </summary>
        public const string PmsButtonRed = "templatePmsRed";

        /// <summary>
        /// Template du bouton PMS sur fond clair
        /// </summary>
        public const string PmsButtonGray = "templatePmsGray";
        #endregion Templates boutons > 215
    }

    /// <summary>
    /// Byte identifiers used to build and recognise ZigBee messages. StartDelimiter 0x7E is the
    /// byte that opens a frame. HeliosDeviceID and HeliosViewerID tell the Helios device apart from
    /// the Helios viewer in those messages, so the two must stay distinct. The bedside monitors
    /// read these same values, so changing one here without changing the device side breaks the
    /// exchange of frames. As public const fields they are copied into calling assemblies at
    /// compile time, so any assembly that references them must also be rebuilt after a change.
    /// </summary>
    public static class ZigBee
    {
        /// <summary>
        /// Identifiant de départ d'une trame ZigBee
        /// </summary>
        public const byte StartDelimiter = 0x7E;

        /// <summary>
        /// Identifiant du dispositif Helios dans les messages ZigBee
        /// </summary>
        public const byte HeliosDeviceID = 0xEA;

        /// <summary>
        /// Identifiant de la visionneuse Helios dans les messages ZigBee
        /// </summary>
        public const byte HeliosViewerID = 0x4D;
    }
}
