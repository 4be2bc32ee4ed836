// Namespaces that src/ imports and uses no type from: they only have to exist.
namespace DRAVEVIO.Robotics.Paint.TPU.Editor { class NamespacePlaceholder{} }
namespace DRAVEVIO.Robotics.Paint.TPU.RobApi2 { class NamespacePlaceholder{} }
namespace DRAVEVIO.Robotics.Paint.TPU.Img { class NamespacePlaceholder{} }
