/*
 * Settings for issuing JWTs, filled once at startup: issuer, audience, HMAC signing credentials,
 * and the normal and remembered token lifetimes.
 */
using System;
using Microsoft.IdentityModel.Tokens;

namespace Mirero.Saas.Authentication.JwtBearer
{
    public class TokenAuthConfiguration
    {
        public string Issuer { get; set; }
        public string Audience { get; set; }
        public SigningCredentials SigningCredentials { get; set; }
        public TimeSpan Expiration { get; set; }
        public TimeSpan RememberExpiration { get; set; }
    }
}
