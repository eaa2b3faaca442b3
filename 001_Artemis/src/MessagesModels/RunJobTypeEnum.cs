namespace Artemis.MessagesModels
{
    /// <summary>
    /// The sync jobs a <see cref="RunJobSyncMessage"/> asks to run; the Artemis… names are the ones
    /// the push channel sends.
    /// </summary>
    public enum RunJobTypeEnum
    {
        SyncData,
        HybridOrdersSync,
        HybridOrdersSyncFull,
        HybridOrdersPreparesRefresh,
        PrintQueueDispatch,
        SyncVersionsCheck,
        SyncVersionsCheckFull,
        ArtemisHybridOrdersSync,
        ArtemisHybridOrdersPreparesRefresh,
        ArtemisApplyPersistedSettings,
        ArtemisFullSettingsSync,
        ArtemisOutboxSync,
        ArtemisOuterAppSync,
    }
}
