/*
 * Registers the external storage services in a DryIoc container: the mappings from this assembly,
 * every concrete type here that implements one of three generic interfaces, and two singleton
 * providers.
 */
using System.Reflection;
using Dratanor.ConnectionManager.Common.Extensions;
using Dratanor.ConnectionManager.ExternalStorage.Models;
using Mappings;
using AutoMapper;
using CsvHelper.Configuration;
using DryIoc;

namespace Dratanor.ConnectionManager.ExternalStorage
{
    /// <summary>
    /// Provides external storage contract registration services for IoC.
    /// </summary>
    public static class ServiceRegistrationExtensions
    {
        /// <summary>
        /// Registers external data storage services.
        /// </summary>
        /// <param name="container">The DryIoC container.</param>
        public static void RegisterExternalStorageServices(this IContainer container)
        {
            container.RegisterMapping(typeof(ServiceRegistrationExtensions).Assembly);

            Type[] interfaces = new[] {
                typeof(IExternalStorage<>),
                typeof(IRecordReader<>),
                typeof(IImportReportsProvider<>)
            };

            // Abstract types and interfaces are skipped because the container cannot construct
            // them; GetExecutingAssembly yields the assembly that holds this code.
            Type[] types = Assembly.GetExecutingAssembly().GetTypes().Where(x => !x.IsAbstract && !x.IsInterface).ToArray();

            foreach (Type type in types)
            {
                foreach (Type item in type.GetInterfaces().Where(x => x.IsGenericType && interfaces.Contains(x.GetGenericTypeDefinition())))
                {
                    // Each matching closed interface is registered on its own, so a type that
                    // implements IRecordReader<X> resolves as that exact interface; with no reuse
                    // argument, the container's default reuse applies.
                    container.Register(item, type);
                }
            }

            container.Register<IExternalStorageProvider, ExternalStorageProvider>(Reuse.Singleton);
            container.Register<IPropertyMappingProvider, JsonPropertyMappingProvider>(Reuse.Singleton);
        }
    }
}
