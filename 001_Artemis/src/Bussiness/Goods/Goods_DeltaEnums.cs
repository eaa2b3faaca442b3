namespace Artemis.Bussiness.Goods
{
    /// <summary>
    /// Vysledek hybridniho sparse merge goods dat.
    /// </summary>
    public enum GoodsDeltaOutcome
    {
        /// <summary>Delta byla uspesne aplikovana na lokalni PK. Hotovo, neni treba dal nic delat.</summary>
        Apply = 0,

        /// <summary>Plne re-load balicku - stavajici default a fallback.</summary>
        Fallback = 1,

        /// <summary>Task selhal (POST error, parse chyba, response neplatny). Caller muze pustit retry
        /// nebo fallback dle vlastni logiky.</summary>
        Failed = 2
    }

    /// <summary>
    /// Rozhodnuti na zacatku Goods delta syncu - jestli spustit hybridni sparse endpoint
    /// nebo rovnou spadnout do plneho reloadu.
    /// </summary>
    public enum GoodsDeltaStart
    {
        /// <summary>
        /// This is zero, so a default-initialised decision runs the delta call, not the full
        /// reload.
        /// </summary>
        CallDelta = 0,
        /// <summary>
        /// This has the same number as GoodsDeltaOutcome.Fallback, but the two enums are separate
        /// types.
        /// </summary>
        Fallback = 1
    }
}
