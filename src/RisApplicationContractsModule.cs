/*
 * Registers RisResource as a localization resource when this module configures its services.
 */
using Melteria.Ris.Localization;
using Volo.Abp.Localization;
using Volo.Abp.Modularity;

namespace Melteria.Ris;

public class RisApplicationContractsModule : AbpModule
{
    public override void ConfigureServices(ServiceConfigurationContext context) =>
        Configure<AbpLocalizationOptions>(options => options.Resources.Add<RisResource>());
}
