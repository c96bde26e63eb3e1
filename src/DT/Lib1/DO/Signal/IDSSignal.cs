namespace GALRALIX.DT.Lib1.DO.Signal
{
    /// <summary>
    /// A signal: a group of channels (DTSignal).
    /// </summary>
    public interface IDSSignal
    {
    }
}
