// Part of the System.Web.Http.SelfHost stand-in (stubs/), shared with the System.Web.Http.Owin stand-in (UseWebApi).
// Web API's DefaultHttpControllerTypeResolver checks every type of every loaded assembly. On .NET Framework a type
// that cannot load (here: a WPF field or base type, there is no WPF under Mono) already makes GetTypes() throw
// ReflectionTypeLoadException, which Web API skips; Mono hands such types out and throws TypeLoadException later
// from IsClass/IsAssignableFrom, turning every request into a 500. This resolver applies Web API's own rule and
// treats a type that cannot load as no controller, as .NET Framework does. Use takes the place of the default one.
using System;
using System.IO;
using System.Web.Http.Controllers;
using System.Web.Http.Dispatcher;

namespace System.Web.Http.SelfHost
{
    public class LoadableControllerTypeResolver : DefaultHttpControllerTypeResolver
    {
        public LoadableControllerTypeResolver() : base(IsControllerType)
        {
        }

        /// <summary>Puts this resolver in place of Web API's default one (a resolver set by the application stays).</summary>
        public static void Use(HttpConfiguration configuration)
        {
            if (configuration.Services.GetHttpControllerTypeResolver()?.GetType() == typeof(DefaultHttpControllerTypeResolver))
            {
                configuration.Services.Replace(typeof(IHttpControllerTypeResolver), new LoadableControllerTypeResolver());
            }
        }

        static bool IsControllerType(Type type)
        {
            try
            {
                return type != null && type.IsClass && type.IsVisible && !type.IsAbstract
                    && typeof(IHttpController).IsAssignableFrom(type)
                    && type.Name.EndsWith(DefaultHttpControllerSelector.ControllerSuffix, StringComparison.OrdinalIgnoreCase);
            }
            catch (TypeLoadException)
            {
                return false;
            }
            catch (FileNotFoundException)
            {
                return false;
            }
            catch (FileLoadException)
            {
                return false;
            }
        }
    }
}
