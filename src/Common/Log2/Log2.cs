namespace DRAVEVIO.Robotics.Paint.Log2
{
    /// <summary>
    /// Second logging front end. src/ only names it (as the target of a `using Log = ...` alias
    /// that no code calls through), so it has no members; entries go through Logging.Log.
    /// </summary>
    public static class Log2
    {
    }
}
