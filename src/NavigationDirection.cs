/*
 * Lists navigation directions: None, four plain directions and their four Shift variants.
 */
namespace DRAVEVIO.Robotics.Paint.TPU.Screens.Paint.Editor
{
    public enum NavigationDirection
    {
        None,
        Up,
        Down,
        Left,
        Right,
        ShiftUp,
        ShiftDown,
        ShiftLeft,
        ShiftRight
    }
}
