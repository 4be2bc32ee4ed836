namespace DRAVEVIO.Robotics.Paint.TPU.Screens.Paint.Editor
{
    /// <summary>
    /// Defines which pointer the program editor should be able to follow when not in edit/manual/motion mode
    /// </summary>
    public enum FollowPointer
    {
        /// <summary>
        /// Follow program pointer
        /// </summary>
        ProgramPointer,
        /// <summary>
        /// Follow motion pointer
        /// </summary>
        MotionPointer,
        /// <summary>
        /// None
        /// </summary>
        None
    }
}
