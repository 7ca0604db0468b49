// The namespace RabbitPilotServer imports; it holds no type the code uses.
namespace Rabbit2.Resources.Strings
{
    internal static class Placeholder { }
}
