using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using AutoMapper;
using DryIoc;

namespace Dratanor.ConnectionManager.Common.Extensions
{
    /// <summary>
    /// Registers the AutoMapper profiles of an assembly: the container's single IMapper is built from the
    /// profiles of every assembly registered so far.
    /// </summary>
    public static class MappingRegistrationExtensions
    {
        private static readonly ConditionalWeakTable<IContainer, List<Assembly>> ProfileAssemblies = new ConditionalWeakTable<IContainer, List<Assembly>>();

        public static void RegisterMapping(this IContainer container, Assembly assembly)
        {
            var assemblies = ProfileAssemblies.GetOrCreateValue(container);
            lock (assemblies)
            {
                if (!assemblies.Contains(assembly))
                {
                    assemblies.Add(assembly);
                }
            }

            container.RegisterDelegate<IMapper>(
                _ => new MapperConfiguration(cfg =>
                {
                    // AutoMapper 10 fails on the generic Enumerable extension methods of .NET 7 and later; map no static methods.
                    cfg.ShouldMapMethod = method => !method.IsStatic;
                    cfg.AddMaps(assemblies.ToArray());
                }).CreateMapper(),
                Reuse.Singleton,
                ifAlreadyRegistered: IfAlreadyRegistered.Replace);
        }
    }
}
