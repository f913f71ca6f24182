/*
 * Runs a named-pipe command channel. A background listener accepts each client on its own pipe
 * instance and hands that instance to a new worker thread. The worker reads one request, runs it
 * through Execute and writes the result back as one line. Execute dispatches by reflection to a
 * public static method of ViscosityDaemon, chosen by the first word. Start must run before Stop:
 * Stop clears the shared running flag and then connects once itself, because the listener blocks
 * in WaitForConnection and would not otherwise look at the flag.
 */
using System;
using System.IO;
using System.IO.Pipes;
using System.Reflection;
using System.Runtime.Serialization.Formatters.Binary;
using System.Threading;

namespace ViscosityService
{
    // The service's command channel: each request is a line with a length, then that many base64
    // characters of a serialized string[]; its first word names a public static daemon method.
    public class CommandPipeServer
    {
        private readonly string pipeName;
        /// <summary>
        /// Volatile, so the listener thread sees the write Stop makes without a lock.
        /// </summary>
        private volatile bool running;
        private Thread listenThread;

        public CommandPipeServer(string pipeName)
        {
            this.pipeName = pipeName;
        }

        public void Start()
        {
            running = true;
            listenThread = new Thread(Listen);
            listenThread.IsBackground = true;
            listenThread.Start();
        }

        public void Stop()
        {
            running = false;
            try
            {
                // Wakes the listener that waits for a connection.
                using (NamedPipeClientStream wake = new NamedPipeClientStream(".", pipeName, PipeDirection.InOut))
                {
                    // The 1000 ms timeout and the empty catch let Stop go on when no listener is
                    // waiting, as when Start never ran.
                    wake.Connect(1000);
                }
            }
            catch
            {
            }
            if (listenThread != null)
            {
                // Waits at most 2000 ms; a listener still running after that is a background
                // thread and does not keep the process alive.
                listenThread.Join(2000);
            }
        }

        private void Listen()
        {
            NamedPipeServerStream pipe = new NamedPipeServerStream(pipeName, PipeDirection.InOut, NamedPipeServerStream.MaxAllowedServerInstances);
            while (running)
            {
                pipe.WaitForConnection();
                if (!running)
                {
                    pipe.Dispose();
                    break;
                }
                // The next instance exists before the worker closes this one, so the pipe is never
                // without a listener (a client waiting to be accepted would be reset).
                NamedPipeServerStream next = new NamedPipeServerStream(pipeName, PipeDirection.InOut, NamedPipeServerStream.MaxAllowedServerInstances);
                Thread worker = new Thread(Serve);
                worker.IsBackground = true;
                // From here the worker owns this instance and disposes it, and the listener keeps
                // only the new one.
                worker.Start(pipe);
                pipe = next;
            }
        }

        private static void Serve(object state)
        {
            NamedPipeServerStream pipe = (NamedPipeServerStream)state;
            try
            {
                StreamReader reader = new StreamReader(pipe);
                StreamWriter writer = new StreamWriter(pipe);
                writer.AutoFlush = true;
                string[] words = ReadRequest(reader);
                if (words != null)
                {
                    writer.WriteLine(Execute(words, reader, writer));
                }
                // Blocks until the client has read the reply, so disposing the pipe right after
                // does not drop unread bytes.
                pipe.WaitForPipeDrain();
            }
            catch
            {
            }
            finally
            {
                pipe.Dispose();
            }
        }

        public static string[] ReadRequest(TextReader reader)
        {
            string lengthLine = reader.ReadLine();
            if (lengthLine == null)
            {
                return null;
            }
            // A non-numeric line throws FormatException, and a negative length makes the array
            // allocation throw; Serve's catch then ends the connection without a reply. For
            // example, a line "12" must be followed by exactly 12 base64 characters.
            int length = Convert.ToInt32(lengthLine.Trim());
            char[] buffer = new char[length];
            int read = 0;
            while (read < length)
            {
                // Read may return fewer characters than asked, so the loop repeats; zero means the
                // client closed early, and the request is dropped.
                int count = reader.Read(buffer, read, length - read);
                if (count <= 0)
                {
                    return null;
                }
                read += count;
            }
            using (MemoryStream stream = new MemoryStream(Convert.FromBase64String(new string(buffer))))
            {
                return (string[])new BinaryFormatter().Deserialize(stream);
            }
        }

        // Calls the daemon method the first word names with the other words; a reader or writer
        // parameter gets the pipe's own. Returns the method's result, or an empty text.
        public static string Execute(string[] words, StreamReader reader, StreamWriter writer)
        {
            if (words.Length == 0)
            {
                return string.Empty;
            }
            // Only public static members of ViscosityDaemon are found, matched case-sensitively;
            // an unknown name gives an empty reply.
            MethodInfo method = typeof(ViscosityDaemon).GetMethod(words[0], BindingFlags.Public | BindingFlags.Static);
            if (method == null)
            {
                return string.Empty;
            }
            ParameterInfo[] parameters = method.GetParameters();
            object[] values = new object[parameters.Length];
            int next = 1;
            // Words fill the parameters from left to right, and stream parameters take no word.
            // For a method (string a, StreamWriter w, string b) and words ["Name", "x"], values
            // becomes ["x", writer, null]; words beyond the parameters are ignored.
            for (int i = 0; i < parameters.Length; i++)
            {
                if (parameters[i].ParameterType == typeof(StreamReader))
                {
                    values[i] = reader;
                }
                else if (parameters[i].ParameterType == typeof(StreamWriter))
                {
                    values[i] = writer;
                }
                else if (next < words.Length)
                {
                    values[i] = words[next++];
                }
            }
            // An exception from the method arrives wrapped in TargetInvocationException and is
            // swallowed by Serve, so the client gets no reply line.
            object result = method.Invoke(null, values);
            return result == null ? string.Empty : result.ToString();
        }
    }
}
