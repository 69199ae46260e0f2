// Namespaces that 002's files import but whose types none of them uses; declared so the imports resolve.
namespace Common.Core.Shared { }
