/*
 * Sends one greeting request to the server over TCP and stores the deserialized reply in
 * NezBomber.obj, sharing the stream and formatter through NezBomber's static fields.
 */
using System.Net.Sockets;
using System.Threading;
using NezBomber.Library;
using System.Net.NetworkInformation;

namespace NezBomber
{
    public class Client
    {
        public void Talk()
        {
            using (TcpClient client = new TcpClient())
            {
                client.Connect(NezBomber.serverIP, NezBomber.port);
                NezBomber.stream = client.GetStream();
                NezBomber.bfmt.Serialize(NezBomber.stream, new Request(RequestType.Greeting));
                Thread.Sleep(100);
                // The reply is kept as an untyped object, so readers of NezBomber.obj must cast
                // it.
                NezBomber.obj = NezBomber.bfmt.Deserialize(NezBomber.stream);
                client.Close();
            }
        }
    }
}
