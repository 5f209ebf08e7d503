namespace TD
{
    // Marker interfaces for the special creeps; towers and creeps test them with "is".
    public interface IBoss { }
    public interface ITough { }
    public interface IStealth { }
    public interface ISpeedy { }
    public interface IShielded { }
    public interface IRegen { }
    public interface IQuantum { }
    public interface IImmune { }
    /// <summary>
    /// A creep type may implement several of these; they carry no members, so only the type test
    /// matters.
    /// </summary>
    public interface IFlying { }
}
