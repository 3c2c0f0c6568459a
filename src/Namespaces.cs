// Namespaces that files of the game import and that hold none of its classes.
namespace PushButtonMenuFramework { }
namespace MyApplication.Generic { }
namespace MyApplication.Menu { }
namespace MyApplication.Scripts.Event { }
