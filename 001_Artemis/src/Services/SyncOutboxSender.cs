using Artemis.Data;
using Artemis.Shared.Api;

namespace Artemis.Services
{
    /// <summary>
    /// Sends waiting outbox entries one by one, oldest first, and marks each sent; a refused entry
    /// keeps its error and attempts and the rest still go. A cloud out of reach ends the run.
    /// </summary>
    internal static class SyncOutboxSender
    {
        public static async Task<bool> SendAsync(IArtemisDataProvider db, IApiSyncService api, bool orderTasks, IProgress<ProgressInfo> pg, CancellationToken token)
        {
            var items = await db.GetSyncOutboxPending(orderTasks, token).ConfigureAwait(false);
            var allSent = true;
            for (var i = 0; i < items.Count; i++)
            {
                token.ThrowIfCancellationRequested();
                var item = items[i];
                pg?.Report(new ProgressInfo { Step = i + 1, Total = items.Count, Text = item.EntityGuid });
                try
                {
                    await api.SendOutboxItemAsync(item, token).ConfigureAwait(false);
                    item.SentAt = DateTime.UtcNow;
                    item.LastError = null;
                }
                catch (HttpRequestException ex)
                {
                    // No answer from the cloud: the others would fail the same way.
                    item.Attempts++;
                    item.LastError = ex.Message;
                    await db.SaveSyncOutboxItem(item, token).ConfigureAwait(false);
                    throw;
                }
                catch (Exception ex) when (ex is not OperationCanceledException)
                {
                    item.Attempts++;
                    item.LastError = ex.Message;
                    allSent = false;
                }
                await db.SaveSyncOutboxItem(item, token).ConfigureAwait(false);
            }
            return allSent;
        }
    }
}
