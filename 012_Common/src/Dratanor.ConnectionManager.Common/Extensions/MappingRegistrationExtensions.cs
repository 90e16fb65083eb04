using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using AutoMapper;
using DryIoc;

namespace Dratanor.ConnectionManager.Common.Extensions
{
    /// <summary>
    /// RegisterMapping, called by each part's service registration with its own assembly: the AutoMapper profiles
    /// of every assembly registered so far make up the one IMapper of the container.
    /// </summary>
    public static class MappingRegistrationExtensions
    {
        private static readonly Dictionary<IRegistrator, List<Assembly>> assemblies = new Dictionary<IRegistrator, List<Assembly>>();

        public static void RegisterMapping(this IContainer container, Assembly assembly)
        {
            List<Assembly> list;
            lock (assemblies)
            {
                if (!assemblies.TryGetValue(container, out list))
                {
                    assemblies[container] = list = new List<Assembly>();
                }

                if (!list.Contains(assembly))
                {
                    list.Add(assembly);
                }

                list = list.ToList();
            }

            var configuration = new MapperConfiguration(config =>
            {
                // AutoMapper 10 cannot map through the generic extension methods of net10 (see README-common)
                config.ShouldMapMethod = m => false;
                config.AddMaps(list);
            });

            container.RegisterInstance(typeof(IConfigurationProvider), configuration, IfAlreadyRegistered.Replace);
            container.RegisterDelegate(typeof(IMapper), r => configuration.CreateMapper(t => r.Resolve(t)), Reuse.Singleton, ifAlreadyRegistered: IfAlreadyRegistered.Replace);
        }
    }
}
