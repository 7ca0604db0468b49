using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace RoadbookUnifiedModel.ptBR
{
    /// <summary>
    /// The stage held in a roadbook package's roadbook.xml. Root element Etapa with one child
    /// element per property, Trechos/Trecho and Referencias/Referencia lists; numbers and dates
    /// in XML form (invariant culture, e.g. 12.345 and 2024-05-01T08:00:00), Tipo as its letter
    /// (V, D or N) and Duracao as hh:mm:ss. A missing element leaves the default.
    /// </summary>
    public class Etapa
    {
        public DateTime? DateIni { get; set; }
        public DateTime? DateFin { get; set; }
        public string Senha { get; set; }
        public bool RbkWithPng { get; set; }
        public bool NotRegularity { get; set; }
        public List<Trecho> Trechos { get; set; }
        public List<Referencia> Referencias { get; set; }

        /// <summary>
        /// Reads the decrypted roadbook.xml; throws if it is not well-formed XML.
        /// </summary>
        public void LoadXml(byte[] xml)
        {
            XElement root;
            using (var ms = new MemoryStream(xml))
            {
                root = XDocument.Load(ms).Root;
            }

            DateIni = (DateTime?)root.Element("DateIni");
            DateFin = (DateTime?)root.Element("DateFin");
            Senha = (string)root.Element("Senha");
            RbkWithPng = (bool?)root.Element("RbkWithPng") ?? false;
            NotRegularity = (bool?)root.Element("NotRegularity") ?? false;
            Trechos = root.Elements("Trechos").Elements("Trecho").Select(ReadTrecho).ToList();
            Referencias = root.Elements("Referencias").Elements("Referencia").Select(ReadReferencia).ToList();
        }

        static Trecho ReadTrecho(XElement x)
        {
            string tipo = (string)x.Element("Tipo");
            string duracao = (string)x.Element("Duracao");
            return new Trecho
            {
                Numero = (int?)x.Element("Numero") ?? 0,
                Tipo = string.IsNullOrEmpty(tipo) ? Tipos.Velocidade : (Tipos)tipo[0],
                KmInicial = (decimal?)x.Element("KmInicial") ?? 0,
                KmFinal = (decimal?)x.Element("KmFinal") ?? 0,
                Velocidade = (decimal?)x.Element("Velocidade") ?? 0,
                Duracao = string.IsNullOrEmpty(duracao) ? TimeSpan.Zero : TimeSpan.Parse(duracao, CultureInfo.InvariantCulture),
            };
        }

        static Referencia ReadReferencia(XElement x)
        {
            return new Referencia
            {
                Numero = (int?)x.Element("Numero") ?? 0,
                NumeroTrecho = (int?)x.Element("NumeroTrecho") ?? 0,
                Km = (decimal?)x.Element("Km") ?? 0,
                Parcial = (decimal?)x.Element("Parcial") ?? 0,
                Afer = (bool?)x.Element("Afer") ?? false,
                Zerar = (bool?)x.Element("Zerar") ?? false,
                CasasDecimais = (int?)x.Element("CasasDecimais") ?? 0,
                RefXXX = (bool?)x.Element("RefXXX") ?? false,
                Latitude = (double?)x.Element("Latitude") ?? 0,
                Longitude = (double?)x.Element("Longitude") ?? 0,
                Accuracy = (float?)x.Element("Accuracy") ?? 0,
                Bearing = (double?)x.Element("Bearing") ?? 0,
                AutoAdjustByGpsPosition = (bool?)x.Element("AutoAdjustByGpsPosition") ?? false,
                Radio = (int?)x.Element("Radio") ?? 0,
            };
        }
    }
}
