// gameSystem_btl_char_disp.cs names these namespaces in its using lines; no file uses a type from them,
// so each holds only the one empty type that lets the namespace exist.
namespace Message { internal static class NamespaceHolder { } }
namespace Define { internal static class NamespaceHolder { } }
namespace Device { internal static class NamespaceHolder { } }
