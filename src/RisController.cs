/*
 * Base controller that makes derived controllers resolve localized text from RisResource.
 */
using Melteria.Ris.Localization;
using Volo.Abp.AspNetCore.Mvc;

namespace Melteria.Ris;

public abstract class RisController : AbpControllerBase
{
    protected RisController()
    {
        LocalizationResource = typeof(RisResource);
    }
}
