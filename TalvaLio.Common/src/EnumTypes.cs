/*
 * Enumerations shared by client, API and storage code: person roles, checkpoint and stretch kinds,
 * calculation status, retirement kinds, device and MIT variants, payment methods and states, and
 * realtime alert kinds. Most members have explicit values, and Enums turns several of them into
 * display text.
 */
namespace TalvaLio.Common
{
    #region Client & API

    public enum PersonTypes
    {
        Pilot = 1,
        Copilot = 2,
        Organizer = 10
    }

    #endregion Client & API

    #region DB

    /// <summary>
    /// Values are explicit and skip 8 and 9, so an int cast to PcTypes can hold an undeclared
    /// value; Enums.GetPcTypeName returns "???" for it.
    /// </summary>
    public enum PcTypes
    {
        Regularity = 0,
        Pass = 1,
        MontecarloStart = 2,
        MontecarloPc = 3,
        StretchCopy = 4,
        NonStopStart = 5,
        StartFromStop = 6,
        CH = 7,
        WinPoints = 10,
        SetFinishTime = 11,
        MeasureDistance = 12
    }

    public enum StretchTimeStatus
    {
        Waiting = 0,
        Calculated = 1,
        Closed = 10
    }

    /// <summary>
    /// Enums.GetRetiredTypeShort turns these into the letters R, S and D.
    /// </summary>
    public enum RetiredTypes
    {
        Retired = 0,
        SuperRally = 1,
        Disqualified = 2
    }

    public enum StretchTypes
    {
        Regular = 0,
        Circuit = 1,
        Sectores = 2
    }

    public enum CupCalcMethods
    {
        RankingRules = 0,
        SumPenalties = 1
    }
    #endregion DB

    #region New Features Enums

    public enum DeviceTypes
    {
        Normal = 0,
        MitPassaporte = 10,
        MitNaoPassaporte = 11,
    }

    /// <summary>
    /// New implementation of MIT app features
    /// </summary>
    public enum MitTypes
    {
        NotMit = 0,
        RegularStrategy = 1,
        MitOutdoor = 2,
        IXVIVAN = 3,
        ObleRa = 4,
        Obleno = 5,
        Galdetec = 6,
        BradaNor = 7
    }

    #endregion

    #region Payment
    public enum RacePaymentMethods
    {
        None = 0,
        RedsysCC = 1,
        PayPal = 2,
        WireTransfer = 3,
        Local = 4
    }

    public enum PaymentStatus
    {
        None = 0,
        WaitingPayment = 1,
        Accepted = 2,
        Rejected = 3,
    }
    #endregion

    /// <summary>
    /// Numbering starts at 1, so default(RealtimeAlertTypes), which is 0, is not a declared member.
    /// </summary>
    public enum RealtimeAlertTypes
    { 
        Radar = 1,
        SOS = 2,
        StoppedInStage = 3
    }
}
