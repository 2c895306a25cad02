/*
 * Serves an HTTP endpoint that answers each request by running the public, parameterless instance
 * method named by the "action" value, and writes hand-built JSON text back as plain text with
 * caching turned off. ProcessRequest first copies the context's request, response, session and
 * server objects into fields, and each action reads them from there. Login checks credentials
 * against two app-setting pairs and sets a userInfo cookie; Logout expires that cookie and ends
 * the session. Add appends to a static user list shared by all requests under a lock, which List
 * merges after its fixed entries and then pages. The remaining actions create, probe and delete
 * folders and files under ~/Upload.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Web;
using System.Text;
using System.Reflection;
using System.IO;

namespace EasyUIDemo
{
    /// <summary>
    /// IRequiresSessionState makes ASP.NET supply context.Session, which Logout needs in order to
    /// call Abandon.
    /// </summary>
    public class UserHandler : IHttpHandler, System.Web.SessionState.IRequiresSessionState
    {
        /// <summary>
        /// Per-request copies of the context objects, set at the start of ProcessRequest; because
        /// IsReusable is false, each handler instance serves one request, so these fields are never
        /// shared between requests.
        /// </summary>
        HttpRequest Request;
        HttpResponse Response;
        System.Web.SessionState.HttpSessionState Session;
        HttpServerUtility Server;
        /// <summary>
        /// Holds the cookie that Login builds; only Login writes it.
        /// </summary>
        HttpCookie myCookie;
        /// <summary>
        /// Static, so users added by Add persist across requests and handler instances for the life
        /// of the application domain; every access is wrapped in lock(addedUsers) because requests
        /// run concurrently.
        /// </summary>
        static List<User> addedUsers = new List<User>();
        public void ProcessRequest(HttpContext context)
        {
            // Buffers the output and marks it as already expired with no-cache headers, so
            // browsers and proxies refetch each action result instead of reusing an earlier reply.
            context.Response.Buffer = true;
            context.Response.ExpiresAbsolute = DateTime.Now.AddDays(-1);
            context.Response.AddHeader("pragma", "no-cache");
            context.Response.AddHeader("cache-control", "");
            context.Response.CacheControl = "no-cache";
            context.Response.ContentType = "text/plain";


            Request = context.Request;
            Response = context.Response;
            Session = context.Session;
            Server = context.Server;
            // The Request indexer searches the query string, form, cookies and server variables;
            // if "action" is absent it returns null, and ToString throws before any dispatch
            // happens.
            string action = Request["action"].ToString();
            // 这里其实用了反射机制，调用相应的方法
            MethodInfo method = this.GetType().GetMethod(action,
                BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly);
            // Only public instance methods declared on this class with no parameters can run.
            // IsSpecialName rejects property accessors such as get_IsReusable, and ProcessRequest
            // fails the parameter check. The lookup is case-sensitive, so action=login also gets a
            // 404.
            if (method == null || method.IsSpecialName || method.GetParameters().Length != 0)
            {
                throw new HttpException(404, "Unknown action.");
            }
            // Any exception thrown by the action reaches the caller wrapped in a
            // TargetInvocationException.
            method.Invoke(this, null);
        }
        /// <summary>
        /// Writes {"LoginType":[{"TypeId":"N"}]}, where N is 1 or 2 for a match with the first or
        /// second configured username/password pair and 0 otherwise.
        /// </summary>
        public void Login()
        {
            string txtUserName = Request["username"].ToString();
            string txtpwd = Request["password"].ToString();
            StringBuilder str = new StringBuilder();
            string strTemp = string.Empty;
            str.Append("{\"LoginType\":[");
           // Comparison is ordinal and case-sensitive. The first pair is tried before the second,
           // so if both pairs hold the same values the result is 1. A missing app setting makes
           // ToString throw.
           if( txtUserName == ConfigurationManager.AppSettings["username1"].ToString() && txtpwd == ConfigurationManager.AppSettings["password1"].ToString())
           {
               strTemp = "{\"TypeId\":\"" + 1 + "\"},";
               // The cookie is HttpOnly, so page scripts can't read it, and it lasts a year; it
               // stores only the username, under the subkey "username".
               myCookie = new HttpCookie("userInfo");
               myCookie["username"] = txtUserName;
               myCookie.HttpOnly = true;
               myCookie.Expires = DateTime.Now.AddYears(1);
               Response.Cookies.Add(myCookie);
           }
           else if (txtUserName == ConfigurationManager.AppSettings["username2"].ToString() && txtpwd == ConfigurationManager.AppSettings["password2"].ToString())
           {
               strTemp = "{\"TypeId\":\"" + 2 + "\"},";
               myCookie = new HttpCookie("userInfo");
               myCookie["username"] = txtUserName;
               myCookie.HttpOnly = true;
               myCookie.Expires = DateTime.Now.AddYears(1);
               Response.Cookies.Add(myCookie);
           }
           else
           {
               strTemp = "{\"TypeId\":\"" + 0 + "\"},";
           }


            str.Append(strTemp);
            // Removes the trailing comma that every strTemp carries, so '[{"TypeId":"1"},' becomes
            // '[{"TypeId":"1"}' before the closing ']}' is added.
            str = str.Remove(str.Length - 1, 1);
            str.Append("]}");
            Response.Write(str);
        }
        /// <summary>
        /// Appends the posted pair to the shared list without checking for duplicates or empty
        /// values, and always replies with TypeId 1. Entries exist only in memory, so they
        /// disappear when the application restarts.
        /// </summary>
        public void Add()
        {
            string txtUserName = Request["username"].ToString();
            string txtpwd = Request["password"].ToString();
            StringBuilder str = new StringBuilder();
            string strTemp = string.Empty;
            str.Append("{\"LoginType\":[");
            lock (addedUsers)
            {
                addedUsers.Add(new User { UserName = txtUserName, Password = txtpwd });
            }
            // Unlike Login, this string has no trailing comma, so nothing has to be trimmed.
            strTemp = "{\"TypeId\":\"" + 1 + "\"}";
            str.Append(strTemp);
            str.Append("]}");
            Response.Write(str);
        }

        public void Logout()
        {
            /*
             * 我们执行退出操作也就是 这里是清空Cookie里面的内容了
             * */
            if (Request.Cookies["userInfo"] != null)
            {
                // A cookie can't be removed from the server side directly, so a new empty userInfo
                // cookie dated yesterday replaces it and the browser discards it.
                HttpCookie cookie = new HttpCookie("userInfo");
                cookie.Expires = DateTime.Now.AddDays(-1);
                Response.Cookies.Add(cookie);
                // The session is abandoned only when the cookie was present; otherwise nothing
                // happens and the response body is empty.
                Session.Abandon();
            }

        }
        /// <summary>
        /// Builds {"total":N,"rows":[...]}, where total counts every user and rows holds only the
        /// requested page.
        /// </summary>
        public void List()
        {
            List<User> list = new List<User>();
            // Convert.ToInt32 returns 0 for a missing value but throws on non-numeric text, so a
            // bad rows or page value fails here, before the TryParse calls below.
            int rows = Convert.ToInt32(Request["rows"]);
            int page = Convert.ToInt32(Request["page"]);
            // Seventy-two fixed entries, made of eighteen repeats of the same four name/password
            // pairs, come before any users added through Add.
            list.Add(new User { UserName = "ralletec", Password = "123" });
            list.Add(new User { UserName = "ralletec1", Password = "1234" });
            list.Add(new User { UserName = "ralletec2", Password = "1235" });
            list.Add(new User { UserName = "ralletec3", Password = "1236" });
            list.Add(new User { UserName = "ralletec", Password = "123" });
            list.Add(new User { UserName = "ralletec1", Password = "1234" });
            list.Add(new User { UserName = "ralletec2", Password = "1235" });
            list.Add(new User { UserName = "ralletec3", Password = "1236" });
            list.Add(new User { UserName = "ralletec", Password = "123" });
            list.Add(new User { UserName = "ralletec1", Password = "1234" });
            list.Add(new User { UserName = "ralletec2", Password = "1235" });
            list.Add(new User { UserName = "ralletec3", Password = "1236" });
            list.Add(new User { UserName = "ralletec", Password = "123" });
            list.Add(new User { UserName = "ralletec1", Password = "1234" });
            list.Add(new User { UserName = "ralletec2", Password = "1235" });
            list.Add(new User { UserName = "ralletec3", Password = "1236" });
            list.Add(new User { UserName = "ralletec", Password = "123" });
            list.Add(new User { UserName = "ralletec1", Password = "1234" });
            list.Add(new User { UserName = "ralletec2", Password = "1235" });
            list.Add(new User { UserName = "ralletec3", Password = "1236" });
            list.Add(new User { UserName = "ralletec", Password = "123" });
            list.Add(new User { UserName = "ralletec1", Password = "1234" });
            list.Add(new User { UserName = "ralletec2", Password = "1235" });
            list.Add(new User { UserName = "ralletec3", Password = "1236" });
            list.Add(new User { UserName = "ralletec", Password = "123" });
            list.Add(new User { UserName = "ralletec1", Password = "1234" });
            list.Add(new User { UserName = "ralletec2", Password = "1235" });
            list.Add(new User { UserName = "ralletec3", Password = "1236" });
            list.Add(new User { UserName = "ralletec", Password = "123" });
            list.Add(new User { UserName = "ralletec1", Password = "1234" });
            list.Add(new User { UserName = "ralletec2", Password = "1235" });
            list.Add(new User { UserName = "ralletec3", Password = "1236" });
            list.Add(new User { UserName = "ralletec", Password = "123" });
            list.Add(new User { UserName = "ralletec1", Password = "1234" });
            list.Add(new User { UserName = "ralletec2", Password = "1235" });
            list.Add(new User { UserName = "ralletec3", Password = "1236" });
            list.Add(new User { UserName = "ralletec", Password = "123" });
            list.Add(new User { UserName = "ralletec1", Password = "1234" });
            list.Add(new User { UserName = "ralletec2", Password = "1235" });
            list.Add(new User { UserName = "ralletec3", Password = "1236" });
            list.Add(new User { UserName = "ralletec", Password = "123" });
            list.Add(new User { UserName = "ralletec1", Password = "1234" });
            list.Add(new User { UserName = "ralletec2", Password = "1235" });
            list.Add(new User { UserName = "ralletec3", Password = "1236" });
            list.Add(new User { UserName = "ralletec", Password = "123" });
            list.Add(new User { UserName = "ralletec1", Password = "1234" });
            list.Add(new User { UserName = "ralletec2", Password = "1235" });
            list.Add(new User { UserName = "ralletec3", Password = "1236" });
            list.Add(new User { UserName = "ralletec", Password = "123" });
            list.Add(new User { UserName = "ralletec1", Password = "1234" });
            list.Add(new User { UserName = "ralletec2", Password = "1235" });
            list.Add(new User { UserName = "ralletec3", Password = "1236" });
            list.Add(new User { UserName = "ralletec", Password = "123" });
            list.Add(new User { UserName = "ralletec1", Password = "1234" });
            list.Add(new User { UserName = "ralletec2", Password = "1235" });
            list.Add(new User { UserName = "ralletec3", Password = "1236" });
            list.Add(new User { UserName = "ralletec", Password = "123" });
            list.Add(new User { UserName = "ralletec1", Password = "1234" });
            list.Add(new User { UserName = "ralletec2", Password = "1235" });
            list.Add(new User { UserName = "ralletec3", Password = "1236" });
            list.Add(new User { UserName = "ralletec", Password = "123" });
            list.Add(new User { UserName = "ralletec1", Password = "1234" });
            list.Add(new User { UserName = "ralletec2", Password = "1235" });
            list.Add(new User { UserName = "ralletec3", Password = "1236" });
            list.Add(new User { UserName = "ralletec", Password = "123" });
            list.Add(new User { UserName = "ralletec1", Password = "1234" });
            list.Add(new User { UserName = "ralletec2", Password = "1235" });
            list.Add(new User { UserName = "ralletec3", Password = "1236" });
            list.Add(new User { UserName = "ralletec", Password = "123" });
            list.Add(new User { UserName = "ralletec1", Password = "1234" });
            list.Add(new User { UserName = "ralletec2", Password = "1235" });
            list.Add(new User { UserName = "ralletec3", Password = "1236" });
            lock (addedUsers)
            {
                // Copying inside the lock keeps a concurrent Add from changing the list while
                // AddRange enumerates it; after that, the local copy is read without locking.
                list.AddRange(addedUsers);
            }

            // Page and rows default to 1 and 10 when they are absent from the request.
            int number = 1; //indexpage
            if (Request["page"] != null)
            {
                Int32.TryParse(Request["page"], out number);
            }
            // 这就是一个字符串转换成为数字的函数TryParse

            int list_number = 10;  //number list
            if (Request["rows"] != null)
            {
                Int32.TryParse(Request["rows"], out list_number);
            }
            string caseTemp = "";

            caseTemp += "{\"total\":" + list.Count + ",\"rows\":[";

            /*
             * 我们知道控制数据返回10条就是从数据内存中一定位置开始，然后获取10条
             * 
             * */
            int m = (number - 1) * list_number;
            // Math.Min shortens the last page. A page beyond the end makes m >= end, so rows is
            // empty. Page 0 gives m = -10 and end = 0, and list[-10] throws.
            int end = Math.Min(number * list_number, list.Count);


            for (; m < end; m++)
            {
                caseTemp += "{";
                caseTemp += string.Format("\"UserName\": \"{0}\", \"Password\": \"{1}\"",
                    list[m].UserName, list[m].Password);
                caseTemp += "},";
            }
            // Drops the comma after the last row. On an empty page the text ends in '[', nothing
            // is trimmed, and the output is "rows":[].
            caseTemp = caseTemp.TrimEnd(',');
            caseTemp += "]}";
            Response.Write(caseTemp);
        }
        /// <summary>
        /// Deletes the folder named by Name under ~/Upload together with everything inside it; a
        /// missing folder is ignored, and no response body is written either way.
        /// </summary>
        public void DeleteFile()
        {
            string strName = Request["Name"].ToString();
            string strPath = Server.MapPath("~/Upload/" + strName);
            if (Directory.Exists(strPath))
            {
                Directory.Delete(strPath, true);
            }
        }
        /// <summary>
        /// Turns the comma-separated FileType app setting into an array, so "a,b" gives
        /// [{"FileType":"a"},{"FileType":"b"}].
        /// </summary>
        public void GetFileType()
        {
            StringBuilder str = new StringBuilder();
            str.Append("[");
            foreach (string strType in ConfigurationManager.AppSettings["FileType"].Split(','))
            {
                str.Append("{\"FileType\":\"" + strType + "\"},");
            }
            // Split always returns at least one piece, so a trailing comma is always there to
            // remove; an empty setting yields [{"FileType":""}].
            str = str.Remove(str.Length - 1, 1);
            str.Append("]");
            Response.Write(str);
        }
        /// <summary>
        /// Saves the first posted file as ~/Upload/Name/FileType/FileName. The stored name comes
        /// from the FileName field, not from the uploaded file's own name.
        /// </summary>
        public void UploadFile()
        {
            string strName = Request["Name"].ToString();
            string FileType = Request["FileType"].ToString();
            string FileName = Request["FileName"].ToString();
            HttpPostedFile uploSubDoc = Request.Files[0];

            // The file must be between 1 and 19,999,999 bytes and carry a client file name;
            // otherwise the request ends with nothing saved and no reply.
            if ((uploSubDoc.ContentLength > 0)
                && (uploSubDoc.ContentLength < 20000000)
                && !(string.IsNullOrEmpty(uploSubDoc.FileName)))
            {
                // Path.GetFileName keeps only the last segment of the supplied name and drops any
                // directory part.
                string strFileName = Path.GetFileName(FileName);
                string strPath = Server.MapPath("~/Upload/" + strName + "/" + FileType);
                // CreateDirectory creates every missing folder level and does nothing if the
                // folder already exists.
                Directory.CreateDirectory(strPath);
                uploSubDoc.SaveAs(Path.Combine(strPath, strFileName));
            }
        }
        /// <summary>
        /// Replies {"IsExist":[{"TypeId":"1"}]} when a folder named SubName exists under ~/Upload
        /// and TypeId 0 otherwise; a file with that name also gives 0, since Directory.Exists
        /// checks only folders.
        /// </summary>
        public void IsSubNameExist()
        {
            string strName = Request["SubName"].ToString();
            StringBuilder str = new StringBuilder();
            str.Append("{\"IsExist\":[{\"TypeId\":\"" + (Directory.Exists(Server.MapPath("~/Upload/" + strName)) ? 1 : 0) + "\"}");
            str.Append("]}");
            Response.Write(str);
        }
        /// <summary>
        /// False makes ASP.NET create a new handler for every request, which the per-request fields
        /// above rely on.
        /// </summary>
        public bool IsReusable
        {
            get
            {
                return false;
            }
        }
    }
    /// <summary>
    /// Holds one name/password pair; Add stores instances in the shared list, and List writes both
    /// properties into its rows.
    /// </summary>
    public class User
    {
        public string UserName { get; set; }
        public string Password { get; set; }

    }
}
