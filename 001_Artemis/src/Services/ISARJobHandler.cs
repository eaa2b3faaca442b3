/*
 * Contract for executing and cancelling a Sarah job, identified by a tag and passed the active job
 * queue; execution answers with an optional response job and bill, both null by default.
 */
using Artemis.Shared.Api;
using Newtonsoft.Json;
using Sarah;
using System.Threading;
using System.Threading.Tasks;

namespace Artemis.Services
{
    public interface ISARJobHandler
    {
        Task<ExecuteJobAnswer> ExecuteJobAsync(SarahJobData job, string tag, CancellationToken cancellationToken, QuedActiveJob<string> jobsQue);
        Task<bool> CancelJobAsync(SarahJobData job, string tag, CancellationToken cancellationToken, QuedActiveJob<string> jobsQue);
        public class ExecuteJobAnswer
        {
            public SarahJob ResponseJob { get; set; } = null;
            public Bill ResponseBill { get; set; } = null;
        }
    }
}
