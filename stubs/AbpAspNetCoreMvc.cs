// Stand-in for ABP's MVC integration (Volo.Abp.AspNetCore.Mvc), which no registry serves.
using System.ComponentModel;
using System.Reflection;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.ApplicationModels;
using Microsoft.AspNetCore.Mvc.ApplicationParts;
using Microsoft.AspNetCore.Mvc.Filters;
using Microsoft.AspNetCore.Mvc.ModelBinding;
using Microsoft.Extensions.DependencyInjection;
using Volo.Abp.Content;
using Volo.Abp.DependencyInjection;
using Volo.Abp.Modularity;

namespace Volo.Abp.AspNetCore.Mvc;

public abstract class AbpControllerBase : ControllerBase
{
    protected Type LocalizationResource { get; set; }

    protected IAbpLazyServiceProvider LazyServiceProvider => HttpContext.RequestServices.GetRequiredService<IAbpLazyServiceProvider>();
}

public class AbpAspNetCoreMvcModule : AbpModule
{
    public override void ConfigureServices(ServiceConfigurationContext context) => context.Services.GetPreConfigureActions<IMvcBuilder>()
        .Configure(context.Services.AddControllers(options =>
        {
            options.Conventions.Add(new RemoteServiceConventions());
            options.Filters.Add(new RemoteServiceConventions());
        }));
}

// [RemoteService] POST/PUT: complex parameter from the body; stream sent as a file; UserFriendlyException: 400.
class RemoteServiceConventions : ResultFilterAttribute, IApplicationModelConvention, IExceptionFilter
{
    public void Apply(ApplicationModel application)
    {
        foreach (var parameter in application.Controllers
            .Where(c => c.ControllerType.IsDefined(typeof(RemoteServiceAttribute), true))
            .SelectMany(c => c.Actions)
            .Where(a => a.Attributes.Any(x => x is HttpPostAttribute or HttpPutAttribute))
            .SelectMany(a => a.Parameters)
            .Where(p => !TypeDescriptor.GetConverter(p.ParameterType).CanConvertFrom(typeof(string))))
            (parameter.BindingInfo ??= new()).BindingSource = BindingSource.Body;
    }

    public override void OnResultExecuting(ResultExecutingContext context)
    {
        if (context.Result is ObjectResult { Value: IRemoteStreamContent content })
            context.Result = new FileStreamResult(content.GetStream(), content.ContentType) { FileDownloadName = content.FileName };
    }

    public void OnException(ExceptionContext context)
    {
        // Here a UserFriendlyException answers 400 with only its message, where ABP's own
        // exception filter answers 403 with a wrapped error object.
        if (context.Exception is UserFriendlyException exception)
            context.Result = new BadRequestObjectResult(new { exception.Message });
    }
}

public static class AbpMvcBuilderExtensions
{
    public static void AddApplicationPartIfNotExists(this IMvcBuilder mvcBuilder, Assembly assembly)
    {
        if (!mvcBuilder.PartManager.ApplicationParts.OfType<AssemblyPart>().Any(p => p.Assembly == assembly))
            mvcBuilder.AddApplicationPart(assembly);
    }
}
