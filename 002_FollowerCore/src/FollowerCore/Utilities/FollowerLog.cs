namespace FollowerCore.Utilities
{
    public enum Level
    {
        NORMAL,
        DETAILED
    }

    /// <summary>
    /// Log severity, most severe first.
    /// </summary>
    public enum Severity
    {
        FATALERROR,
        WARNING,
        INFORMATION,
        DETAILED
    }
}
