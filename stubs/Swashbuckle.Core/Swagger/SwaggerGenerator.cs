// Part of the classic Swashbuckle stand-in (stubs/Swashbuckle.Core): builds a Swagger 2.0 document (as JSON) from
// Web API's ApiExplorer, with summaries from XML doc files when given.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Web.Http;
using System.Web.Http.Controllers;
using System.Web.Http.Description;
using System.Xml.Linq;
using Newtonsoft.Json.Linq;

namespace Swashbuckle.Swagger
{
    public class SwaggerGenerator
    {
        private readonly IApiExplorer _apiExplorer;
        private readonly Dictionary<string, XElement> _xmlMembers = new Dictionary<string, XElement>();
        private readonly JObject _definitions = new JObject();

        public SwaggerGenerator(IApiExplorer apiExplorer, IEnumerable<string> xmlCommentsPaths)
        {
            _apiExplorer = apiExplorer;
            foreach (var path in xmlCommentsPaths ?? Enumerable.Empty<string>())
            {
                if (!File.Exists(path)) continue;
                foreach (var member in XDocument.Load(path).Descendants("member"))
                {
                    var name = (string)member.Attribute("name");
                    if (name != null) _xmlMembers[name] = member;
                }
            }
        }

        /// <param name="host">host[:port] the API is reached at</param>
        /// <param name="basePath">the virtual path root, e.g. "/"</param>
        public JObject GetSwagger(string version, string title, string host, string basePath, string scheme)
        {
            var paths = new JObject();
            var descriptions = _apiExplorer.ApiDescriptions
                .Where(d => d.ActionDescriptor != null)
                .OrderBy(d => d.RelativePath, StringComparer.OrdinalIgnoreCase)
                .ThenBy(d => d.HttpMethod.Method);
            foreach (var description in descriptions)
            {
                var path = "/" + description.RelativePath.Split('?')[0];
                var pathItem = paths[path] as JObject;
                if (pathItem == null)
                {
                    pathItem = new JObject();
                    paths[path] = pathItem;
                }
                var method = description.HttpMethod.Method.ToLowerInvariant();
                if (pathItem[method] == null)
                {
                    pathItem[method] = CreateOperation(description, path);
                }
            }

            var doc = new JObject
            {
                ["swagger"] = "2.0",
                ["info"] = new JObject { ["version"] = version, ["title"] = title ?? version },
                ["host"] = host,
                ["basePath"] = string.IsNullOrEmpty(basePath) ? "/" : basePath,
                ["schemes"] = new JArray(scheme),
                ["paths"] = paths,
            };
            if (_definitions.Count > 0) doc["definitions"] = _definitions;
            return doc;
        }

        private JObject CreateOperation(ApiDescription description, string path)
        {
            var action = description.ActionDescriptor;
            var controller = action.ControllerDescriptor;
            var method = (action as ReflectedHttpActionDescriptor)?.MethodInfo;
            var member = method != null ? FindMember(GetMethodDocId(method)) : null;

            var operation = new JObject
            {
                ["tags"] = new JArray(controller.ControllerName),
                ["operationId"] = controller.ControllerName + "_" + action.ActionName,
            };
            var summary = member?.Element("summary")?.Value.Trim() ?? description.Documentation;
            if (!string.IsNullOrEmpty(summary)) operation["summary"] = summary;
            operation["consumes"] = new JArray(description.SupportedRequestBodyFormatters
                .SelectMany(f => f.SupportedMediaTypes).Select(m => m.MediaType).Distinct());
            operation["produces"] = new JArray(description.SupportedResponseFormatters
                .SelectMany(f => f.SupportedMediaTypes).Select(m => m.MediaType).Distinct());

            var parameters = new JArray();
            foreach (var parameter in description.ParameterDescriptions)
            {
                var type = parameter.ParameterDescriptor?.ParameterType;
                if (type == null) continue;
                var name = parameter.Name;
                var p = new JObject { ["name"] = name };
                var inPath = path.IndexOf("{" + name + "}", StringComparison.OrdinalIgnoreCase) >= 0;
                if (parameter.Source == ApiParameterSource.FromBody)
                {
                    p["in"] = "body";
                    p["required"] = true;
                    p["schema"] = CreateSchema(type);
                }
                else
                {
                    p["in"] = inPath ? "path" : "query";
                    p["required"] = inPath || !parameter.ParameterDescriptor.IsOptional;
                    foreach (var prop in CreateSchema(type).Properties()) p[prop.Name] = prop.Value;
                }
                var doc = member?.Elements("param").FirstOrDefault(e => (string)e.Attribute("name") == name)?.Value.Trim()
                    ?? parameter.Documentation;
                if (!string.IsNullOrEmpty(doc)) p["description"] = doc;
                parameters.Add(p);
            }
            if (parameters.Count > 0) operation["parameters"] = parameters;

            var ok = new JObject { ["description"] = "OK" };
            var responseType = description.ResponseDescription?.ResponseType ?? description.ResponseDescription?.DeclaredType;
            if (responseType != null && responseType != typeof(void)
                && !typeof(IHttpActionResult).IsAssignableFrom(responseType)
                && !typeof(System.Net.Http.HttpResponseMessage).IsAssignableFrom(responseType))
            {
                ok["schema"] = CreateSchema(responseType);
            }
            operation["responses"] = new JObject { ["200"] = ok };
            return operation;
        }

