namespace DRAVEVIO.Robotics.Paint.TPU.Controls
{
    /// <summary>
    /// Names of the columns of a data view.
    /// </summary>
    public static class DataColumnsName
    {
        public const string MODULE_NAME = "ModuleName";
        public const string NAME = "Name";
        public const string STORAGE = "Storage";
        public const string TYPE = "Type";
        public const string VALUE = "Value";
        public const string SIZE = "Size";
        public const string DECLARATION = "Declaration";
    }
}
