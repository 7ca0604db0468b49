/*
 * Describes a race to API clients: its identity, MIT strategy settings, calculation state flags, a
 * time-zone offset in minutes and a Telegram chat id. MitType is typed as the MitTypes enum here,
 * while RaceDataModel carries the MIT type as a plain int.
 */
using System;
using System.Runtime.CompilerServices;

namespace TalvaLio.Common.Models
{
    public class ApiRaceModel
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public bool MelvirixOutdoor { get; set; }

        /// <summary>
        /// Tipo de estratégia para mostrar na Tela de tempo extra na App.
        /// </summary>
        public MitTypes MitType { get; set; }
        public float MitTempoDeProva { get; set; }
        public float MitTempoDeProvaTolerancia { get; set; }
        public DateTime? MitLastCalc { get; set; }
        public bool ResultsDefinitive { get; set; }
        public bool HeavyCalculating { get; set; }
        public bool SpeedRally { get; set; }
        public int TimeZoneMinutes { get; set; }
        public bool TCsNotOrdered { get; set; }
        public string TelegramChatId { get; set; }

    }
}
