/*
 * Sends a string to another window as a Windows WM_COPYDATA message and reads the text back out of
 * a received copy-data structure. SendStringMessage fills CopyDataStruct, whose three fields
 * follow the order of the Win32 COPYDATASTRUCT: a tag, a byte count and a pointer to the data. It
 * then passes the structure by reference to SendMessage with message number 74, which is 0x4A, the
 * WM_COPYDATA value. The interop marshaller turns the string into an ANSI buffer for the duration
 * of the synchronous call.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;

public sealed class NativeWindowMessenger
{
    public struct CopyDataStruct
    {
        public nint DataTag;

        public int DataLength;

        /// <summary>
        /// Marshalled as a null-terminated ANSI string, so the byte count in DataLength must
        /// include the terminator.
        /// </summary>
        [MarshalAs(UnmanagedType.LPStr)]
        public string DataText;
    }

    [DllImport("User32.dll", EntryPoint = "RegisterWindowMessage")]
    static extern int RegisterWindowMessage(string message);

    [DllImport("User32.dll", EntryPoint = "SendMessage")]
    public static extern int SendMessage(int hWnd, int msg, int wParam, ref NativeWindowMessenger.CopyDataStruct lParam);

    public int SendStringMessage(int hWnd, int wParam, string text)
    {
        int result = 0;
        // A zero or negative handle skips the send, and the method returns 0.
        if (hWnd > 0)
        {
            // The length is counted with the system ANSI code page, which the LPStr marshalling
            // also uses. For example, "abc" gives 3 bytes, and DataLength becomes 4 with the
            // terminator.
            int count = Encoding.Default.GetBytes(text).Length;
            NativeWindowMessenger.CopyDataStruct cds = default(NativeWindowMessenger.CopyDataStruct);
            cds.DataTag = (nint)100;
            cds.DataText = text;
            cds.DataLength = count + 1;
            // SendMessage blocks until the receiving window has handled the message, so the
            // marshalled string stays valid for the whole exchange.
            result = NativeWindowMessenger.SendMessage(hWnd, 74, wParam, ref cds);
        }
        return result;
    }

    public string GetMessageText(NativeWindowMessenger.CopyDataStruct data)
    {
        return data.DataText;
    }

    /// <summary>
    /// Returns the runtime Type of CopyDataStruct, taken from a default instance.
    /// </summary>
    public Type GetStructType()
    {
        return default(NativeWindowMessenger.CopyDataStruct).GetType();
    }
}
