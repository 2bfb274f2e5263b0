/*
 * Configures and starts the web host with JWT bearer authentication, controllers, and the ABP
 * module on a Castle Windsor container. It then runs schema.sql against the database before
 * serving requests.
 */
using System;
using System.IO;
using System.Text;
using Abp.AspNetCore;
using Abp.AspNetCore.Dependency;
using Abp.Dependency;
using Dapper;
using Microsoft.AspNetCore.Authentication.JwtBearer;
using Microsoft.AspNetCore.Builder;
using Microsoft.Data.Sqlite;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.IdentityModel.Tokens;
using Mirero.Saas;
using Mirero.Saas.Authentication.JwtBearer;

var builder = WebApplication.CreateBuilder(args);
var jwtBearer = builder.Configuration.GetSection("Authentication:JwtBearer");
// The same key signs tokens through TokenAuthConfiguration and validates them below, so issuing
// and checking agree.
var signingKey = new SymmetricSecurityKey(Encoding.UTF8.GetBytes(jwtBearer["SecurityKey"]));
builder.Services.AddSingleton(new TokenAuthConfiguration
{
    Issuer = jwtBearer["Issuer"],
    Audience = jwtBearer["Audience"],
    SigningCredentials = new SigningCredentials(signingKey, SecurityAlgorithms.HmacSha256),
    Expiration = TimeSpan.FromDays(1),
    RememberExpiration = TimeSpan.FromDays(30)
});
builder.Services.AddAuthentication(JwtBearerDefaults.AuthenticationScheme).AddJwtBearer(options =>
    options.TokenValidationParameters = new TokenValidationParameters
    {
        IssuerSigningKey = signingKey,
        ValidIssuer = jwtBearer["Issuer"],
        ValidAudience = jwtBearer["Audience"]
    });
builder.Services.AddControllers();
builder.Host.UseCastleWindsor(IocManager.Instance.IocContainer);
builder.Services.AddAbpWithoutCreatingServiceProvider<SaasWebModule>();

var app = builder.Build();
using (var connection = new SqliteConnection(app.Configuration.GetConnectionString("Default")))
{
    // The whole script runs at each start, before the app accepts requests.
    connection.Execute(File.ReadAllText(Path.Combine(app.Environment.ContentRootPath, "schema.sql")));
}

app.UseAbp();
app.UseRouting();
// Authentication sits after routing and before the controller endpoints, so the endpoints see the
// validated user.
app.UseAuthentication();
app.MapControllers();
app.Run();
