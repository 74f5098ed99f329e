using QuabeTro.Models;

namespace QuabeTro.Services.Database
{
    /// <summary>
    /// The devices of the database file that came before the user database; the start moves
    /// them to user 0 and deletes the file.
    /// </summary>
    public class BelteMexLiteDBService : LiteDBService<IBelteMex>
    {
        public BelteMexLiteDBService() : base("54dff18a-7529-4fec-a937-9718df7a3a2f")
        {
        }

        public bool DeleteItem(IBelteMex item)
        {
            return _collection.Delete(item.ID);
        }
    }
}
