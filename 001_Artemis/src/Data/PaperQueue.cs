namespace Artemis.Data;

/// <summary>
/// Co se ma provest v hybridnim sparse-merge tasku (payload `op`).
/// Hodnoty jsou stabilni identifikatory, pisi se jako int v JSON - nemenit u existujicich queue zaznamu.
/// </summary>
public enum HybridOrderTaskOp
{
    /// <summary>
    /// Numbering starts at 1, so a zero int in the JSON payload matches no operation.
    /// </summary>
    Save = 1,
    Move = 2,
    Remove = 3,
    DeliveryState = 4,
    PrepareMarkDisplayed = 5,
    PrepareSetReady = 6,
    BonPrint = 7,
    MenuPortionsReserve = 8
}

public enum PaperFinishMode
{
    /// <summary>
    /// SendToDevice is 0, the value of an unset PaperFinishMode.
    /// </summary>
    SendToDevice = 0,
    Postpone = 1,
    WithoutPrint = 2,
    SendWithEmail = 3
}

/// <summary>
/// Klasifikace selhani tisku.
/// </summary>
public enum PrintFailureReason
{
    /// <summary>Bez selhani - task uspesne dodelan.</summary>
    None = 0,

    /// <summary>Konfigurace tiskarny je chybna.</summary>
    DeviceNotConfigured = 1,

    /// <summary>Vzdaleny PrintServer je nedostupny.</summary>
    ServerUnreachable = 2,

    /// <summary>Chybu nahlasila sama tiskarna.</summary>
    DeviceReported = 3,

    /// <summary>
    /// This is the catch-all for failures that fit none of the classes above.
    /// </summary>
    Unknown = 4
}

/// <summary>
/// Druh pozadavku na tisk. Hodnoty jsou stabilni identifikatory - nemenit.
/// </summary>
public enum PrintTaskKind
{
    /// <summary>Objednavkovy/interni bon.</summary>
    Bon = 1,

    /// <summary>Paragon/sklad/faktura.</summary>
    FinPaper = 2,

    /// <summary>
    /// Dodaci list pro rozvoz.
    /// </summary>
    DeliveryNote = 3
}

public enum PrintQueueState
{
    /// <summary>
    /// New is 0, so a default-initialised entry reads as New.
    /// </summary>
    New = 0,
    InFlight = 1,
    Done = 2,
    Failed = 3,
    Cancelled = 4,
    Retry = 5
}
