namespace RoadbookUnifiedModel.ptBR
{
    /// <summary>
    /// A reference point of the roadbook. NumeroTrecho 0 means no sub-stage, CasasDecimais 0 means
    /// three decimals and Radio 0 the app's auto-adjust radius.
    /// </summary>
    public class Referencia
    {
        public int Numero { get; set; }
        public int NumeroTrecho { get; set; }
        public decimal Km { get; set; }
        public decimal Parcial { get; set; }
        public bool Afer { get; set; }
        public bool Zerar { get; set; }
        public int CasasDecimais { get; set; }
        public bool RefXXX { get; set; }
        public double Latitude { get; set; }
        public double Longitude { get; set; }
        public float Accuracy { get; set; }
        public double Bearing { get; set; }
        public bool AutoAdjustByGpsPosition { get; set; }
        public int Radio { get; set; }
    }
}
