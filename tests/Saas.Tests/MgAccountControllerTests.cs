/*
 * Integration tests that drive the MgAccount API over HTTP through WebApplicationFactory against a
 * temporary SQLite file. One host and one database are shared by every test, so each test uses its
 * own access codes and rows to stay independent of the others.
 */
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Json;
using System.IdentityModel.Tokens.Jwt;
using System.Text.Json;
using System.Threading.Tasks;
using Dapper;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.Data.Sqlite;
using Xunit;

namespace Mirero.Saas.Tests
{
    public class MgAccountControllerTests
    {
        /// <summary>
        /// GetTempFileName creates the file, and the host runs schema.sql into it when it starts.
        /// </summary>
        private static readonly string Db = "Data Source=" + Path.GetTempFileName();
        private static readonly object Admin = new { tenancyName = "默认租户", userNameOrEmailOrPhone = "admin", password = "123qwe" };
        private static readonly HttpClient Client = new WebApplicationFactory<Program>().WithWebHostBuilder(b => b.UseSetting("ConnectionStrings:Default", Db)).CreateClient();

        [Fact]
        public async Task Authenticate_ChecksThePassword()
        {
            Assert.Equal("admin", Claim(await PostAsync("Authenticate", Admin), "UserName"));
            // A wrong password for an existing user yields the bad-credentials message.
            Assert.Equal("登录失败,用户名或密码错误", (await PostAsync("Authenticate", new { tenancyName = "Default", userNameOrEmailOrPhone = "admin", password = "x" })).GetProperty("message").GetString());
        }

        [Fact]
        public async Task ExternalAuthenticate_SignsUpThenLogsInTheSameUser()
        {
            var model = new { serviceAccessCode = "carol", serviceKey = "Weixin", tenancyName = "Default" };
            var userId = (await PostAsync("ExternalAuthenticate", model)).GetProperty("userId").GetInt64();
            // The first call signs the WeChat user up, and the second must find the same binding
            // and return the same user id.
            Assert.Equal(userId, (await PostAsync("ExternalAuthenticate", model)).GetProperty("userId").GetInt64());
        }

        [Fact]
        public async Task SwitchingAccounts_OnlyToAnAccountOfTheSamePerson()
        {
            // Adds a second, active tenant so the same WeChat person can hold an account in each
            // tenant.
            new SqliteConnection(Db).Execute("INSERT INTO Tenants VALUES (2, 'Other', '其他', 1)");
            var own = await PostAsync("ExternalAuthenticate", new { serviceAccessCode = "dave", serviceKey = "Weixin", tenancyName = "Default" });
            var other = new { tenantId = 2, userId = (await PostAsync("ExternalAuthenticate", new { serviceAccessCode = "dave", serviceKey = "Weixin", tenancyName = "Other" })).GetProperty("userId").GetInt64() };

            // With the Default account's token, switching to the Other account succeeds, and the
            // new token's sub claim is that account's id.
            Assert.Equal(other.userId.ToString(), Claim(await PostAsync("SwitchingAccounts", other, own), "sub"));
            // Admin shares no login with that account, so the switch returns an error.
            Assert.True((await PostAsync("SwitchingAccounts", other, await PostAsync("Authenticate", Admin))).TryGetProperty("message", out _));
        }

        [Fact]
        public async Task WxTicketLogin_LogsInAndMarksTheTicket()
        {
            var db = new SqliteConnection(Db);
            var ticket = new { ticket = "T1", tenantId = 1, userId = 1 };
            db.Execute("INSERT INTO WeixinTicketDatas VALUES (7, 'T1', 'v1', 'NoLogin')");
            // Before any login is bound to the user, the ticket login fails with the
            // unbound-account message.
            Assert.Equal("登录失败,账户未绑定:管理员", (await PostAsync("WxTicketLogin", ticket)).GetProperty("message").GetString());
            db.Execute("INSERT INTO UserLogins VALUES (7, 1, 1, 'Weixin', '1_1_v1')");
            // After a Weixin login is bound to user 1, the same ticket logs in as admin.
            Assert.Equal("admin", Claim(await PostAsync("WxTicketLogin", ticket), "UserName"));
            // The same ticket then fails a third time with the invalid-code message.
            Assert.Equal("二维码无效", (await PostAsync("WxTicketLogin", ticket)).GetProperty("message").GetString());
        }

        /// <summary>
        /// Posts JSON to an action, optionally with the bearer token from an earlier result, and
        /// unwraps the ABP response envelope: result on success, error otherwise.
        /// </summary>
        private static async Task<JsonElement> PostAsync(string action, object model, JsonElement? caller = null)
        {
            var request = new HttpRequestMessage(HttpMethod.Post, "/api/MgAccount/" + action) { Content = JsonContent.Create(model) };
            if (caller.HasValue)
                request.Headers.Add("Authorization", "Bearer " + caller.Value.GetProperty("accessToken").GetString());

            var response = await (await Client.SendAsync(request)).Content.ReadFromJsonAsync<JsonElement>();
            return response.GetProperty("success").GetBoolean() ? response.GetProperty("result") : response.GetProperty("error");
        }

        private static string Claim(JsonElement result, string type)
        {
            // ReadJwtToken parses the token without validating it, since only the claim value is
            // needed.
            return new JwtSecurityTokenHandler().ReadJwtToken(result.GetProperty("accessToken").GetString()).Claims.First(c => c.Type == type).Value;
        }
    }
}
