using Rabbit2.Services.Models;

namespace Rabbit2.Services.Helpers
{
    /// <summary>
    /// Sub-stage symbols shown before a speed or duration, e.g. "V50" or "N45s".
    /// Not TalvaLio.Common.Enums: a file importing both namespaces must qualify the name.
    /// </summary>
    public static class Enums
    {
        public const string SpeedSymbol = "V";
        public const string LinkSymbol = "D";
        public const string NeutralSymbol = "N";
        public const string TableKmSymbol = "T";

        /// <summary>
        /// Table-time sub-stages have no symbol of their own and give "".
        /// </summary>
        public static string GetSymbol(this SubStageType type)
        {
            switch (type)
            {
                case SubStageType.Speed: return SpeedSymbol;
                case SubStageType.Link: return LinkSymbol;
                case SubStageType.Neutral: return NeutralSymbol;
                case SubStageType.TablaKm: return TableKmSymbol;
                default: return "";
            }
        }
    }
}
