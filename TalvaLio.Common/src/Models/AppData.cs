/*
 * Bundles app settings for the client: logo, SOS number, home URL and radar definitions
 * (RadarDataModel).
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace TalvaLio.Common.Models
{
    public class AppData
    {
        public string Logo { get; set; }
        public string SosNumber { get; set; }
        public string AppUrlHome { get; set; }
        public List<RadarDataModel> Radars { get; set; }
    }
}
