/*
 * Turns enum values and app status codes into short or localized display strings. The enum helpers
 * switch on each declared member, take text from Resources.Default, and fall back to "???" for
 * undeclared values. GetAppStatus parses a status string sent by the app into a readable summary,
 * passing the signal level to GetSignalName and single-letter codes to GetAppStatusName.
 */
using System;
using System.Linq;
using TalvaLio.Resources;

namespace TalvaLio.Common
{
    public static class Enums
    {
        /// <summary>
        /// Maps each retirement kind to a one-letter code, e.g. Disqualified gives "D"; an int cast
        /// to RetiredTypes outside 0 to 2 gives "???".
        /// </summary>
        public static string GetRetiredTypeShort(RetiredTypes rType)
        {
            switch (rType)
            {
                case RetiredTypes.Retired:
                    return "R";
                case RetiredTypes.SuperRally:
                    return "S";
                case RetiredTypes.Disqualified:
                    return "D";
                default:
                    return "???";
            }
        }

        /// <summary>
        /// Each PcTypes member has a case. CH returns a fixed, non-localized "CH", while
        /// MeasureDistance and StretchCopy read resource keys that lack the PcTypes_ prefix.
        /// </summary>
        public static string GetPcTypeName(PcTypes pcType)
        {
            switch (pcType)
            {
                case PcTypes.Regularity:
                    return Resources.Default.PcTypes_Regularity;
                case PcTypes.Pass:
                    return Resources.Default.PcTypes_Pass;
                case PcTypes.MontecarloStart:
                    return Resources.Default.PcTypes_MontecarloStart;
                case PcTypes.MontecarloPc:
                    return Resources.Default.PcTypes_MontecarloPc;
                case PcTypes.MeasureDistance:
                    return Resources.Default.MeasureDistance;
                case PcTypes.NonStopStart:
                    return Resources.Default.PcTypes_NonStopStart;
                case PcTypes.StartFromStop:
                    return Resources.Default.PcTypes_StartFromStop;
                case PcTypes.CH:
                    return "CH";
                case PcTypes.StretchCopy:
                    return Resources.Default.TramosCalcar;
                case PcTypes.WinPoints:
                    return Resources.Default.PcTypes_WinPoints;
                case PcTypes.SetFinishTime:
                    return Resources.Default.PcTypes_SetFinishTime;
                default:
                    return "???";
            }
        }

        public static string GetStretchTypeName(StretchTypes stType)
        {
            switch (stType)
            {
                case StretchTypes.Regular:
                    return Resources.Default.StretchTypes_Regular;
                case StretchTypes.Circuit:
                    return Resources.Default.StretchTypes_Circuit;
                case StretchTypes.Sectores:
                    return Resources.Default.StretchTypes_Sectores;
                default:
                    return "???";
            }
        }

        public static string GetRacePaymentName(RacePaymentMethods method)
        {
            switch (method)
            {
                case RacePaymentMethods.None:
                    return Resources.Default.None;
                case RacePaymentMethods.RedsysCC:
                    return Resources.Default.RacePaymentMethod_RedsysCC;
                case RacePaymentMethods.PayPal:
                    return Resources.Default.RacePaymentMethods_PayPal;
                case RacePaymentMethods.WireTransfer:
                    return Resources.Default.RacePaymentMethods_WireTransfer;
                case RacePaymentMethods.Local:
                    return Resources.Default.RacePaymentMethods_Local;
                default:
                    return "???";
            }
        }

        /// <summary>
        /// The parameter is a PaymentStatus despite its name; None shares its resource text with
        /// RacePaymentMethods.None.
        /// </summary>
        public static string GetRacePaymentStatus(PaymentStatus method)
        {
            switch (method)
            {
                case PaymentStatus.None:
                    return Resources.Default.None;
                case PaymentStatus.WaitingPayment:
                    return Resources.Default.Aguardando;
                case PaymentStatus.Accepted:
                    return Resources.Default.Acceptado;
                case PaymentStatus.Rejected:
                    return Resources.Default.Denegado;
                default:
                    return "???";
            }
        }

        /// <summary>
        /// Accepts three shapes: "signal|sats", a three-letter code, or any other text, which is
        /// returned as-is; null or empty gives null. The out parameters are set only in the pipe
        /// form and stay null otherwise.
        /// </summary>
        public static string GetAppStatus(string appStatus, out string signal, out string sats)
        {
            signal = null;
            sats = null;
            if (!String.IsNullOrEmpty(appStatus))
            {
                if (appStatus.Contains("|"))
                {
                    // Contains guarantees at least two parts, so parts[1] exists, and any extra
                    // parts as in "18|7|x" are ignored. Example: "18|7" sets signal "18" and sats
                    // "7", and returns "Sats[7] Cel[GOOD]".
                    var parts = appStatus.Split('|');
                    signal = parts[0];
                    sats = parts[1];
                    string signalName = GetSignalName(signal);
                    return "Sats[" + sats + "] Cel[" + signalName + "]";
                }
                else
                {
                    // Characters are read by position as app, page and internet state, e.g. "KSW"
                    // gives "App[OK], Page[Sleep], Inet[Waiting]".
                    if (appStatus.Length == 3)
                    {
                        return "App[" + Enums.GetAppStatusName(appStatus[0]) + "], Page[" + Enums.GetAppStatusName(appStatus[1]) + "], Inet[" + Enums.GetAppStatusName(appStatus[2]) + "]";
                    }
                    else
                    {
                        return appStatus;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Buckets a level from 0 to 31 into NO, LOW, MED, GOOD or FULL, e.g. "12" gives MED.
        /// Numbers outside that range, such as "40" or "-1", and text that Int32.Parse rejects come
        /// back unchanged.
        /// </summary>
        private static string GetSignalName(string signal)
        {
            try
            {
                var level = Int32.Parse(signal);
                if (level >= 0 && level < 2)
                    return "NO";
                else if (level >= 2 && level < 10)
                    return "LOW";
                else if (level >= 10 && level < 15)
                    return "MED";
                else if (level >= 15 && level < 20)
                    return "GOOD";
                else if (level >= 20 && level <= 31)
                    return "FULL";
                return signal;
            }
            catch
            {
                return signal;
            }
        }

        /// <summary>
        /// Lowercase or any other unlisted letters yield "???".
        /// </summary>
        public static string GetAppStatusName(char appStatus)
        {
            switch (appStatus)
            {
                case 'K':
                    return "OK";
                case 'R':
                    return "Resume";
                case 'S':
                    return "Sleep";
                case 'D':
                    return "Disappear";
                case 'P':
                    return "PingOk";
                case 'W':
                    return "Waiting";
                case 'Q':
                    return "SendingQueue";
                default:
                    return "???";
            }
        }
    }
}
