// Stands in for the game's server, which is not rebuilt: it listens on <host> <port> and echoes
// each framed message (4-byte little-endian length, then the body) back to the client that sent
// it, for many clients, until killed.
using System;
using System.Buffers.Binary;
using System.Net;
using System.Net.Sockets;
using System.Threading;

class Program
{
    public static void Main(string[] args)
    {
        TcpListener listener = new TcpListener(Dns.GetHostAddresses(args[0])[0], int.Parse(args[1]));
        listener.Start();
        Console.WriteLine("listening on " + args[0] + ":" + ((IPEndPoint)listener.LocalEndpoint).Port);
        while (true)
        {
            TcpClient client = listener.AcceptTcpClient();
            Thread thread = new Thread(() => Echo(client));
            thread.IsBackground = true;
            thread.Start();
        }
    }

    private static void Echo(TcpClient client)
    {
        using (client)
        {
            try
            {
                NetworkStream stream = client.GetStream();
                byte[] head = new byte[4];
                while (true)
                {
                    stream.ReadExactly(head, 0, 4);
                    byte[] frame = new byte[4 + BinaryPrimitives.ReadInt32LittleEndian(head)];
                    head.CopyTo(frame, 0);
                    stream.ReadExactly(frame, 4, frame.Length - 4);
                    stream.Write(frame, 0, frame.Length);
                }
            }
            catch (Exception)
            {
                // The client left or the link broke; this client is done.
            }
        }
    }
}
