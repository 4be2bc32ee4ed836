// Namespace placeholders: each line goes once its namespace holds a real type.
// src/ imports these two namespaces but uses no type from them, so they only have to exist.
namespace DRAVEVIO.Robotics.Paint.Resources { class NamespacePlaceholder{} }
namespace DRAVEVIO.Common.Extension { class NamespacePlaceholder{} }
