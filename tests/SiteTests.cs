/*
 * End-to-end tests that launch the web site through run.sh, wait until its default page answers,
 * then drive UserHandler.ashx over plain HTTP and check the JSON, status codes and cookies it
 * returns. One Site fixture is shared by every test in SiteTests, so all of them hit the same
 * running server and the same stored data. Uploads use random-suffixed names so reruns never
 * collide, and the Add test reads the user total before adding instead of assuming a fixed count.
 */
using System.Diagnostics;
using System.Text.Json;
using Xunit;

namespace EasyUIDemo.Tests;

// Starts the site through ./run.sh, as a user does, and stops its whole process tree when the tests end.
public sealed class Site : IDisposable
{
    /// <summary>
    /// Cookies and redirects are off so each test sees the raw Set-Cookie headers and status codes,
    /// and no cookie carries over from one request to the next.
    /// </summary>
    public readonly HttpClient Http = new(new HttpClientHandler { UseCookies = false, AllowAutoRedirect = false })
    {
        BaseAddress = new Uri("http://127.0.0.1:8080/")
    };
    readonly Process run;

    public Site()
    {
        var root = AppContext.BaseDirectory;
        while (!File.Exists(Path.Combine(root, "run.sh"))) root = Path.GetDirectoryName(root)!;
        run = Process.Start(new ProcessStartInfo("bash", "run.sh") { WorkingDirectory = root })!;
        // Polls once a second for up to three minutes, stopping early if run.sh exits.
        for (var deadline = DateTime.Now.AddMinutes(3); DateTime.Now < deadline && !run.HasExited; Thread.Sleep(1000))
        {
            try
            {
                // While the server is still booting, a refused connection surfaces from .Result as
                // an AggregateException, which is swallowed so the loop retries.
                if (Http.GetAsync("_Default.aspx").Result.IsSuccessStatusCode) return;
            }
            catch (AggregateException) { }
        }
        // A throwing constructor yields no object for xUnit to dispose, so the process tree is
        // killed here before the timeout is raised.
        Dispose();
        throw new TimeoutException("The site did not start through run.sh.");
    }

    public HttpResponseMessage Post(params string[] form)
    {
        // Arguments are alternating names and values, e.g. ("action","List","page","2") becomes
        // action=List and page=2.
        var fields = form.Chunk(2).Select(f => KeyValuePair.Create(f[0], f[1]));
        return Http.PostAsync("UserHandler.ashx", new FormUrlEncodedContent(fields)).Result;
    }

    public JsonElement Json(params string[] form) =>
        JsonDocument.Parse(Post(form).Content.ReadAsStringAsync().Result).RootElement;

    public void Dispose()
    {
        // Kills the whole tree so that anything run.sh started also stops, not just bash.
        run.Kill(entireProcessTree: true);
        run.WaitForExit();
    }
}

public class SiteTests(Site site) : IClassFixture<Site>
{
    /// <summary>
    /// Reads TypeId from the first element of the named array, e.g. {"LoginType":[{"TypeId":"1"}]}
    /// gives "1".
    /// </summary>
    static string TypeId(JsonElement answer, string list = "LoginType") => answer.GetProperty(list)[0].GetProperty("TypeId").GetString()!;

    /// <summary>
    /// The third row pairs admin with guest's password, so it expects type "0" and no cookie.
    /// </summary>
    [Theory]
    [InlineData("admin", "admin123", "1")]
    [InlineData("guest", "guest123", "2")]
    [InlineData("admin", "guest123", "0")]
    public void Login_answers_the_account_type_and_sets_the_cookie_only_when_it_matches(string user, string password, string type)
    {
        var answer = site.Post("action", "Login", "username", user, "password", password);
        Assert.Equal(type, TypeId(JsonDocument.Parse(answer.Content.ReadAsStringAsync().Result).RootElement));
        // A missing header or a missing userInfo cookie becomes an empty string, which makes the
        // check below false.
        var cookie = answer.Headers.TryGetValues("Set-Cookie", out var c) ? c.FirstOrDefault(v => v.StartsWith("userInfo=")) ?? "" : "";
        Assert.Equal(type != "0", cookie.StartsWith($"userInfo=username={user};") && cookie.Contains("; HttpOnly", StringComparison.OrdinalIgnoreCase));
    }

    [Fact]
    public void List_pages_the_users_with_defaults_and_an_empty_page_past_the_end()
    {
        // Page 2 with 3 rows per page asks for the fourth to sixth users.
        var page = site.Json("action", "List", "page", "2", "rows", "3").GetProperty("rows");
        Assert.Equal(["ralletec3", "ralletec", "ralletec1"], page.EnumerateArray().Select(u => u.GetProperty("UserName").GetString()));
        var first = site.Json("action", "List").GetProperty("rows");
        Assert.Equal(10, first.GetArrayLength());
        Assert.Equal("ralletec", first[0].GetProperty("UserName").GetString());
        // A page far past the end must return an empty rows array rather than an error.
        Assert.Equal(0, site.Json("action", "List", "page", "1000").GetProperty("rows").GetArrayLength());
    }

