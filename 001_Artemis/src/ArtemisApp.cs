namespace Artemis
{
    /// <summary>
    /// Values are explicit and run 0 to 5 in the listed order. New is 0, so an unset field reads as
    /// New.
    /// </summary>
    public enum DeliveryStateKind
    {
        New = 0,
        Check = 1,
        Prep = 2,
        Wait = 3,
        Ready = 4,
        Courier = 5,
    }

    /// <summary>
    /// None is 0, the value of an unset field. Prepare sits apart at 1001, outside the 0 to 4
    /// block, so range checks on the low values leave it out.
    /// </summary>
    public enum DeviceConnectionType
    {
        /// <summary>
        /// Není nastaveno
        /// </summary>
        None = 0,

        /// <summary>
        /// Propojení se provede přes instalovaný klient SarAgent
        /// </summary>
        SARConnection = 1,
        
        /// <summary>
        /// Bude se volat adresa zařízení (DevicePath) formou http post
        /// </summary>
        DirectConnection = 2,

        /// <summary>
        /// Používá se pro simulaci HW zařízení, která přijmou požadavek, provedou patřičnou akci dat, ale na hw výstupu se nic nezobrazí
        /// </summary>
        VirtualDevice = 3,

        ElectronicDevice = 4,

        /// <summary>
        /// Připojení k zařízení bude probíhat přes fronty
        /// </summary>
        Prepare = 1001
    }

    /// <summary>
    /// Codes 5001 to 5034 are consecutive Call_ entries, so the next one would take 5035.
    /// Art_report_header opens a separate block at 10001. Each code is used only once.
    /// </summary>
    public enum RecordType
    {
        Call_goods = 5001,
        Call_groups_tree = 5002,
        Call_cache_goods = 5003,

        /// <summary>
        /// Volání pro načítání doplňkových hodnot k artiklu
        /// </summary>
        Call_goods_vals = 5004,
        Call_goods_join_sparsevals = 5005,
        /// <summary>
        /// Volání pro načítání druhu dokumentu (objednavka, interni doklad)
        /// </summary>
        Call_kinds = 5006,
        Call_currencies = 5007,
        Call_cache_prices = 5008,
        /// <summary>
        /// Volání pro načtení stavu interních dokladu objednávek (nové,předejte k úhradě, hotovo atd)
        /// </summary>
        Call_states = 5009,
        Call_mkt_papers = 5010,
        Call_kind_counters = 5011,
        /// <summary>
        /// k objednávce se vždy načítá jedna adresa - to je pole obsahující načtené adresy
        /// </summary>
        Call_his_contacts = 5012,
        Call_documents = 5013,
        Call_jobs = 5014,
        /// <summary>
        /// Volání pro načtení platebních stavů objednávek (nezaplaceno, zaplaceno, hotově, kartou atd...)
        /// </summary>
        Call_fin_papers = 5015,
        Call_groups = 5016,
        Call_mkt_records = 5017,
        /// <summary>
        /// Poskytuje rozšířené informace o artiklu předchozí volání goods
        /// </summary>
        Call_quantity_vals = 5018,
        Call_goods_sparsevals = 5019,
        Call_payments = 5020,
        Call_cat_papers = 5021,
        Call_cat_records = 5022,
        Call_fin_records = 5023,
        Call_sto_papers = 5024,
        Call_sto_records = 5025,
        Call_vouchers = 5026,
        Call_mkt_vouchers = 5027,
        Call_fin_vouchers = 5028,
        Call_voucher_records = 5029,
        Call_rep_tasks = 5030,
        Call_fins_join_payments = 5031,
        /// <summary>
        /// Služba přináší dodatečné informace k artiklům v systému
        /// </summary>
        Call_quantity = 5032,
        Call_paper_delivery = 5033,
        /// <summary>
        /// Pomocná služba pro ART_SALE_GOODS.EXCLUDE_GOODS
        /// </summary>
        Call_goods_texts = 5034,

        /// <summary>
        /// Volání pro hlavičku sestavy (ART_REPORT_HEADER)
        /// </summary>
        Art_report_header = 10001
    }
}
