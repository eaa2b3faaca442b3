using Artemis.Data;

namespace Artemis.Services
{
    public interface ISaleInitialService
    {
        /// <summary>
        /// The local database the sale data is loaded from.
        /// </summary>
        IArtemisDataProvider DataProvider { get; }
    }
}
