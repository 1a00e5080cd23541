// Stub: stands in for the middleware of Microsoft.Owin.StaticFiles (Katana, not served for net48):
// default files (rewrites a folder request to its index file), directory browsing (an HTML listing)
// and static files, each on GET/HEAD below its RequestPath, reading from its IFileSystem.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using Microsoft.Owin.FileSystems;

namespace Microsoft.Owin.StaticFiles
{
    using AppFunc = Func<IDictionary<string, object>, Task>;

    internal static class OwinEnv
    {
        public static string Method(IDictionary<string, object> env) => (string)env["owin.RequestMethod"];

        public static string Path(IDictionary<string, object> env) => (string)env["owin.RequestPath"];

        public static bool IsGetOrHead(IDictionary<string, object> env)
        {
            var method = Method(env);
            return string.Equals(method, "GET", StringComparison.OrdinalIgnoreCase) || string.Equals(method, "HEAD", StringComparison.OrdinalIgnoreCase);
        }

        public static bool TryMatchPath(IDictionary<string, object> env, PathString requestPath, out PathString subpath)
        {
            return new PathString(Path(env)).StartsWithSegments(requestPath, out subpath);
        }

        public static IDictionary<string, string[]> ResponseHeaders(IDictionary<string, object> env) => (IDictionary<string, string[]>)env["owin.ResponseHeaders"];

        public static Stream ResponseBody(IDictionary<string, object> env) => (Stream)env["owin.ResponseBody"];

        public static Task Redirect(IDictionary<string, object> env, string location)
        {
            env["owin.ResponseStatusCode"] = 301;
            ResponseHeaders(env)["Location"] = new[] { location };
            return Task.FromResult(0);
        }

        public static string PathWithSlash(IDictionary<string, object> env)
        {
            var query = env.TryGetValue("owin.RequestQueryString", out var q) ? q as string : null;
            return (string)env["owin.RequestPathBase"] + Path(env) + "/" + (string.IsNullOrEmpty(query) ? "" : "?" + query);
        }
    }

    internal static class DefaultFilesMiddleware
    {
        static readonly string[] DefaultFileNames = { "default.htm", "default.html", "index.htm", "index.html" };

        public static Func<AppFunc, AppFunc> Create(DefaultFilesOptions options)
        {
            return next => env =>
            {
                if (OwinEnv.IsGetOrHead(env) && OwinEnv.TryMatchPath(env, options.RequestPath, out var subpath)
                    && options.FileSystem.TryGetDirectoryContents(subpath.Value, out var contents))
                {
                    var path = OwinEnv.Path(env);
                    if (!path.EndsWith("/", StringComparison.Ordinal))
                    {
                        return OwinEnv.Redirect(env, OwinEnv.PathWithSlash(env));
                    }
                    foreach (var name in DefaultFileNames)
                    {
                        if (contents.Any(t => !t.IsDirectory && string.Equals(t.Name, name, StringComparison.OrdinalIgnoreCase)))
                        {
                            env["owin.RequestPath"] = path + name;
                            break;
                        }
                    }
                }
                return next(env);
            };
        }
    }

    internal static class DirectoryBrowserMiddleware
    {
        public static Func<AppFunc, AppFunc> Create(DirectoryBrowserOptions options)
        {
            return next => env =>
            {
                if (OwinEnv.IsGetOrHead(env) && OwinEnv.TryMatchPath(env, options.RequestPath, out var subpath)
                    && options.FileSystem.TryGetDirectoryContents(subpath.Value, out var contents))
                {
                    var path = OwinEnv.Path(env);
                    if (!path.EndsWith("/", StringComparison.Ordinal))
                    {
                        return OwinEnv.Redirect(env, OwinEnv.PathWithSlash(env));
                    }
                    var body = Encoding.UTF8.GetBytes(Format((string)env["owin.RequestPathBase"] + path, contents));
                    var headers = OwinEnv.ResponseHeaders(env);
                    headers["Content-Type"] = new[] { "text/html; charset=utf-8" };
                    headers["Content-Length"] = new[] { body.Length.ToString() };
                    if (string.Equals(OwinEnv.Method(env), "HEAD", StringComparison.OrdinalIgnoreCase))
                    {
                        return Task.FromResult(0);
                    }
                    return OwinEnv.ResponseBody(env).WriteAsync(body, 0, body.Length);
                }
                return next(env);
            };
        }

        static string Format(string requestPath, IEnumerable<IFileInfo> contents)
        {
            var encodedPath = WebUtility.HtmlEncode(requestPath);
            var builder = new StringBuilder();
            builder.Append("<!DOCTYPE html>\n<html><head><meta charset=\"utf-8\" /><title>Index of ").Append(encodedPath).Append("</title></head>\n<body>\n");
            builder.Append("<h1>Index of ").Append(encodedPath).Append("</h1>\n<table>\n");
            builder.Append("<tr><th>Name</th><th>Size</th><th>Last Modified</th></tr>\n");
            foreach (var item in contents.Where(t => t.IsDirectory).OrderBy(t => t.Name))
            {
                builder.AppendFormat("<tr class=\"directory\"><td><a href=\"./{0}/\">{1}/</a></td><td></td><td>{2:yyyy-MM-dd HH:mm:ss}</td></tr>\n",
                    Uri.EscapeDataString(item.Name), WebUtility.HtmlEncode(item.Name), item.LastModified);
            }
            foreach (var item in contents.Where(t => !t.IsDirectory).OrderBy(t => t.Name))
            {
                builder.AppendFormat("<tr class=\"file\"><td><a href=\"./{0}\">{1}</a></td><td>{2}</td><td>{3:yyyy-MM-dd HH:mm:ss}</td></tr>\n",
                    Uri.EscapeDataString(item.Name), WebUtility.HtmlEncode(item.Name), item.Length, item.LastModified);
            }
            builder.Append("</table>\n</body></html>\n");
            return builder.ToString();
        }
    }

    internal static class StaticFileMiddleware
    {
        public static Func<AppFunc, AppFunc> Create(StaticFileOptions options)
        {
            return next => async env =>
            {
                if (OwinEnv.IsGetOrHead(env) && OwinEnv.TryMatchPath(env, options.RequestPath, out var subpath)
                    && options.FileSystem.TryGetFileInfo(subpath.Value, out var file) && !file.IsDirectory)
                {
                    var contentType = System.Web.MimeMapping.GetMimeMapping(file.Name);
                    if (contentType == "application/octet-stream" && !options.ServeUnknownFileTypes)
                    {
                        contentType = null;
                    }
                    if (contentType != null)
                    {
                        var headers = OwinEnv.ResponseHeaders(env);
                        headers["Content-Type"] = new[] { contentType };
                        headers["Content-Length"] = new[] { file.Length.ToString() };
                        headers["Last-Modified"] = new[] { file.LastModified.ToUniversalTime().ToString("r") };
                        if (!string.Equals(OwinEnv.Method(env), "HEAD", StringComparison.OrdinalIgnoreCase))
                        {
                            using (var stream = file.CreateReadStream())
                            {
                                await stream.CopyToAsync(OwinEnv.ResponseBody(env));
                            }
                        }
                        return;
                    }
                }
                await next(env);
            };
        }
    }
}
