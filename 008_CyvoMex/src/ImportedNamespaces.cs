// Namespaces that 008's files import but whose types none of them uses; declared so the imports resolve.
namespace Common.Core.Utility.XmlLogicalLinking { }
namespace Common.Core.Settings { }
namespace Common.Core.Execution { }
namespace Common.WinInterop.Win32.WindowsMessaging.SafeHelpers { }
