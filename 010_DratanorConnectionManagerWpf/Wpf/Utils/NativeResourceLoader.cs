using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows;
using MvvmCross.Base;

namespace Dratanor.ConnectionManager.Wpf.Resources
{
    /// <summary>
    /// Reads the text resources (the localization JSON files, the import mapping): a path such as
    /// "Resources/Text/en-US/MainViewModel.json" is looked up as a file beside the program (where the assemblies'
    /// projects copy them), then as an embedded resource whose name ends with
    /// "Resources.Text.en-US.MainViewModel.json", then as a WPF resource of the program.
    /// </summary>
    public class NativeResourceLoader : IMvxResourceLoader
    {
        public bool ResourceExists(string resourcePath)
        {
            return File.Exists(FilePath(resourcePath)) || Find(resourcePath) != null || OpenWpfResource(resourcePath) != null;
        }

        public string GetTextResource(string resourcePath)
        {
            if (File.Exists(FilePath(resourcePath)))
                return File.ReadAllText(FilePath(resourcePath));
            var found = Find(resourcePath);
            using var stream = found != null
                ? found.Value.Assembly.GetManifestResourceStream(found.Value.Name)
                : OpenWpfResource(resourcePath);
            if (stream == null)
                return null;
            using var reader = new StreamReader(stream);
            return reader.ReadToEnd();
        }

        private static string FilePath(string resourcePath) => Path.Combine(AppContext.BaseDirectory, resourcePath);

        private static (Assembly Assembly, string Name)? Find(string resourcePath)
        {
            var suffix = "." + resourcePath.Replace('/', '.').Replace('\\', '.').TrimStart('.');
            foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies().Where(a => !a.IsDynamic))
            {
                var name = assembly.GetManifestResourceNames()
                    .FirstOrDefault(n => n.EndsWith(suffix, StringComparison.OrdinalIgnoreCase));
                if (name != null)
                    return (assembly, name);
            }

            return null;
        }

        private static Stream OpenWpfResource(string resourcePath)
        {
            try
            {
                return Application.GetResourceStream(new Uri(resourcePath, UriKind.Relative))?.Stream;
            }
            catch (IOException)
            {
                return null;
            }
        }
    }
}
