// Stand-in for sign-in: the caller and the permissions that [Authorize("Ris.X")] needs come from headers.
using System.Security.Claims;
using System.Text.Encodings.Web;
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Authorization;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

namespace Melteria.UserManagement;

public class HeaderSignInHandler(IOptionsMonitor<AuthenticationSchemeOptions> options, ILoggerFactory logger, UrlEncoder encoder)
    : AuthenticationHandler<AuthenticationSchemeOptions>(options, logger, encoder)
{
    protected override Task<AuthenticateResult> HandleAuthenticateAsync()
    {
        if (!Guid.TryParse(Request.Headers["X-User-Id"], out var userId)) return Task.FromResult(AuthenticateResult.NoResult());
        var claims = $"{Request.Headers["X-Permissions"]}".Split(',').Select(p => new Claim("permission", p.Trim()))
            .Append(new(ClaimTypes.NameIdentifier, $"{userId}")).Append(new(ClaimTypes.Name, $"{Request.Headers["X-User-Name"]}"));
        return Task.FromResult(AuthenticateResult.Success(new(new(new ClaimsIdentity(claims, Scheme.Name)), Scheme.Name)));
    }
}

public class PermissionPolicyProvider(IOptions<AuthorizationOptions> options) : DefaultAuthorizationPolicyProvider(options)
{
    /// <summary>
    /// On its own, DefaultAuthorizationPolicyProvider gives null for an unregistered name. Here
    /// such a name yields a policy that needs sign-in and an equal permission claim.
    /// </summary>
    public override async Task<AuthorizationPolicy> GetPolicyAsync(string policyName) => await base.GetPolicyAsync(policyName)
        ?? new AuthorizationPolicyBuilder().RequireAuthenticatedUser().RequireClaim("permission", policyName).Build();
}
