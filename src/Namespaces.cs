// Namespaces that files import and take nothing from.
namespace Common { }
namespace MiniFramework { }
namespace JamFramework { }
namespace MFrame.Utilities { }
