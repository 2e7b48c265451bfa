namespace WALTR.Presenters
{
    /// <summary>
    /// The iTunes library of this computer, shown beside the local folder when iTunes is
    /// installed.
    /// </summary>
    public class ItunesLibrary
    {
    }
}
