/*
 * Registers the Ris HTTP API layer with ABP: it names the modules that must load before it, adds
 * this assembly's controllers to MVC, and lets the Ris localization resource inherit the shared UI
 * texts.
 */
using Melteria.Masterdata;
using Melteria.Ris.Localization;
using Melteria.UserManagement;
using Localization.Resources.AbpUi;
using Microsoft.Extensions.DependencyInjection;
using Melteria.Shared;
using Volo.Abp.AspNetCore.Mvc;
using Volo.Abp.Localization;
using Volo.Abp.Modularity;
using Melteria.NameTranslator;
using AbpExt.FileManagement;


namespace Melteria.Ris;

[DependsOn(
    typeof(sharedHttpApiModule),
    typeof(RisApplicationContractsModule),
    typeof(MasterdataHttpApiModule),
    typeof(UserManagementHttpApiModule),
    typeof(NameTranslatorHttpApiModule),
    typeof(AbpAspNetCoreMvcModule),
    typeof(FileManagementHttpApiModule),
    typeof(AbpEx.GeneralLedger.GeneralLedgerHttpApiModule)
)]
public class RisHttpApiModule : AbpModule
{
    public override void PreConfigureServices(ServiceConfigurationContext context)
    {
        PreConfigure<IMvcBuilder>(mvcBuilder =>
        {
            // Done in PreConfigure so MVC discovers controllers like UserShiftController when it
            // is built; the IfNotExists check keeps the assembly from being added twice.
            mvcBuilder.AddApplicationPartIfNotExists(typeof(RisHttpApiModule).Assembly);
        });
    }

    public override void ConfigureServices(ServiceConfigurationContext context)
    {
        Configure<AbpLocalizationOptions>(options =>
        {
            // Making AbpUiResource a base type lets keys missing from RisResource fall back to the
            // shared UI texts.
            options.Resources
                    .Get<RisResource>()
                    .AddBaseTypes(
                        typeof(AbpUiResource)
                    );
        });
    }
}
