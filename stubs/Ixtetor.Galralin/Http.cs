// Stand-in for Galralin's HTTP layer: app services as controllers, sign-in by the X-User header, permissions, errors.
using System.Linq;
using System.Security.Claims;
using System.Text.Encodings.Web;
using System.Threading.Tasks;
using Ixtetor.Galralin.Authorization;
using Ixtetor.Galralin.Domain.Repositories;
using Ixtetor.Galralin.Identity.Integration;
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.ActionConstraints;
using Microsoft.AspNetCore.Mvc.ApplicationModels;
using Microsoft.AspNetCore.Mvc.Filters;
using Microsoft.AspNetCore.Mvc.ModelBinding;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

namespace Ixtetor.Galralin.AspNetCore;

public class ApplicationServiceConvention : IApplicationModelConvention
{
    public void Apply(ApplicationModel application)
    {
        foreach (var controller in application.Controllers)
        {
            controller.ControllerName = controller.ControllerName.Replace("AppService", "");
            foreach (var action in controller.Actions)
            {
                var name = action.ActionName.ToLowerInvariant();
                var verb = name.StartsWith("get") ? "GET" : name.StartsWith("update") ? "PUT" : name.StartsWith("delete") ? "DELETE" : "POST";
                action.Selectors[0].ActionConstraints.Add(new HttpMethodActionConstraint([verb]));
                foreach (var parameter in action.Parameters.Where(x => verb != "GET" && x.ParameterType.IsClass))
                {
                    parameter.BindingInfo = new BindingInfo { BindingSource = BindingSource.Body };
                }
            }
        }
    }
}

public class GalralinHttpFilter : ActionFilterAttribute
{
    public override void OnActionExecuted(ActionExecutedContext context)
    {
        int? status = context.Exception switch
        {
            GalralinAuthorizationException => 403,
            EntityNotFoundException => 404,
            DbUpdateConcurrencyException => 409,
            _ => null
        };
        if (status != null)
        {
            context.Result = new ObjectResult(new { error = context.Exception.Message }) { StatusCode = status };
            context.ExceptionHandled = true;
        }
    }
}

public class UserHeaderAuthenticationHandler(IOptionsMonitor<AuthenticationSchemeOptions> options, ILoggerFactory logger, UrlEncoder encoder,
    IIdentityUserIntegrationService users) : AuthenticationHandler<AuthenticationSchemeOptions>(options, logger, encoder)
{
    protected override Task<AuthenticateResult> HandleAuthenticateAsync()
    {
        var user = ((ConfigurationIdentityUserIntegrationService)users).Users.FirstOrDefault(x => x.UserName == Request.Headers["X-User"]);
        if (user == null)
        {
            return Task.FromResult(AuthenticateResult.NoResult());
        }
        var identity = new ClaimsIdentity(user.Permissions.Select(x => new Claim("Permission", x)), Scheme.Name);
        return Task.FromResult(AuthenticateResult.Success(new AuthenticationTicket(new ClaimsPrincipal(identity), Scheme.Name)));
    }
}

public class PermissionPolicyProvider(IOptions<AuthorizationOptions> options) : DefaultAuthorizationPolicyProvider(options)
{
    public override async Task<AuthorizationPolicy> GetPolicyAsync(string policyName)
    {
        return await base.GetPolicyAsync(policyName) ?? new AuthorizationPolicyBuilder().RequireClaim("Permission", policyName).Build();
    }
}
