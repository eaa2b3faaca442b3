namespace Artemis.Shared.Data
{
    /// <summary>The rooms of the venue with their tables.</summary>
    public class LocalRooms
    {
        public List<SaleRoomTable> Rooms { get; set; } = new();
    }
}
