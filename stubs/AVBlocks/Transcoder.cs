// Stand-in for PrimoSoftware.AVBlocks.Transcoder (commercial codec library). It encodes nothing: Push writes
// each sample's bytes unchanged to the output socket (its Stream, or its File), Run copies the input socket's
// Stream to the output; enough for the code around it to run. Failures are reported through Error.
using System;
using System.Collections.Generic;
using System.IO;

namespace PrimoSoftware.AVBlocks
{
    public class Transcoder : IDisposable
    {
        private Stream output;
        private bool ownsOutput;

        public List<MediaSocket> Inputs { get; } = new List<MediaSocket>();
        public List<MediaSocket> Outputs { get; } = new List<MediaSocket>();
        public ErrorInfo Error { get; private set; } = new ErrorInfo { Facility = ErrorFacility.Success };

        public bool Open()
        {
            if (Inputs.Count == 0 || Outputs.Count == 0)
            {
                return Fail(1, "Transcoder needs an input and an output socket");
            }

            var socket = Outputs[0];
            if (socket.Stream != null)
            {
                output = socket.Stream;
            }
            else if (!string.IsNullOrEmpty(socket.File))
            {
                output = System.IO.File.Create(socket.File);
                ownsOutput = true;
            }
            else
            {
                return Fail(2, "The output socket has neither a stream nor a file");
            }

            return true;
        }

        public bool Push(int inputIndex, MediaSample sample)
        {
            if (output == null)
            {
                return Fail(3, "Transcoder is not open");
            }

            if (inputIndex < 0 || inputIndex >= Inputs.Count || sample?.Buffer?.Data == null)
            {
                return Fail(4, "Invalid input index or empty sample");
            }

            output.Write(sample.Buffer.Data, 0, sample.Buffer.Data.Length);
            return true;
        }

        public bool Run()
        {
            if (output == null)
            {
                return Fail(3, "Transcoder is not open");
            }

            var input = Inputs[0].Stream;
            if (input == null)
            {
                return Fail(5, "The input socket has no stream");
            }

            input.CopyTo(output);
            output.Flush();
            return true;
        }

        public bool Flush()
        {
            if (output == null)
            {
                return Fail(3, "Transcoder is not open");
            }

            output.Flush();
            return true;
        }

        public void Close()
        {
            if (ownsOutput)
            {
                output?.Dispose();
            }

            output = null;
            ownsOutput = false;
        }

        public void Dispose()
        {
            Close();
        }

        private bool Fail(int code, string message)
        {
            Error = new ErrorInfo { Facility = ErrorFacility.Transcoder, Code = code, Message = message };
            return false;
        }
    }
}
