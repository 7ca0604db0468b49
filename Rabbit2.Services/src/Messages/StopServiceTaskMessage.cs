namespace Rabbit2.Services.Messages
{
    /// <summary>
    /// Sent through the MessagingCenter when the services stop, so the platform ends its service task.
    /// </summary>
    public class StopServiceTaskMessage
    {
    }
}
