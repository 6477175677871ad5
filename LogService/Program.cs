using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace Enterprise
{
    /// <summary>
    /// The log service. What each Logger sends on WriterPort is written unchanged to the log file
    /// through LogFileManager and passed on to every LogReader connected on ReaderPort. Runs until
    /// it is stopped.
    /// </summary>
    class LogService
    {
        /// <summary>
        /// Held around each write, replay and clear, so that they never interleave.
        /// </summary>
        static readonly object fileLock = new object();
        static readonly List<NetworkStream> readers = new List<NetworkStream>();

        static void Main()
        {
            // Opened before any entry arrives, so that a replay works from the start.
            LogFileManager.Open();
            TcpListener writerListener = new TcpListener(IPAddress.Loopback, LogConfig.Default.WriterPort);
            TcpListener readerListener = new TcpListener(IPAddress.Loopback, LogConfig.Default.ReaderPort);
            writerListener.Start();
            readerListener.Start();
            Console.WriteLine("Log service on writer port {0} and reader port {1}, writing {2}", LogConfig.Default.WriterPort, LogConfig.Default.ReaderPort, LogFileManager.GetCurrentLogFile());

            new Thread(() => Accept(readerListener, ServeReader)).Start();
            Accept(writerListener, ServeWriter);
        }

        static void Accept(TcpListener listener, Action<NetworkStream> serve)
        {
            while (true)
            {
                try
                {
                    NetworkStream stream = listener.AcceptTcpClient().GetStream();
                    new Thread(() => serve(stream)) { IsBackground = true }.Start();
                }
                catch (Exception ex)
                {
                    LogFileManager.LoggerEvent(ex, "Error in LogService.Accept!");
                }
            }
        }

        /// <summary>
        /// Reads one Logger's bytes until it closes the connection.
        /// </summary>
        static void ServeWriter(NetworkStream stream)
        {
            byte[] buffer = new byte[64000];
            try
            {
                int len;
                while ((len = stream.Read(buffer, 0, buffer.Length)) > 0)
                {
                    lock (fileLock)
                    {
                        LogFileManager.Write(buffer, len);
                        foreach (NetworkStream reader in readers.ToArray())
                        {
                            try
                            {
                                reader.Write(buffer, 0, len);
                            }
                            catch (Exception)
                            {
                                // The reader has gone.
                                readers.Remove(reader);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LogFileManager.LoggerEvent(ex, "Error in LogService.ServeWriter!");
            }
            stream.Close();
        }

        /// <summary>
        /// Reads one LogReader's command bytes until it closes the connection: 1 replays the
        /// current file and then sends new entries, 0 sends new entries only, 2 clears the file.
        /// </summary>
        static void ServeReader(NetworkStream stream)
        {
            try
            {
                int command;
                while ((command = stream.ReadByte()) >= 0)
                {
                    lock (fileLock)
                    {
                        if (command == 2)
                        {
                            LogFileManager.ClearLogFile();
                            continue;
                        }
                        if (command == 1)
                        {
                            // ReadFromBegining adds one zero byte after the file's contents.
                            byte[] log = LogFileManager.ReadFromBegining();
                            stream.Write(log, 0, log.Length - 1);
                        }
                        if (!readers.Contains(stream))
                            readers.Add(stream);
                    }
                }
            }
            catch (Exception ex)
            {
                LogFileManager.LoggerEvent(ex, "Error in LogService.ServeReader!");
            }
            lock (fileLock)
            {
                readers.Remove(stream);
            }
            stream.Close();
        }
    }
}
