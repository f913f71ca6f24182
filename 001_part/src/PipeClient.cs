/*
 * Sends a string array to a named pipe server and, in two of its three ways, reads the reply. The
 * array is serialized with BinaryFormatter and Base64-encoded, then sent as the character count on
 * one line followed by the characters. SendRequest does this on the caller's thread and returns
 * the single reply line. SendAsync runs the same steps in SendWorker on a new thread and discards
 * the reply and any failure. OpenPipe only sends, and hands the open pipe, reader and writer back
 * to the caller.
 */
using System;
using System.IO;
using System.IO.Pipes;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Threading;

public sealed class PipeClient {
    public PipeClient() {
    }

    /// <summary>
    /// Returns at once; the new thread is a foreground thread by default, so it can keep the
    /// process alive until the send ends or the two-second connect times out.
    /// </summary>
    public static void SendAsync(string[] paramArgs) {
        Thread threadEnd = new Thread(new ParameterizedThreadStart(PipeClient.SendWorker));
        threadEnd.Start(paramArgs);
    }

    /// <summary>
    /// Blocks until a reply line arrives; any exception in connecting, serializing, writing or
    /// reading yields the fixed fallback string instead of propagating.
    /// </summary>
    public static string SendRequest(string[] paramArgs) {
        NamedPipeClientStream NamedPipe = new NamedPipeClientStream(StringResolver.DecodeString(-814972268), StringTable.GetText06(), PipeDirection.InOut);
        try {
            NamedPipe.Connect(2000);
            StreamWriter namedPipeWriter = new StreamWriter(NamedPipe);
            StreamReader namedPipeReader = new StreamReader(NamedPipe);
            namedPipeWriter.AutoFlush = true;
            IFormatter formatter = new BinaryFormatter();
            MemoryStream memoryStream = new MemoryStream();
            formatter.Serialize(memoryStream, paramArgs);
            byte[] buffer = memoryStream.GetBuffer();
            string base64String = System.Convert.ToBase64String(buffer);
            char[] charArray = base64String.ToCharArray();
            // The Base64 character count goes out as its own line and the characters follow with
            // no terminator, so the count line is the payload's only delimiter; AutoFlush pushes
            // each write through immediately.
            namedPipeWriter.WriteLine(charArray.Length.ToString());
            namedPipeWriter.Write(charArray);
            // ReadLine returns null if the server closes the pipe without writing a line.
            return namedPipeReader.ReadLine();
        } catch {
            return StringResolver.DecodeString(-814981415);
        } finally {
            // The pipe is disposed on every path, including the early return from the catch.
            NamedPipe.Dispose();
        }
    }

    private static void SendWorker(object paramInfo) {
        string[] paramArgs = (string[])paramInfo;
        NamedPipeClientStream NamedPipe = new NamedPipeClientStream(StringResolver.DecodeString(-814972268), StringTable.GetText06(), PipeDirection.InOut);
        try {
            NamedPipe.Connect(2000);
            StreamWriter namedPipeWriter = new StreamWriter(NamedPipe);
            StreamReader namedPipeReader = new StreamReader(NamedPipe);
            namedPipeWriter.AutoFlush = true;
            IFormatter formatter = new BinaryFormatter();
            MemoryStream memoryStream = new MemoryStream();
            formatter.Serialize(memoryStream, paramArgs);
            byte[] buffer = memoryStream.GetBuffer();
            string base64String = System.Convert.ToBase64String(buffer);
            char[] charArray = base64String.ToCharArray();
            namedPipeWriter.WriteLine(charArray.Length.ToString());
            namedPipeWriter.Write(charArray);
            // Reading the reply keeps the pipe open until the server answers or closes it.
            namedPipeReader.ReadLine();
        } catch {
        } finally {
            NamedPipe.Dispose();
        }
    }

    /// <summary>
    /// On success the caller owns the open pipe, reader and writer, must read any reply itself and
    /// must dispose them. This pipe is opened with PipeOptions.Asynchronous.
    /// </summary>
    public static bool OpenPipe(string[] paramArgs, out NamedPipeClientStream tubes, out StreamReader namedPipeReader, out StreamWriter namedPipeWriter) {
        tubes = null;
        try {
            tubes = new NamedPipeClientStream(StringResolver.DecodeString(-814972268), StringTable.GetText06(), PipeDirection.InOut, PipeOptions.Asynchronous);
            tubes.Connect(2000);
            namedPipeWriter = new StreamWriter(tubes);
            namedPipeReader = new StreamReader(tubes);
            namedPipeWriter.AutoFlush = true;
            IFormatter formatter = new BinaryFormatter();
            MemoryStream memoryStream = new MemoryStream();
            formatter.Serialize(memoryStream, paramArgs);
            byte[] buffer = memoryStream.GetBuffer();
            string base64String = System.Convert.ToBase64String(buffer);
            char[] charArray = base64String.ToCharArray();
            namedPipeWriter.WriteLine(charArray.Length.ToString());
            namedPipeWriter.Write(charArray);
            return true;
        } catch {
            // Both out streams are nulled, but tubes keeps whatever pipe was constructed before
            // the failure, or null if construction itself threw.
            namedPipeWriter = null;
            namedPipeReader = null;
            return false;
        }
    }
}
