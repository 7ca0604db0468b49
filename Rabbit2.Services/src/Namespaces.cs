// Namespaces that files import but that hold no type.
namespace Rabbit2.Services.Notifications { }
namespace Rabbit2.Services.Container { }
namespace Rabbit2.Services.FFB { }
