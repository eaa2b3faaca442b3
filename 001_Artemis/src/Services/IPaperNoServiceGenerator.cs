using Artemis.Data;

using Shared = Artemis.Shared.Data;
namespace Artemis.Services;

public interface IPaperNoServiceGenerator
{
    /// <summary>
    /// Pobiera kolejny numer dokumentu na terminalu
    /// </summary>
    /// <param name="paperKind"></param>
    /// <param name="day"></param>
    /// <param name="reserve"></param>
    /// <param name="token"></param>
    /// <returns></returns>
    public Task<PaperNoResult> GetPaperNo(Shared.IPaperCounterKind paperKind, DateTime day, bool reserve, CancellationToken token = default);
}
