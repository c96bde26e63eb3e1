namespace GALRALIX.DT.Lib2.Ctrl
{
    /// <summary>
    /// Marks the pages and views that DTHelper's extension methods serve; DTHelper finds the app
    /// context from the object's own type.
    /// </summary>
    public interface IDTObject
    {
    }
}
