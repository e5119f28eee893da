using UnityEngine;
using System;
using System.Net.Sockets;
using System.Net;
using System.Text;

public class UDPListener : MonoBehaviour
{
    /// <summary>
    /// State shared between Update and the receive callback, which may run on a thread-pool thread.
    /// </summary>
    class MsgRev
    {
        public UdpClient localUdpClient;
        public string msg;
        public bool isReceiving;

        public int remotePort;
        public IPAddress remoteAddress;

        IPAddress groupAddress;
        public MsgRev(int port, IPAddress groupAddress, IPAddress localAddress)
        {
            // Binds to every local interface on the shared port so multicast sent to that port
            // arrives; the port is shared, so two listeners on one machine both hear it.
            localUdpClient = new UdpClient();
            localUdpClient.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
            localUdpClient.Client.Bind(new IPEndPoint(IPAddress.Any, port));
            localUdpClient.JoinMulticastGroup(groupAddress, localAddress);
            msg = string.Empty;
            this.groupAddress = groupAddress;
        }
        public void Close()
        {
            if (localUdpClient != null)
            {
                localUdpClient.Close();
                localUdpClient = null;
            }
        }
    }

    /// <summary>
    /// The group the broadcaster sends to, heard on the interface of localAddress (127.0.0.1 keeps
    /// it on the machine).
    /// </summary>
    public string group = "228.8.8.8";
    public string localAddress = "0.0.0.0";

    /// <summary>
    /// The port of the sending message. This should be the same as the
    /// listener.
    /// </summary>
    public int port;
    MsgRev msgRev;

    /// <summary>
    /// The amount of time between listenings. This should be less than
    /// the sender's frequency or messages could be lost.
    /// </summary>
    public float interval;

    float lastRecieveTime;

    // Use this for initialization
    void OnEnable()
    {
        msgRev = new MsgRev(port, IPAddress.Parse(group), IPAddress.Parse(localAddress));
        lastRecieveTime = Time.time;
    }

    // Update is called once per frame
    void Update()
    {
        if (msgRev == null)
        {
            return;
        }
        float deltaTime = Time.time - lastRecieveTime;
        // isReceiving allows only one BeginReceive at a time; it is cleared in Recieved when a
        // datagram arrives.
        if (deltaTime > interval && !msgRev.isReceiving )
        {
            msgRev.msg += "\nStart to listener.";
            msgRev.isReceiving = true;
            lastRecieveTime = Time.time;
            //注册了回调函数 ==》采用异步接收数据
            msgRev.localUdpClient.BeginReceive(new AsyncCallback(Recieved), msgRev);
        }
        // The log is cleared at 1000 characters; each received datagram replaces it outright
        // anyway.
        if (msgRev.msg.Length >= 1000)
        {
            msgRev.msg = string.Empty;
        }
    }

    void OnApplicationQuit()
    {
        if (msgRev != null ){
            msgRev.Close();
            string info = string.Format("{0} : {1} : {2}",
                                msgRev.msg,
                                msgRev.remoteAddress != null ? msgRev.remoteAddress.ToString() : string.Empty,
                                msgRev.remotePort.ToString());
            Debug.Log("Quit : " + info);
            msgRev = null;
        }
    }

    void OnDisable()
    {
        if (msgRev != null)
        {
            msgRev.Close();
            msgRev = null;
        }
    }
    void Recieved(IAsyncResult iar)
    {
        MsgRev param = iar.AsyncState as MsgRev;
        UdpClient udpClient =  param.localUdpClient;
        IPEndPoint remoteEnd = new IPEndPoint(IPAddress.Any, 0);
        // EndReceive fills remoteEnd with the sender, which gives the host address a client
        // connects to.
        byte[] data;
        // Closing the client ends a pending receive here with an error, or drops the client before
        // it gets here; there is nothing to read.
        if (udpClient == null)
        {
            return;
        }
        try { data = udpClient.EndReceive(iar, ref remoteEnd); }
        catch (ObjectDisposedException) { return; }
        catch (SocketException) { return; }
        param.remoteAddress = remoteEnd.Address;
        param.remotePort = remoteEnd.Port;
        param.msg = System.Text.Encoding.UTF8.GetString(data);
        param.isReceiving = false;
    }

    void OnGUI()
    {
        if (msgRev == null)
        {
            return;
        }
        if (msgRev.remoteAddress != null)
        {
           string output= string.Format("{0} : {1} : {2}",
                           msgRev.msg,
                        msgRev.remoteAddress.ToString(),
                        msgRev.remotePort.ToString());
            GUI.Label(new Rect(0, 0, 500, 500), output);
        }
        else
        {
            GUI.Label(new Rect(0, 0, 1000, 500), msgRev.msg);
        }
    }
}
