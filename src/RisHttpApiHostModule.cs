/*
 * Sets up the host. It puts RisDbContext on SQLite using the Default connection string and makes
 * header sign-in the default authentication scheme. Unregistered policy names are turned into
 * permission policies, and MVC's JSON output is adjusted.
 */
using System.Text.Json.Serialization.Metadata;
using FluentResults;
using Melteria.UserManagement;
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Volo.Abp.Modularity;

namespace Melteria.Ris;

[DependsOn(typeof(RisHttpApiModule))]
public class RisHttpApiHostModule : AbpModule
{
    public override void ConfigureServices(ServiceConfigurationContext context)
    {
        context.Services.AddDbContext<RisDbContext>(options => options.UseSqlite(context.Services.GetConfiguration().GetConnectionString("Default")));
        context.Services.AddHttpContextAccessor();
        context.Services.AddAuthentication("Header").AddScheme<AuthenticationSchemeOptions, HeaderSignInHandler>("Header", null);
        context.Services.AddSingleton<IAuthorizationPolicyProvider, PermissionPolicyProvider>();
        Configure<JsonOptions>(options =>
        {
            // Tuples show their fields; a Result's Value, which throws once it failed, is left out.
            options.JsonSerializerOptions.IncludeFields = true;
            options.JsonSerializerOptions.TypeInfoResolver = new DefaultJsonTypeInfoResolver().WithAddedModifier(type =>
            {
                // Name is the serialized name, already camel-cased by MVC's naming policy, hence
                // "value" and not "Value".
                if (typeof(ResultBase).IsAssignableFrom(type.Type) && type.Properties.FirstOrDefault(p => p.Name == "value") is { } value)
                    type.Properties.Remove(value);
            });
        });
    }
}
