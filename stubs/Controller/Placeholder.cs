// Part of the stand-in for the robot controller: a namespace that src/ imports and uses nothing from.
namespace DRAVEVIO.Robotics.Paint.Clients.Rapid { class NamespacePlaceholder{} }
