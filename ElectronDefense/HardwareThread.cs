namespace TD
{
    /// <summary>
    /// Names hardware thread numbers One, Three, Four and Five with matching values.
    /// </summary>
    public enum HardwareThread
    {
        One = 1,
        Three = 3,
        Four = 4,
        Five = 5
    }
}
