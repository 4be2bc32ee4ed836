namespace DRAVEVIO.Robotics.Paint
{
    /// <summary>Callback without arguments.</summary>
    public delegate void Handler();

    /// <summary>Callback with one value.</summary>
    public delegate void Handler<T>(T value);

    /// <summary>Callback with the sender and one value.</summary>
    public delegate void Handler<T1, T2>(T1 sender, T2 value);

    /// <summary>Callback with three values.</summary>
    public delegate void Handler<T1, T2, T3>(T1 value1, T2 value2, T3 value3);

    /// <summary>Callback with five values.</summary>
    public delegate void Handler<T1, T2, T3, T4, T5>(T1 value1, T2 value2, T3 value3, T4 value4, T5 value5);
}
