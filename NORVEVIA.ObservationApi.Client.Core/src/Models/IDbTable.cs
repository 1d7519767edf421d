namespace NORVEVIA.ObservationApi.Client.Core.Models
{
    /// <summary>
    /// Marks an entity that maps one to one to a table of the main database.
    /// </summary>
    public interface IDbTable
    {
    }
}
