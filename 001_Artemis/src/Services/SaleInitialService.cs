using Artemis.Data;

namespace Artemis.Services
{
    public class SaleInitialService : ISaleInitialService
    {
        public SaleInitialService(IArtemisDataProvider dataProvider)
        {
            DataProvider = dataProvider;
        }

        public IArtemisDataProvider DataProvider { get; }
    }
}
