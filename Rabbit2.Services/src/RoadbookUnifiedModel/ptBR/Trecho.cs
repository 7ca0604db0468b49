using System;

namespace RoadbookUnifiedModel.ptBR
{
    /// <summary>
    /// A sub-stage of the roadbook: a Velocidade one gives its speed, the others their duration.
    /// </summary>
    public class Trecho
    {
        public int Numero { get; set; }
        public Tipos Tipo { get; set; }
        public decimal KmInicial { get; set; }
        public decimal KmFinal { get; set; }
        public decimal Velocidade { get; set; }
        public TimeSpan Duracao { get; set; }
    }
}
