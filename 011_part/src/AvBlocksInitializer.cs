/*
 * Brings up the AVBlocks library once per AppDomain. The static constructor initializes the
 * library, reads a license embedded as a resource, applies it and sets IsReady. A handler
 * registered for process exit shuts the library down and clears the flag. The encoders check
 * IsReady before they build a transcoder.
 */
using System;
using System.IO;
using System.Reflection;
using PrimoSoftware.AVBlocks;
using Zendedex.Video.AVBlocks.Common;

namespace Zendedex.Video.AVBlocks
{
    public static class AvBlocksInitializer
    {
        public static bool IsReady { get; set; }
        /// <summary>
        /// Because of the short-circuit, the library is asked about its license only while IsReady
        /// is true.
        /// </summary>
        public static bool IsLicensed => IsReady && Library.IsLicensed(null, null);

        /// <summary>
        /// This runs on first use of any member, so an encoder reading IsReady triggers it. A throw
        /// here surfaces as TypeInitializationException, and the type stays unusable afterwards.
        /// </summary>
        static AvBlocksInitializer()
        {
            if (!Library.Initialize())
            {
                throw new AvBlocksException("Failed to initialize the AVBlocks library");
            }
            AppDomain.CurrentDomain.ProcessExit += AVBlocksInitializer_Destructor;

            try
            {
                var assembly = Assembly.GetExecutingAssembly();
                string licenseText;
                // The resource is picked by process bitness; a 64-bit process reads
                // "Zendedex.Video.AVBlocks.x64.license.xml".
                var resource = "Zendedex.Video.AVBlocks." + (Environment.Is64BitProcess ? "x64" : "x86") + ".license.xml";
                using (var stream = assembly.GetManifestResourceStream(resource))
                {
                    using (var reader = new StreamReader(stream ?? throw new InvalidOperationException("Failed to load stream from " + resource)))
                    {
                        licenseText = reader.ReadToEnd();
                    }
                }

                if (string.IsNullOrWhiteSpace(licenseText))
                {
                    throw new AvBlocksException("Failed to retrieve AVBlocks License");
                }

                Library.SetLicense(licenseText);
            }
            catch (Exception ex)
            {
                // This also catches the AvBlocksException thrown for an empty license, which
                // becomes the inner exception here.
                throw new AvBlocksException("Failed to set AVBlocks License", ex);
            }

            // IsReady is set only after the license was applied without error.
            IsReady = true;
        }

        private static void AVBlocksInitializer_Destructor(object sender, EventArgs e)
        {
            Library.Shutdown();
            IsReady = false;
        }
    }
}
