// Stand-in for the OAuth 2 sign-in service the app names (the authorize page
// accounts.google.com/o/oauth2/auth, the token and user-info endpoints www.googleapis.com/oauth2/...;
// any host): the account signed in on the phone is the first of data/users.json, so the authorize
// page grants at once and redirects to the app's redirect URI with a code; a code gives an access
// token once, and the token gives its account's id and e-mail. A wrong code is 400, a wrong token 401.
using System.Collections.Concurrent;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace FinanceServer
{
    public static class Auth
    {
        public class User
        {
            public string Id { get; set; }
            public string Email { get; set; }
        }

        static readonly ConcurrentDictionary<string, User> codes = new(), tokens = new();

        public static void Map(WebApplication app)
        {
            var users = JsonSerializer.Deserialize<List<User>>(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "data", "users.json")),
                new JsonSerializerOptions(JsonSerializerDefaults.Web));
            app.MapGet("/{host}/o/oauth2/auth", (string client_id, string redirect_uri, string response_type) =>
            {
                if (string.IsNullOrEmpty(client_id) || string.IsNullOrEmpty(redirect_uri) || response_type != "code")
                    return Json(new JsonObject { ["error"] = "invalid_request" }, 400);
                var code = Guid.NewGuid().ToString("N");
                codes[code] = users[0];
                return Results.Redirect(redirect_uri + "?code=" + code);
            });
            app.MapPost("/{host}/oauth2/v4/token", async (HttpRequest req) =>
            {
                var form = await req.ReadFormAsync();
                if (form["grant_type"] != "authorization_code" || !codes.TryRemove(form["code"].ToString(), out var user))
                    return Json(new JsonObject { ["error"] = "invalid_grant" }, 400);
                var token = Guid.NewGuid().ToString("N");
                tokens[token] = user;
                return Json(new JsonObject { ["access_token"] = token, ["token_type"] = "Bearer", ["expires_in"] = 3600 }, 200);
            });
            app.MapGet("/{host}/oauth2/v2/userinfo", (HttpRequest req) =>
                tokens.TryGetValue(req.Headers.Authorization.ToString().Replace("Bearer ", ""), out var user)
                    ? Json(new JsonObject { ["id"] = user.Id, ["email"] = user.Email }, 200)
                    : Json(new JsonObject { ["error"] = "invalid_token" }, 401));
        }

        static IResult Json(JsonObject json, int status) => Results.Text(json.ToJsonString(), "application/json", statusCode: status);
    }
}
