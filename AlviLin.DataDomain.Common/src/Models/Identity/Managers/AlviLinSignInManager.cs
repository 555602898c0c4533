using AlviLin.DataDomain.Common.Models.Identity;
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Identity;
using Microsoft.Extensions.Options;
using Microsoft.Extensions.Logging;

namespace AlviLin.DataDomain.Common.Models.Identity.Managers
{
    /// <summary>
    /// Sign-in manager typed to AlviLinUser. It adds nothing and only passes its dependencies to
    /// SignInManager, so dependency injection can resolve it by this type.
    /// </summary>
    public class AlviLinSignInManager : SignInManager<AlviLinUser>
    {
        public AlviLinSignInManager(UserManager<AlviLinUser> userManager, IHttpContextAccessor contextAccessor, IUserClaimsPrincipalFactory<AlviLinUser> claimsFactory, IOptions<IdentityOptions> optionsAccessor, ILogger<SignInManager<AlviLinUser>> logger, IAuthenticationSchemeProvider schemes) : base(userManager, contextAccessor, claimsFactory, optionsAccessor, logger, schemes)
        {
        }
    }
}