        /// <summary>The JSON schema of a type; complex types go to "definitions" and are referenced.</summary>
        public JObject CreateSchema(Type type)
        {
            var underlying = Nullable.GetUnderlyingType(type);
            if (underlying != null) type = underlying;

            if (type == typeof(string) || type == typeof(char) || type == typeof(Guid) || type == typeof(TimeSpan) || type == typeof(Uri))
                return new JObject { ["type"] = "string" };
            if (type == typeof(bool)) return new JObject { ["type"] = "boolean" };
            if (type == typeof(byte) || type == typeof(sbyte) || type == typeof(short) || type == typeof(ushort) || type == typeof(int) || type == typeof(uint))
                return new JObject { ["type"] = "integer", ["format"] = "int32" };
            if (type == typeof(long) || type == typeof(ulong)) return new JObject { ["type"] = "integer", ["format"] = "int64" };
            if (type == typeof(float)) return new JObject { ["type"] = "number", ["format"] = "float" };
            if (type == typeof(double)) return new JObject { ["type"] = "number", ["format"] = "double" };
            if (type == typeof(decimal)) return new JObject { ["type"] = "number", ["format"] = "double" };
            if (type == typeof(DateTime) || type == typeof(DateTimeOffset)) return new JObject { ["type"] = "string", ["format"] = "date-time" };
            if (type == typeof(byte[])) return new JObject { ["type"] = "string", ["format"] = "byte" };
            if (type.IsEnum) return new JObject { ["type"] = "string", ["enum"] = new JArray(Enum.GetNames(type)) };
            if (type == typeof(object) || typeof(JToken).IsAssignableFrom(type)) return new JObject { ["type"] = "object" };

            var dictionary = type.GetInterfaces().Concat(new[] { type })
                .FirstOrDefault(i => i.IsGenericType && i.GetGenericTypeDefinition() == typeof(IDictionary<,>));
            if (dictionary != null)
                return new JObject { ["type"] = "object", ["additionalProperties"] = CreateSchema(dictionary.GetGenericArguments()[1]) };
            if (typeof(IDictionary).IsAssignableFrom(type)) return new JObject { ["type"] = "object" };

            if (type.IsArray) return new JObject { ["type"] = "array", ["items"] = CreateSchema(type.GetElementType()) };
            var enumerable = type.GetInterfaces().Concat(new[] { type })
                .FirstOrDefault(i => i.IsGenericType && i.GetGenericTypeDefinition() == typeof(IEnumerable<>));
            if (enumerable != null) return new JObject { ["type"] = "array", ["items"] = CreateSchema(enumerable.GetGenericArguments()[0]) };
            if (typeof(IEnumerable).IsAssignableFrom(type)) return new JObject { ["type"] = "array", ["items"] = new JObject { ["type"] = "object" } };

            var name = GetDefinitionName(type);
            if (_definitions[name] == null)
            {
                var properties = new JObject();
                var definition = new JObject { ["type"] = "object", ["properties"] = properties };
                // Registered before the properties so that a type refering to itself ends.
                _definitions[name] = definition;
                foreach (var property in type.GetProperties(BindingFlags.Public | BindingFlags.Instance)
                    .Where(pi => pi.GetIndexParameters().Length == 0 && pi.GetGetMethod() != null))
                {
                    var schema = CreateSchema(property.PropertyType);
                    var doc = FindMember("P:" + GetXmlTypeName(property.DeclaringType) + "." + property.Name)?.Element("summary")?.Value.Trim();
                    if (!string.IsNullOrEmpty(doc) && schema["$ref"] == null) schema["description"] = doc;
                    properties[property.Name] = schema;
                }
                var typeDoc = FindMember("T:" + GetXmlTypeName(type))?.Element("summary")?.Value.Trim();
                if (!string.IsNullOrEmpty(typeDoc)) definition["description"] = typeDoc;
            }
            return new JObject { ["$ref"] = "#/definitions/" + name };
        }

        private static string GetDefinitionName(Type type)
        {
            if (!type.IsGenericType) return type.Name;
            var name = type.Name.Substring(0, type.Name.IndexOf('`'));
            return name + "[" + string.Join(",", type.GetGenericArguments().Select(GetDefinitionName)) + "]";
        }

        private XElement FindMember(string docId)
        {
            return _xmlMembers.TryGetValue(docId, out var member) ? member : null;
        }

        private static string GetMethodDocId(MethodInfo method)
        {
            var id = "M:" + GetXmlTypeName(method.DeclaringType) + "." + method.Name;
            var parameters = method.GetParameters();
            if (parameters.Length > 0)
            {
                id += "(" + string.Join(",", parameters.Select(p => GetXmlTypeName(p.ParameterType))) + ")";
            }
            return id;
        }

        private static string GetXmlTypeName(Type type)
        {
            if (type.IsByRef) return GetXmlTypeName(type.GetElementType()) + "@";
            if (type.IsArray) return GetXmlTypeName(type.GetElementType()) + "[]";
            if (type.IsGenericType && !type.IsGenericTypeDefinition)
            {
                var definition = type.GetGenericTypeDefinition();
                var baseName = (definition.FullName ?? definition.Name).Replace('+', '.');
                baseName = baseName.Substring(0, baseName.IndexOf('`'));
                return baseName + "{" + string.Join(",", type.GetGenericArguments().Select(GetXmlTypeName)) + "}";
            }
            return (type.FullName ?? type.Name).Replace('+', '.');
        }
    }
}
