namespace DRAVEVIO.Robotics.Paint.TPU.Screens.Paint.Editor
{
    /// <summary>
    /// Enum used as TPU return value when changing type of control. 
    /// </summary>
    public enum EditType
    {
        /// <summary>
        /// None
        /// </summary>
        None = 0,
        /// <summary>
        /// Numeric type
        /// </summary>
        Numeric = 1,
        /// <summary>
        /// String type
        /// </summary>
        String = 2,
        /// <summary>
        /// Boolean type
        /// </summary>
        Boolean = 3,
        /// <summary>
        /// Value type
        /// </summary>
        Value = 4,
        /// <summary>
        /// Instruction type
        /// </summary>
        Instruction = 5,
        /// <summary>
        /// Select type
        /// </summary>
        Select = 6
    }
}
