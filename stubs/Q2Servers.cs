// Stand-in for the Quake 2 master (on PORT) and game servers (PORT+1...): Q2Servers.exe PORT STATUS...
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

public class Q2Servers {
    static Encoding Latin1 = Encoding.GetEncoding("iso-8859-1");

    public static void Main(string[] args) {
        Start(args);
        Thread.Sleep(Timeout.Infinite);
    }

    public static void Start(string[] args) {
        int port = int.Parse(args[0]);
        string servers = "\xFF\xFF\xFF\xFFservers ";
        for (int i = 1; i < args.Length; i++) {
            servers += Latin1.GetString(new byte[] { 127, 0, 0, 1, (byte) ((port + i) >> 8), (byte) (port + i) });
            Serve(port + i, "\xFF\xFF\xFF\xFFprint\n" + args[i].Replace('|', '\n') + "\n");
        }
        Serve(port, servers);
    }

    static void Serve(int port, string answer) {
        UdpClient udp = new UdpClient(new IPEndPoint(IPAddress.Loopback, port));
        byte[] data = Latin1.GetBytes(answer);
        Thread thread = new Thread(delegate() {
            IPEndPoint from = null;
            while (true) {
                // The received bytes are ignored and any packet gets the same fixed reply, unlike
                // a Quake 2 server, which answers according to the command.
                udp.Receive(ref from);
                udp.Send(data, data.Length, from);
            }
        });
        thread.IsBackground = true;
        thread.Start();
    }
}
