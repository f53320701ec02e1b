// Stand-in for the CMS host's assemblies, which can't be had: framework utilities (type
// resolution) and the URL-rewriter contracts of controls. Written from the callers.
using System;
using System.Reflection;

namespace Telerik.Utilities
{
    /// <summary>Resolves type names to types.</summary>
    public static class TypeResolutionService
    {
        /// <summary>
        /// Resolves a type name: an assembly-qualified name, a full name with a partial assembly
        /// name ("Namespace.Type, Assembly"), a full name found in an assembly loaded in the
        /// application domain, or the virtual path of a user control or page (which needs the
        /// ASP.NET host to compile it).
        /// </summary>
        /// <returns>The type; null when it can't be found and <paramref name="throwOnError"/> is false.</returns>
        public static Type ResolveType(string typeName, bool throwOnError)
        {
            if (string.IsNullOrEmpty(typeName))
            {
                if (throwOnError)
                {
                    throw new ArgumentNullException("typeName");
                }
                return null;
            }

            string name = typeName.Trim();
            Type result;
            if (name.StartsWith("~/", StringComparison.Ordinal) || name.StartsWith("/", StringComparison.Ordinal))
            {
                result = ResolveVirtualPath(name, throwOnError);
            }
            else
            {
                result = ResolveTypeName(name);
            }

            if (result == null && throwOnError)
            {
                throw new TypeLoadException(string.Format("The type '{0}' could not be resolved.", typeName));
            }
            return result;
        }

        private static Type ResolveTypeName(string name)
        {
            Type result = Type.GetType(name, false, false);
            if (result != null)
            {
                return result;
            }

            string fullName = name;
            int comma = name.IndexOf(',');
            if (comma >= 0)
            {
                fullName = name.Substring(0, comma).Trim();
                string assemblyName = name.Substring(comma + 1).Trim();
                try
                {
                    Assembly assembly = Assembly.Load(assemblyName);
                    result = assembly.GetType(fullName, false, false);
                    if (result != null)
                    {
                        return result;
                    }
                }
                catch (Exception e)
                {
                    if (!(e is System.IO.IOException) && !(e is BadImageFormatException) && !(e is ArgumentException))
                    {
                        throw;
                    }
                }
            }

            foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                result = assembly.GetType(fullName, false, false);
                if (result != null)
                {
                    return result;
                }
            }
            return null;
        }

        private static Type ResolveVirtualPath(string path, bool throwOnError)
        {
            if (!System.Web.Hosting.HostingEnvironment.IsHosted)
            {
                if (throwOnError)
                {
                    throw new NotSupportedException(string.Format("The virtual path '{0}' can be compiled only inside the ASP.NET host.", path));
                }
                return null;
            }
            return System.Web.Compilation.BuildManager.GetCompiledType(path);
        }
    }
}

namespace Telerik.Web
{
    /// <summary>A control that serves its own URLs through a URL rewriter service.</summary>
    public interface IUrlRewriterContainer
    {
        /// <summary>The control's URL rewriter service, or null.</summary>
        IUrlRewriterService GetUrlRewriterService();
    }

    /// <summary>A service that rewrites the URLs a control serves.</summary>
    public interface IUrlRewriterService
    {
    }

    /// <summary>Names the URL rewriter service of a control type.</summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = true)]
    public class UrlRewriterServiceAttribute : Attribute
    {
        private readonly string serviceType;

        /// <param name="serviceType">Name of the service type.</param>
        public UrlRewriterServiceAttribute(string serviceType)
        {
            this.serviceType = serviceType;
        }

        /// <summary>Name of the service type.</summary>
        public string ServiceType
        {
            get { return serviceType; }
        }
    }
}

namespace Telerik.Framework
{
    // The library imports this namespace; nothing in it is used.
    internal static class FrameworkNamespace
    {
    }
}

namespace Telerik.Framework.Resources
{
    // The library imports this namespace; nothing in it is used.
    internal static class FrameworkResourcesNamespace
    {
    }
}
