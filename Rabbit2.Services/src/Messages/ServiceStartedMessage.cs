namespace Rabbit2.Services.Messages
{
    /// <summary>
    /// Sent through the MessagingCenter once the services have started.
    /// </summary>
    public class ServiceStartedMessage
    {
    }
}
