// Stand-in for the shop's sign-in, which is not part of the checkout: every visitor is signed in
// under the email of the setting SignIn:Email, or is a guest when that setting is empty.
using System.Security.Claims;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.Extensions.Configuration;

namespace YGOVN2
{
    public class SignInStandIn : AuthenticationStateProvider
    {
        private readonly string _email;

        public SignInStandIn(IConfiguration configuration) => _email = configuration["SignIn:Email"];

        public override Task<AuthenticationState> GetAuthenticationStateAsync()
        {
            var identity = string.IsNullOrEmpty(_email)
                ? new ClaimsIdentity()
                : new ClaimsIdentity(new[] { new Claim(ClaimTypes.Name, _email), new Claim(ClaimTypes.Email, _email) }, "SignInStandIn");
            return Task.FromResult(new AuthenticationState(new ClaimsPrincipal(identity)));
        }
    }
}
