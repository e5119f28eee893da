using UnityEngine;
using System;
using System.Net.Sockets;
using System.Net;

public class UDPBroadcast : MonoBehaviour
{
    /// <summary>
    /// The port of the sending message. This should be the same as the
    /// listener.
    /// </summary>
    public int port;

    /// <summary>
    /// The message to send. This should be the same as the listener is
    /// expecting.
    /// </summary>
    public string secret;

    /// <summary>
    /// How often to send messages, in seconds.
    /// </summary>
    public float sendInterval;

    /// <summary>
    /// Must match the group in UDPListener, or clients never hear the announcement.
    /// </summary>
    public string group = "228.8.8.8";

    /// <summary>
    /// The address of this machine the announcement goes out from; 127.0.0.1 keeps it on the
    /// machine.
    /// </summary>
    public string localAddress = "0.0.0.0";

    IPAddress groupAddress;
    UdpClient udpClient;
    float lastSendTime;
    byte[] secretBuff;

    class MsgSend
    {
        public bool isSend;
        public string msg;
    }

    MsgSend msgSend;
    EndPoint endPoint;

    // Use this for initialization
    void OnEnable()
    {
        //开启一个udp客户端 ==》只能发送者发送消息，但不能接收消息
        groupAddress = IPAddress.Parse(group);
        udpClient = new UdpClient(new IPEndPoint(IPAddress.Parse(localAddress), 0));
        udpClient.JoinMulticastGroup(groupAddress, IPAddress.Parse(localAddress));
        // This byte payload is what listeners receive, so secret must be set before OnEnable runs.
        secretBuff = System.Text.Encoding.UTF8.GetBytes (secret);

        lastSendTime = Time.time;
        msgSend = new MsgSend ();
        msgSend.isSend = false;
        msgSend.msg = string.Empty;
    }

    void OnApplicationQuit()
    {
        if( udpClient != null)
        {
            udpClient.Close();
            udpClient = null;
        }
    }

    void OnDisable()
    {
        if (udpClient != null)
        {
            udpClient.Close();
            udpClient = null;
        }
    }
    // Update is called once per frame
    void Update()
    {
        float deltaTime = Time.time - lastSendTime;
        // isSend is never set true in this class, so sending is governed by sendInterval alone.
        if (deltaTime > sendInterval && !msgSend.isSend )
        {
            msgSend.msg += "Start to broadcast.\n";
            lastSendTime = Time.time;
            // Sent synchronously, so the Broadcast callback is not reached from here.
            udpClient.Send(secretBuff, secretBuff.Length, new IPEndPoint(groupAddress, port));
        }
        // The on-screen log is cleared at 500 characters to keep it bounded.
        if (msgSend.msg.Length >= 500)
        {
            msgSend.msg = string.Empty;
        }
    }

    void OnGUI()
    {
        if (msgSend == null)
        {
            return;
        }
        GUI.Label(new Rect(0, 0, 500, 500), msgSend.msg);
    }

    void Broadcast(IAsyncResult iar)
    {
        MsgSend param = iar.AsyncState as MsgSend;
        param.msg += "Finish broadcast.\n";
        if (param != null)
        {
            param.isSend = false;
        }
        udpClient.EndSend(iar);
    }
}
