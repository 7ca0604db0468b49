/*
 * Plain data holder for one registration record: a numeric id, a creation time, an email, and a
 * set of strings describing the device, its screen and the app version. It has no behaviour, so
 * any checks or conversion happen wherever it is filled or sent.
 */
using System;

namespace Rabbit2.Services
{
    public class AppRegister
    {
        public Int32 Id { get; set; }
        public DateTime CreatedAt { get; set; }
        public string AndroidId { get; set; }
        public string Email { get; set; }
        public string AndroidVersion { get; set; }
        public string Country { get; set; }
        public string Language { get; set; }
        public string DeviceModel { get; set; }
        public string DensityDpi { get; set; }
        public string ScreenLayout { get; set; }
        public string SizeMask { get; set; }
        public string LongYes { get; set; }
        public string Size { get; set; }
        public string Rabbit { get; set; }
        public string RabbitVersion { get; set; }
        public string Device { get; set; }
    }
}