    [Fact]
    public void Add_puts_each_user_after_the_listed_ones()
    {
        var total = site.Json("action", "List").GetProperty("total").GetInt32();
        Assert.Equal("1", TypeId(site.Json("action", "Add", "username", "ann", "password", "a1")));
        Assert.Equal("1", TypeId(site.Json("action", "Add", "username", "ben", "password", "b2")));
        // A rows value of 1000 fetches every user in one page, so TakeLast sees the two just
        // added.
        var list = site.Json("action", "List", "page", "1", "rows", "1000");
        Assert.Equal(total + 2, list.GetProperty("total").GetInt32());
        var rows = list.GetProperty("rows").EnumerateArray().TakeLast(2).Select(u => u.GetProperty("UserName").GetString() + "/" + u.GetProperty("Password").GetString());
        Assert.Equal(["ann/a1", "ben/b2"], rows);
    }

    [Fact]
    public void Logout_expires_the_cookie()
    {
        var request = new HttpRequestMessage(HttpMethod.Post, "UserHandler.ashx?action=Logout");
        request.Headers.Add("Cookie", "userInfo=username=admin");
        var answer = site.Http.SendAsync(request).Result;
        Assert.Equal(200, (int)answer.StatusCode);
        var cookie = answer.Headers.GetValues("Set-Cookie").Single(c => c.StartsWith("userInfo="));
        // Takes the text between "expires=" and the next semicolon and parses it as a date.
        var expires = DateTime.Parse(cookie.Split("expires=")[1].Split(';')[0]);
        Assert.True(expires < DateTime.Now);
    }

    /// <summary>
    /// Appends the first 8 hex digits of a new GUID.
    /// </summary>
    static string Unique(string name) => name + Guid.NewGuid().ToString("N")[..8];

    void Upload(string name, string type, string fileName, byte[] bytes)
    {
        var form = new MultipartFormDataContent
        {
            { new StringContent(name), "Name" }, { new StringContent(type), "FileType" },
            { new StringContent(fileName), "FileName" }, { new ByteArrayContent(bytes), "File", fileName }
        };
        // Only the status is checked here; whether anything was stored is checked through
        // IsSubNameExist.
        Assert.Equal(200, (int)site.Http.PostAsync("UserHandler.ashx?action=UploadFile", form).Result.StatusCode);
    }

    string IsExist(string name) => TypeId(site.Json("action", "IsSubNameExist", "SubName", name), "IsExist");

    [Fact]
    public void GetFileType_lists_the_configured_types()
    {
        var types = site.Json("action", "GetFileType").EnumerateArray().Select(t => t.GetProperty("FileType").GetString());
        Assert.Equal(["Word", "Excel", "PDF", "Image"], types);
    }

    [Fact]
    public void UploadFile_keeps_each_document_under_its_name_and_type()
    {
        var (first, second) = (Unique("plan"), Unique("scan"));
        // The first file holds 0, 255 and CR LF bytes, so the download comparison catches any text
        // conversion of binary data.
        byte[] one = [0, 1, 2, 255, 13, 10], two = "second document"u8.ToArray();
        Upload(first, "Word", "plan.doc", one);
        Upload(second, "Image", "scan.png", two);
        Assert.Equal(["1", "1"], [IsExist(first), IsExist(second)]);
        Assert.Equal(one, site.Http.GetByteArrayAsync($"Upload/{first}/Word/plan.doc").Result);
        Assert.Equal(two, site.Http.GetByteArrayAsync($"Upload/{second}/Image/scan.png").Result);
    }

    [Fact]
    public void UploadFile_saves_no_empty_file()
    {
        var name = Unique("empty");
        Upload(name, "PDF", "empty.pdf", []);
        // An empty upload still answers 200, but no document may be recorded under its name.
        Assert.Equal("0", IsExist(name));
    }

    [Fact]
    public void DeleteFile_removes_that_document_and_leaves_the_other()
    {
        var (gone, kept) = (Unique("gone"), Unique("kept"));
        Upload(gone, "PDF", "a.pdf", [1]);
        Upload(kept, "PDF", "b.pdf", [2]);
        site.Post("action", "DeleteFile", "Name", gone);
        Assert.Equal(["0", "1"], [IsExist(gone), IsExist(kept)]);
    }

    [Fact]
    public void An_unknown_action_is_not_found()
    {
        // ProcessRequest, the handler's own entry point, must not be reachable as an action.
        Assert.Equal(404, (int)site.Post("action", "ProcessRequest").StatusCode);
    }
}
