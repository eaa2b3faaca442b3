/*
 * Defines the DE legislative class, which adds no members of its own, so all of its behaviour
 * comes from MFEmbedded and every constructor dependency goes straight to that base.
 */
using Artemis.Data;
using Artemis.Identity;
using Artemis.Localization;
using Artemis.Services;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;
using Artemis.Legislatives.Other;

namespace Artemis.Legislatives.DE
{
    public class DEEmbedded : 
        MFEmbedded
    {
        /// <summary>
        /// The paper number generator may be null and is forwarded unchanged.
        /// </summary>
        public DEEmbedded(IStringLocalizer<ArtemisLang> stringLocalizer, IPersonService personService, ICashReportService cashReportService, ILogger<LegislativeEmbeddedBase> logger, IArtemisDataProvider dataProvider, IPaperNoServiceGenerator? paperNoGenerator) : base(stringLocalizer, personService, cashReportService, logger, dataProvider, paperNoGenerator)
        {
        }
    }
}
