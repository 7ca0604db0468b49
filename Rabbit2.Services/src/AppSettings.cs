/*
 * Holds the app's settings as static members, so any code can read them without holding an
 * instance. Most properties go straight to Xamarin.Essentials Preferences on every get and set,
 * with no caching, so a set is saved at once and survives restarts. Decimal settings are kept as
 * invariant-culture strings and parsed again on each read. A few members are plain static fields
 * or auto-properties that live only in memory and reset on each start. Language, unit and odometer
 * defaults come from the current culture and region when nothing is stored yet, and two helpers
 * list the device's IPv4 addresses.
 */
using Rabbit2.Services.Odometers;
using System;
using System.Collections.Generic;
using System.Globalization;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace Rabbit2.Services
{
    public class AppSettings
    {
        /// <summary>
        /// Each new AppSettings replaces the static Instance, so Instance points to the last one
        /// built; none of the static members below depend on it.
        /// </summary>
        public AppSettings()
        {
            Instance = this;
        }

        public static AppSettings Instance;

        /// <summary>
        /// The value equals 1000/60 rounded to twelve decimals.
        /// </summary>
        public const decimal SPEED_MTS_MIN = 16.666666666667m;

        /// <summary>
        /// Three display strings; "Km/h" and "MPH" are the same strings GetDefaultUnit returns, so
        /// the default unit is always one of this list's first two entries.
        /// </summary>
        public static string[] UnitsList = new string[]
        {
            "Km/h", "MPH", "mts/min"
        };
        // Static Variables

        public static decimal CalcarInterval = 0.100m; // Interval to show next calcars
        /// <summary>
        /// In-memory only: it is true again after every restart, whatever it was set to before.
        /// </summary>
        public static bool AutoScrollEnabled = true;

        public static decimal TablasKmInterval = 0.100m; // Interval to show next tablas
        /// <summary>
        /// This and the screen sizes below stay 0 until some code assigns them; they are not saved.
        /// </summary>
        public static double ListRoadBookRowHeight;

        public static int ScreenWidth;
        public static int ScreenHeight;

        public static string ApiBackUrl;

        /// <summary>
        /// Null means no countdown value has been set; it is not saved either.
        /// </summary>
        public static double? TimeCountdown = null;

        // Changeable values

        public static double TimeAdjust
        {
            // Stored as a native double under its own key, with 0.0 when nothing has been saved.
            get { return Preferences.Get("TimeAdjust", 0.0); }
            set { Preferences.Set("TimeAdjust", value); }
        }

        //Gps conversor km to mi
        public static decimal RGpsKm
        {
            // Written with the invariant culture and read back the same way, so a stored "1.5"
            // becomes 1.5m even on a device whose culture uses a comma decimal separator. If the
            // stored text is not a number, Convert.ToDecimal throws on every read.
            get { return Convert.ToDecimal(Preferences.Get("RGpsKm", "1"), CultureInfo.InvariantCulture); }
            set { Preferences.Set("RGpsKm", value.ToString(CultureInfo.InvariantCulture)); }
        }

        public static decimal RGpsMile
        {
            // Same string round trip as RGpsKm, but with 0.62137 when nothing is stored.
            get { return Convert.ToDecimal(Preferences.Get("RGpsMile", "0.62137"), CultureInfo.InvariantCulture); }
            set { Preferences.Set("RGpsMile", value.ToString(CultureInfo.InvariantCulture)); }
        }

        //Rabbit smooth value
        public static decimal RRabbitBoxS1
        {
            // This and the three settings after it use the RGpsKm pattern and all default to 1.
            get { return Convert.ToDecimal(Preferences.Get("RRabbitBoxS1", "1"), CultureInfo.InvariantCulture); }
            set { Preferences.Set("RRabbitBoxS1", value.ToString(CultureInfo.InvariantCulture)); }
        }

        public static decimal RRabbitBoxS2
        {
            get { return Convert.ToDecimal(Preferences.Get("RRabbitBoxS2", "1"), CultureInfo.InvariantCulture); }
            set { Preferences.Set("RRabbitBoxS2", value.ToString(CultureInfo.InvariantCulture)); }
        }

        public static decimal RRabbitTestS1
        {
            get { return Convert.ToDecimal(Preferences.Get("RRabbitTestS1", "1"), CultureInfo.InvariantCulture); }
            set { Preferences.Set("RRabbitTestS1", value.ToString(CultureInfo.InvariantCulture)); }
        }

        public static decimal RRabbitTestS2
        {
            get { return Convert.ToDecimal(Preferences.Get("RRabbitTestS2", "1"), CultureInfo.InvariantCulture); }
            set { Preferences.Set("RRabbitTestS2", value.ToString(CultureInfo.InvariantCulture)); }
        }

        // Odometro global
        public static String SelectedOdometerId
        {
            // The default is recomputed from the current region on every read, because the
            // argument to Preferences.Get is evaluated even when a value is stored. ToString with
            // a culture returns a string unchanged.
            get { return Preferences.Get("SelectedOdometerId", AppSettings.GetDefaultOdometerId()); }
            set { Preferences.Set("SelectedOdometerId", value.ToString(CultureInfo.InvariantCulture)); }
        }


        // Ip Rabbit Test
        public static String RabbitTestIP
        {
            // These three connection settings return an empty string, not null, until something is
            // saved.
            get { return Preferences.Get("RabbitTestIP", ""); }
            set { Preferences.Set("RabbitTestIP", value); }
        }

        // Nº Rabbit Box Agent
        public static String RabbitBoxNumber
        {
            get { return Preferences.Get("RabbitBoxNumber", ""); }
            set { Preferences.Set("RabbitBoxNumber", value); }
        }

        // Ip Rabbit Pilot
        public static String RabbitPilotServer
        {
            get { return Preferences.Get("RabbitPilotServer", ""); }
            set { Preferences.Set("RabbitPilotServer", value); }
        }
        public static Boolean GoToNavAfterSend
        {
            // Defaults to true, so the behaviour is on until the user turns it off.
            get { return Preferences.Get("GoToNavAfterSend", true); }
            set { Preferences.Set("GoToNavAfterSend", value); }
        }

        //Cálculos por periodos
        public static Decimal CalcRFilter // Originalmente 50
        {
            // Same invariant decimal round trip as RGpsKm, with 50 as the default.
            get { return Convert.ToDecimal(Preferences.Get("CalcRFilter", "50"), CultureInfo.InvariantCulture); }
            set { Preferences.Set("CalcRFilter", value.ToString(CultureInfo.InvariantCulture)); }
        }

        public static Boolean IdealOdometer
        {
            get { return Preferences.Get("IdealOdometer", false); }
            set { Preferences.Set("IdealOdometer", value); }
        }

        public static Boolean SpeakBefore
        {
            get { return Preferences.Get("SpeakBefore", false); }
            set { Preferences.Set("SpeakBefore", value); }
        }
        public static Boolean Work10m
        {
            get { return Preferences.Get("Work10m", false); }
            set { Preferences.Set("Work10m", value); }
        }

        public static String NavigationPage
        {
            get { return Preferences.Get("NavigationPage", ""); }
            set { Preferences.Set("NavigationPage", value); }
        }

        public static Boolean SoundDelayedOrAdvanced
        {
            get { return Preferences.Get("SoundDelayedOrAdvanced", true); }
            set { Preferences.Set("SoundDelayedOrAdvanced", value); }
        }

        public static Boolean UndoAdjustAlert
        {
            get { return Preferences.Get("UndoAdjustAlert", false); }
            set { Preferences.Set("UndoAdjustAlert", value); }
        }

        public static Boolean BlinkBackground
        {
            get { return Preferences.Get("BlinkBackground", false); }
            set { Preferences.Set("BlinkBackground", value); }
        }

        public static Boolean SilenceMode
        {
            get { return Preferences.Get("SilenceMode", false); }
            set { Preferences.Set("SilenceMode", value); }
        }

        public static Boolean SaveLogs
        {
            get { return Preferences.Get("SaveLogs", false); }
            set { Preferences.Set("SaveLogs", value); }
        }

        public static float SaveLogsInterval
        {
            // Stored as a float, with 1 when nothing is saved.
            get { return Preferences.Get("SaveLogsInterval", 1f); }
            set { Preferences.Set("SaveLogsInterval", value); }
        }

        public static Boolean ConfirmOdoReset
        {
            get { return Preferences.Get("ConfirmOdoReset", true); }
            set { Preferences.Set("ConfirmOdoReset", value); }
        }

        /// <summary>
        /// These four flags are auto-properties, not preferences: they start false on every launch
        /// and are never saved, unlike the settings around them.
        /// </summary>
        public static Boolean ReversedKm { get; set; }
        public static Boolean PausedKm { get; set; }
        public static Boolean ShowCompassInsteadOfSubStage { get; set; }
        public static Boolean ShowCronoInsteadOfTimeToIdeal { get; set; }

        public static Decimal TimeDelayedOrAdvancedLimit
        {
            // Same invariant decimal round trip, with 0.5 as the default.
            get { return Convert.ToDecimal(Preferences.Get("TimeDelayedOrAdvancedLimit", "0.5"), CultureInfo.InvariantCulture); }
            set { Preferences.Set("TimeDelayedOrAdvancedLimit", value.ToString(CultureInfo.InvariantCulture)); }
        }

        public static Boolean ShowCentsOfSecondsInIdealTime
        {
            get { return Preferences.Get("ShowCentsOfSecondsInIdealTime", false); }
            set { Preferences.Set("ShowCentsOfSecondsInIdealTime", value); }
        }

        public static Int32 MaxGaugeSpeed
        {
            // Plain int preference, 80 when nothing is stored.
            get { return Preferences.Get("MaxGaugeSpeed", 80); }
            set { Preferences.Set("MaxGaugeSpeed", value); }
        }

        public static Boolean FastRabbitPilot
        {
            get { return Preferences.Get("FastRabbitPilot", true); }
            set { Preferences.Set("FastRabbitPilot", value); }
        }

        /// <summary>
        /// Not saved; until assigned it holds DateTime.MinValue, so any time elapsed since it will
        /// look very large.
        /// </summary>
        public static DateTime LastBlinkBackground { get; set; }
        public static float MinGpsSpeedToCountDistance
        {
            // Stored as a float, 2 when nothing is saved.
            get { return Preferences.Get("MinGpsSpeedToCountDistance", 2f); }
            set { Preferences.Set("MinGpsSpeedToCountDistance", value); }
        }

        public static Boolean AutoAdjustByGpsPosition
        {
            get { return Preferences.Get("AutoAdjustByGpsPosition", true); }
            set { Preferences.Set("AutoAdjustByGpsPosition", value); }
        }

        public static Int32 AutoAdjustByGpsRatio
        {
            get { return Preferences.Get("AutoAdjustByGpsRatio", 10); }
            set { Preferences.Set("AutoAdjustByGpsRatio", value); }
        }

        public static Int32 Btn1UpValue
        {
            // The four button step values default to +1, -1, +10 and -10; each is stored
            // separately, so changing one leaves the others alone.
            get { return Preferences.Get("Btn1UpValue", 1); }
            set { Preferences.Set("Btn1UpValue", value); }
        }

        public static Int32 Btn1DownValue
        {
            get { return Preferences.Get("Btn1DownValue", -1); }
            set { Preferences.Set("Btn1DownValue", value); }
        }

        public static Int32 Btn10UpValue
        {
            get { return Preferences.Get("Btn10UpValue", 10); }
            set { Preferences.Set("Btn10UpValue", value); }
        }

        public static Int32 Btn10DownValue
        {
            get { return Preferences.Get("Btn10DownValue", -10); }
            set { Preferences.Set("Btn10DownValue", value); }
        }

        public static Boolean ShowRabbitTest
        {
            get
            {
                // Always true: there is no setter and no preference key behind it.
                return true;
            }
        }

        public static Boolean RunningNonCumulativeRally
        {
            get { return Preferences.Get("RunningNonCumulativeRally", false); }
            set { Preferences.Set("RunningNonCumulativeRally", value); }
        }

        public static Boolean ShowRegressiveReference
        {
            get { return Preferences.Get("ShowRegressiveReference", false); }
            set { Preferences.Set("ShowRegressiveReference", value); }
        }

        public static Boolean ShowRegressiveReferenceInRoadbook
        {
            get { return Preferences.Get("ShowRegressiveReferenceInRoadbook", true); }
            set { Preferences.Set("ShowRegressiveReferenceInRoadbook", value); }
        }

        public static Boolean ShowRoadbookForRaid
        {
            get { return Preferences.Get("ShowRoadbookForRaid", false); }
            set { Preferences.Set("ShowRoadbookForRaid", value); }
        }

        /// <summary>
        /// In-memory only, false at startup.
        /// </summary>
        public static Boolean HideNotesOnRoadBookViewCell { get; set; }

        public static Int32 FixedRadar
        {
            // Both radar values default to 400 and are stored under separate keys.
            get { return Preferences.Get("FixedRadar", 400); }
            set { Preferences.Set("FixedRadar", value); }
        }

        public static Int32 PercentageRadar
        {
            get { return Preferences.Get("PercentageRadar", 400); }
            set { Preferences.Set("PercentageRadar", value); }
        }

        public static Int32 AutoRecordRefsDistance
        {
            get { return Preferences.Get("AutoRecordRefsDistance", 300); }
            set { Preferences.Set("AutoRecordRefsDistance", value); }
        }

        public static DateTime? RoadBookLockDateIni
        {
            get
            {
                // Null comes back when nothing is stored, and the property then returns null
                // instead of a date.
                String strData = Preferences.Get("RoadBookLockDateIni", null);
                if (strData == null)
                    return null;
                // DateTime.Parse throws if the stored text cannot be read as a date.
                return DateTime.Parse(strData);
            }
            set
            {
                // The value is saved as "yyyy-MM-dd HH:mm", so seconds and fractions are lost: a
                // time set at 10:15:45 reads back as 10:15:00.
                if (value != null)
                    Preferences.Set("RoadBookLockDateIni", value.Value.ToString("yyyy-MM-dd HH:mm"));
                else
                    Preferences.Set("RoadBookLockDateIni", null);
            }
        }

        public static DateTime? RoadBookLockDateFin
        {
            get
            {
                // Same null-or-parse logic as RoadBookLockDateIni.
                String strData = Preferences.Get("RoadBookLockDateFin", null);
                if (strData == null)
                    return null;
                return DateTime.Parse(strData);
            }
            set
            {
                // Same minute-precision format as the start date, so both dates can be compared on
                // the same terms.
                if (value != null)
                    Preferences.Set("RoadBookLockDateFin", value.Value.ToString("yyyy-MM-dd HH:mm"));
                else
                    Preferences.Set("RoadBookLockDateFin", null);
            }
        }

        public static string RoadBookPassword
        {
            // The key is "RoadBookNeedPassword" even though the property is named
            // RoadBookPassword; renaming the key would hide any value already stored. Null is
            // returned when nothing is saved.
            get { return Preferences.Get("RoadBookNeedPassword", null); }
            set { Preferences.Set("RoadBookNeedPassword", value); }
        }

        //Rabbit 2 - Others screen moved from ARS
        public static WheelsMonitorModes WheelsMonitorMode
        {
            // Stored as an int with default OnlyAlert. The cast does not check the range, so any
            // stored int comes back as a WheelsMonitorModes value.
            get { return (WheelsMonitorModes)Preferences.Get("WheelsMonitorMode", (int)WheelsMonitorModes.OnlyAlert); }
            // Saved as its underlying int, with OnlyAlert when nothing is stored.
            set { Preferences.Set("WheelsMonitorMode", (int)value); }
        }

        public static Boolean DefaultAutoAdjustByGpsPosition
        {
            get { return Preferences.Get("DefaultAutoAdjustByGpsPosition", false); }
            set { Preferences.Set("DefaultAutoAdjustByGpsPosition", value); }
        }

        public static Boolean IsConnectedAsPilot
        {
            get
            {
                // The && chain stops at the first false part, so each null check guards the member
                // read after it; true only when an odometer is selected, it is a RabbitPilot type
                // and its client reports Connected.
                try
                {
                    return OdometersService.Instance != null && OdometersService.Instance.SelectedOdometer != null && OdometersService.Instance.SelectedOdometer.Type == OdometerTypes.RabbitPilot && OdometersService.Instance.RabbitPilotClient != null && OdometersService.Instance.RabbitPilotClient.ConnectionStatus == ConnectionStatus.Connected;
                }
                catch
                {
                    // Any exception from reading the odometer service counts as not connected.
                    return false;
                }
            }
        }
        //General
        public static String Language
        {
            // The culture-based default is worked out on every read, even when a language is
            // already stored.
            get { return Preferences.Get("Language", AppSettings.GetDefaultLanguage(CultureInfo.CurrentUICulture.TwoLetterISOLanguageName)); }
            set { Preferences.Set("Language", value); }
        }

        public static String Units
        {
            // As with Language, the region default is worked out on every read.
            get { return Preferences.Get("Units", AppSettings.GetDefaultUnit()); }
            set { Preferences.Set("Units", value); }
        }

        // TalvaLio 3.0 Window
        public static Boolean TalvaLioIsRegistered
        {
            get { return Preferences.Get("TalvaLioIsRegistered", false); }
            set { Preferences.Set("TalvaLioIsRegistered", value); }
        }
        public static String TalvaLioDeviceId
        {
            get
            {
                // Null or empty both count as missing, and a new id is then made.
                String deviceId = Preferences.Get("TalvaLioDeviceId", null);
                if (!String.IsNullOrEmpty(deviceId))
                    return deviceId;
                // Create the new device ID
                deviceId = Guid.NewGuid().ToString().ToUpper();
                // Saving it through the setter means later reads return the same id and skip this
                // branch.
                AppSettings.TalvaLioDeviceId = deviceId;
                return deviceId;
            }
            set { Preferences.Set("TalvaLioDeviceId", value); }
        }
        public static String TalvaLioEmail
        {
            get { return Preferences.Get("TalvaLioEmail", null); }
            set { Preferences.Set("TalvaLioEmail", value); }
        }
        public static String TalvaLioPassword
        {
            get { return Preferences.Get("TalvaLioPassword", null); }
            set { Preferences.Set("TalvaLioPassword", value); }
        }

        public static String DeviceName
        {
            // Built fresh on each read and never stored: platform, idiom, model and current
            // culture joined with ";". If CurrentCulture were null, the last part would be empty
            // and the string would end with ";".
            get { return Device.RuntimePlatform + ";" + Device.Idiom.ToString() + ";" + DeviceInfo.Model + ";" + System.Globalization.CultureInfo.CurrentCulture?.ToString(); }
        }

        public static Boolean IsRegistered
        {
            get { return Preferences.Get("IsRegistered", false); }
            set { Preferences.Set("IsRegistered", value); }
        }

        public static String Email
        {
            get { return Preferences.Get("Email", null); }
            set { Preferences.Set("Email", value); }
        }

        /// <summary>
        /// Maps a two-letter code to the language's own name, so "fr" gives "Français". Any other
        /// code, including null, falls to the default and gives "English".
        /// </summary>
        static String GetDefaultLanguage(String twoLetterISOLanguageName)
        {
            String language = "English";
            switch (twoLetterISOLanguageName)
            {
                case "es": language = "Español"; break;
                case "pt": language = "Português"; break;
                case "fr": language = "Français"; break;
                case "de": language = "Deutsch"; break;
                case "pl": language = "Polski"; break;
                case "ca": language = "Català"; break;
                default: break;
            }
            return language;
        }

        public static string GetDefaultOdometerId()
        {
            string id = "GpsKmh";

            try
            {
                // RegionInfo reports whether the current region uses metric units; only a
                // non-metric region switches to "GpsMph".
                if (!System.Globalization.RegionInfo.CurrentRegion.IsMetric)
                    id = "GpsMph";
            }
            catch { }

            return id;
        }

        static String GetDefaultUnit()
        {
            String unit = "Km/h";
            try
            {
                // Same region test as GetDefaultOdometerId, so the default unit and default
                // odometer agree: "Km/h" with "GpsKmh", "MPH" with "GpsMph".
                if (!System.Globalization.RegionInfo.CurrentRegion.IsMetric)
                    unit = "MPH";
            }
            catch { }
            return unit;
        }

        public static List<String> GetDeviceIps()
        {
            // Collects IPv4 unicast addresses from Wi-Fi and Ethernet interfaces only, in the
            // order the system lists them; duplicates are not removed.
            var ips = new List<String>();

            foreach (var ni in System.Net.NetworkInformation.NetworkInterface.GetAllNetworkInterfaces())
            {
                if (ni.NetworkInterfaceType == System.Net.NetworkInformation.NetworkInterfaceType.Wireless80211 || ni.NetworkInterfaceType == System.Net.NetworkInformation.NetworkInterfaceType.Ethernet)
                {
                    foreach (var addr in ni.GetIPProperties().UnicastAddresses)
                    {
                        // InterNetwork is IPv4, so IPv6 addresses are skipped.
                        if (addr.Address.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork)
                        {
                            ips.Add(addr.Address.ToString());
                        }
                    }
                }
            }

            // Plan B
            if (ips.Count == 0)
            {
                // When those two interface types give nothing, the broader scan in GetDeviceIps2
                // is used.
                ips = AppSettings.GetDeviceIps2();
            }
            return ips;
        }

        /// <summary>
        /// Unlike GetDeviceIps, this does not filter by interface type, so addresses from any
        /// interface that supports IPv4, such as loopback, may be included.
        /// </summary>
        public static List<String> GetDeviceIps2()
        {
            var ips = new List<String>();
            System.Net.NetworkInformation.IPGlobalProperties IPG = System.Net.NetworkInformation.IPGlobalProperties.GetIPGlobalProperties();
            System.Net.NetworkInformation.NetworkInterface[] NIC = System.Net.NetworkInformation.NetworkInterface.GetAllNetworkInterfaces();

            // With no interfaces it returns an empty list, never null.
            if (NIC == null || NIC.Length < 1)
            {
                return ips;
            }

            foreach (System.Net.NetworkInformation.NetworkInterface n in NIC)
            {
                System.Net.NetworkInformation.IPInterfaceProperties a = n.GetIPProperties();
                // Interfaces without IPv4 support are skipped before their addresses are read.
                if (n.Supports(System.Net.NetworkInformation.NetworkInterfaceComponent.IPv4))
                {
                    foreach (System.Net.NetworkInformation.UnicastIPAddressInformation ips2 in a.UnicastAddresses)
                    {
                        if (ips2.Address.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork)
                            ips.Add(ips2.Address.ToString());
                    }
                }
            }
            return ips;
        }
    }
}
