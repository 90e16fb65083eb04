/*
 * Builds video encoders and a WebM-to-H.264 transcoder by loading a 64-bit or 32-bit library at
 * runtime, chosen by process bitness, and creating types from it by reflection. The base class
 * reuses a copy already loaded in the app domain. Otherwise it loads the DLL from a shadow path or
 * from the folder of the executing assembly, and throws AvBlocksException if the file is missing.
 * Each factory creates its type by full name, casts it to an interface, and copies its arguments
 * onto the instance's properties. It calls InitializeTranscoder only after every property is
 * assigned.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Zendedex.Video.AVBlocks.Common;

namespace Zendedex.Video.AVBlocks
{
    public class BitmapEncoderFactoryBase
    {
        /// <summary>
        /// The library is searched for in order: first among loaded assemblies, then as a file on
        /// disk.
        /// </summary>
        protected internal Assembly GetAssembly(string shadowPath)
        {
            // A 32-bit process always gets the x86 library, even on a 64-bit OS.
            var assemblyName = Environment.Is64BitProcess ? "Zendedex.Video.AVBlocks.x64" : "Zendedex.Video.AVBlocks.x86";

            // Matching on a FullName prefix finds an earlier load from any path, so the library is
            // not loaded a second time.
            var currentAssembly = AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(a => a.FullName.StartsWith(assemblyName));

            if (currentAssembly != null)
            {
                return currentAssembly;
            }

            // CodeBase is a URI, and LocalPath turns it into a file path whose directory is the
            // fallback folder.
            var basePath = Path.GetDirectoryName(new Uri(Assembly.GetExecutingAssembly().CodeBase).LocalPath);
            if (basePath != null)
            {
                // A non-null shadowPath replaces the base folder and is searched alone. For
                // example, "shadow" in a 64-bit process gives
                // shadow/Zendedex.Video.AVBlocks.x64.dll.
                var shadowFilePath = Path.Combine(shadowPath ?? basePath, assemblyName + ".dll");
                if (File.Exists(shadowFilePath))
                {
                    return Assembly.LoadFrom(shadowFilePath);
                }
            }

            // Reached when no copy is loaded and the DLL file is not found.
            throw new AvBlocksException("Failed to load " + assemblyName);
        }
    }

    public class H264BitmapEncoderFactory : BitmapEncoderFactoryBase
    {
        public IH264BitmapEncoder GetEncoder(string outputFile, int inputWidth, int inputHeight, int outputWidth, int outputHeight, double inputFrameRate,
            double outputFrameRate, string shadowPath = null, bool enableHardwareAcceleration = false)
        {
            // The cast throws InvalidCastException if the loaded type does not implement
            // IH264BitmapEncoder.
            var encoder = (IH264BitmapEncoder) Activator.CreateInstance(GetAssembly(shadowPath).GetType("Zendedex.Video.AVBlocks.H264BitmapEncoder"));

            encoder.OutputFile = outputFile;
            encoder.InputWidth = inputWidth;
            encoder.InputHeight = inputHeight;
            encoder.OutputWidth = outputWidth;
            encoder.OutputHeight = outputHeight;
            encoder.InputFrameRate = inputFrameRate;
            encoder.OutputFrameRate = outputFrameRate;
            encoder.EnableHardwareAcceleration = enableHardwareAcceleration;

            // Runs last, after all settings above are assigned.
            encoder.InitializeTranscoder();

            return encoder;
        }
    }

    public class WebMBitmapEncoderFactory : BitmapEncoderFactoryBase
    {
        public IWebMBitmapEncoder GetEncoder(Stream outputStream, int inputWidth, int inputHeight, int outputWidth, int outputHeight, double inputFrameRate,
            double outputFrameRate, string shadowPath = null)
        {
            // This encoder writes to a caller-supplied stream rather than a file path and has no
            // hardware-acceleration option.
            var encoder = (IWebMBitmapEncoder)Activator.CreateInstance(GetAssembly(shadowPath).GetType("Zendedex.Video.AVBlocks.WebMBitmapEncoder"));

            encoder.OutputStream = outputStream;
            encoder.InputWidth = inputWidth;
            encoder.InputHeight = inputHeight;
            encoder.OutputWidth = outputWidth;
            encoder.OutputHeight = outputHeight;
            encoder.InputFrameRate = inputFrameRate;
            encoder.OutputFrameRate = outputFrameRate;

            encoder.InitializeTranscoder();

            return encoder;
        }
    }

    public class WebMToH264TranscoderFactory : BitmapEncoderFactoryBase
    {
        public IWebMToH264Transcoder GetTranscoder(Stream inputStream, Stream outputStream, int inputWidth, int inputHeight, int outputWidth, int outputHeight, double inputFrameRate,
            double outputFrameRate, string shadowPath = null, bool enableHardwareAcceleration = false)
        {
            // Both streams belong to the caller. The transcoder only stores the references passed
            // in.
            var transcoder = (IWebMToH264Transcoder)Activator.CreateInstance(GetAssembly(shadowPath).GetType("Zendedex.Video.AVBlocks.WebMToH264Transcoder"));

            transcoder.InputStream = inputStream;
            transcoder.OutputStream = outputStream;
            transcoder.InputWidth = inputWidth;
            transcoder.InputHeight = inputHeight;
            transcoder.OutputWidth = outputWidth;
            transcoder.OutputHeight = outputHeight;
            transcoder.InputFrameRate = inputFrameRate;
            transcoder.OutputFrameRate = outputFrameRate;
            transcoder.EnableHardwareAcceleration = enableHardwareAcceleration;

            transcoder.InitializeTranscoder();

            return transcoder;
        }
    }
}
