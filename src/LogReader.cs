using System;
using System.Net.Sockets;
using System.Text;
using System.Net;

namespace Enterprise
{
    /// <summary>
    /// Viewer-side client of the service, with one shared instance. The service is driven by single
    /// command bytes: 0 or 1 on start, 2 to clear.
    /// </summary>
    class LogReader
    {
        private LogReader()
        { }

        public static LogReader Default = new LogReader();

        NetworkStream stream;
        /// <summary>
        /// A single read can hold part of an entry or several entries. The callback gets these raw
        /// chunks, not whole entries.
        /// </summary>
        byte[] buffer = new byte[64000];
        /// <summary>
        /// Keeps the bytes of a character that a read splits until the next read completes it.
        /// </summary>
        Decoder decoder = Encoding.UTF8.GetDecoder();

        LogCallback logCallback;
        public delegate void LogCallback(string log);

        public void Stop()
        {
            if (stream != null)
            {
                stream.Close();
                stream = null;
            }
        }

        /// <summary>
        /// Runs on a thread-pool thread. The callback has to marshal to the UI itself. Any error,
        /// including the one after Stop closes the stream, ends the read loop, and so does the end
        /// of the stream when the service closes the connection.
        /// </summary>
        void OnReceiveData(IAsyncResult ar)
        {
            try
            {
                int len = stream.EndRead(ar);
                if (len == 0)
                    return;
                char[] chars = new char[decoder.GetCharCount(buffer, 0, len)];
                string log = new string(chars, 0, decoder.GetChars(buffer, 0, len, chars, 0));
                if (logCallback != null)
                    logCallback(log);
                stream.BeginRead(buffer, 0, buffer.Length, new AsyncCallback(OnReceiveData), null);
            }
            catch (Exception ex)
            {
                LogFileManager.LoggerEvent(ex, "Error in LogReader.OnReceiveData!");
                return;
            }
        }

        /// <summary>
        /// Sends 1 to ask the service to replay earlier entries, or 0 for new entries only. If
        /// already connected, the same connection and its read loop are reused and the mode byte
        /// is sent again.
        /// </summary>
        public void Start(bool loadEarlierLogs, LogCallback logCallback, IPAddress serviceAddress)
        {
            this.logCallback = logCallback;
            bool connected = stream != null;
            Connect(serviceAddress);
            stream.WriteByte((byte)(loadEarlierLogs ? 1 : 0));
            if (!connected)
                stream.BeginRead(buffer, 0, buffer.Length, new AsyncCallback(OnReceiveData), null);
        }

        void Connect(IPAddress serviceAddress)
        {
            if (stream == null)
            {
                TcpClient client = new TcpClient();
                // Uses ReaderPort from the config, but the address comes from the caller.
                client.Connect(serviceAddress, LogConfig.Default.ReaderPort);
                stream = client.GetStream();
            }
        }

        /// <summary>
        /// Start must have run first; before that the stream is null.
        /// </summary>
        public void ClearCurrentLogFile()
        {
            stream.WriteByte(2);
        }
    }
}
