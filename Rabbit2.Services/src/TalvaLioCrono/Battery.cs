namespace Rabbit2.Services.TalvaLioCrono
{
    /// <summary>
    /// Battery charge of the device, written in each record sent to TalvaLio Crono.
    /// </summary>
    public class Battery
    {
        /// <summary>
        /// Charge from 0 to 100.
        /// </summary>
        public int Percent
        {
            get { return (int)System.Math.Round(Xamarin.Essentials.Battery.ChargeLevel * 100); }
        }
    }
}
