namespace Rabbit2.Services.Odometers
{
    /// <summary>
    /// The mean of both box sensors; OdometersService sets its Km and Speed on every pulse update.
    /// </summary>
    public class OdometerAverage : Odometer
    {
    }
}
