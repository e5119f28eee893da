// Stand-in for outside namespaces that the scripts import and take nothing from.
namespace Common { }
namespace MiniFramework { }
namespace JamFramework { }
namespace MFrame.Utilities { }
