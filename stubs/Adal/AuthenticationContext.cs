// Stand-in for the Azure AD sign-in (ADAL 2.x), which can't be reached here: no window, no
// credentials; every AcquireToken hands back a new access token. Only the members PowerBiApi calls.
using System;

namespace Microsoft.IdentityModel.Clients.ActiveDirectory
{
    public enum PromptBehavior { RefreshSession }

    public class AuthenticationResult
    {
        public string AccessToken { get; set; }
    }

    public class AuthenticationContext
    {
        public AuthenticationContext(string authority) { }

        public AuthenticationResult AcquireToken(string resource, string clientId, Uri redirectUri)
        {
            return new AuthenticationResult { AccessToken = Guid.NewGuid().ToString("N") };
        }

        public AuthenticationResult AcquireToken(string resource, string clientId, Uri redirectUri, PromptBehavior promptBehavior)
        {
            // ADAL uses promptBehavior to decide prompting; ignored here.
            return AcquireToken(resource, clientId, redirectUri);
        }
    }
}
