/*
 * Keeps a TCP link to a configured server and exchanges framed, XOR-scrambled messages with it.
 * The constructor starts a background thread that connects, retries every second on failure, reads
 * frames, descrambles their bodies and queues them in msgList. Callers drain that queue with
 * pullOneMsg and write with SendMessage. The thread and the callers share the socket field,
 * msgList and the closed flag through one mutex, and once Closed is called the thread stops
 * reconnecting and exits.
 */
using UnityEngine;
using System.Net.Sockets;
using System.Net;
using System;
using System.Collections.Generic;
using System.Threading;

public class SOLRARO_Socket
{
    private Socket socket;  
    public List<byte[]> msgList;
    static SOLRARO_Socket instance;
    // The driver's address, read at each connect; the host may point it at another machine.
    public static string ServerAddress = "192.168.1.9";
    //lock
    private object mutex = new object();
    //Closed()之后不再重连
    private bool closed;

    //加密秘钥
    private byte cryptKey = 0x06;

    public SOLRARO_Socket() 
    {
        socket = new Socket(AddressFamily.InterNetwork,SocketType.Stream,ProtocolType.Tcp);
        msgList = new List<byte[]>();

        // Runs read_msg for the object's lifetime; being a background thread, it does not keep the
        // process alive at exit.
        Thread thread = new Thread(read_msg);
        thread.IsBackground = true;
        thread.Start();
    }
    public static SOLRARO_Socket GetInstance()
    {
        if (instance == null)
        {
            instance = new SOLRARO_Socket();
        }

        return instance;
    }
    private void ConnectCallback(IAsyncResult result)
    {
        UTILS.Log("callback:"+result.ToString());
    }

    /// <summary>
    /// The outer loop connects and reconnects; the inner loop reads one frame per pass: a marker
    /// byte, a second marker byte, a four-byte big-endian length, then the body.
    /// </summary>
    private void read_msg()
    {

        byte[] buf = new byte[128];

        UTILS.Log("开启线程！！");
        while (!closed)
        {
            //连接服务器
            IPAddress ip = IPAddress.Parse(ServerAddress);
            IPEndPoint endPoint = new IPEndPoint(ip, 40303);
            UTILS.Log("begin connect");
            try
            {
                //关闭过的socket不能再连接, 每次用新的
                lock (mutex)
                {
                    if (closed)
                        break;
                    // Created under the mutex, so a concurrent Closed either runs first and stops
                    // this attempt through the check above, or sees and closes this new socket.
                    socket = new Socket(AddressFamily.InterNetwork,SocketType.Stream,ProtocolType.Tcp);
                }
                socket.Connect(endPoint);
            }
            catch (Exception ex)
            {
                UTILS.Log("connection error:"+ex.Message);
            }
            // A failed or thrown Connect leaves Connected false, so the thread waits a second and
            // tries again with a fresh socket.
            if (!socket.Connected)
            {
                UTILS.Log("连接失败");
                Thread.Sleep(1000);
                continue;
            }
            UTILS.Log("连接成功");

            while (true)//监听服务器返回的消息
            {
                // 如果退出登陆，关闭循环
                if(!socket.Connected)
                {
                    UTILS.Log("断开连接");
                    socket.Close();
                    break;
                }
                //receive first byte
                bool bRecv = Receive(buf, 1);
                // A non-marker byte is logged and dropped, and the next pass reads one more byte,
                // so the reader scans forward until a frame start appears.
                if (bRecv && buf[0] == 0x08)
                {
                    //receive second byte
                    bRecv = Receive(buf, 1);
                    if (!bRecv)
                        break;
                    if (buf[0] != 0x26)
                    {
                        UTILS.Log("收到的标志不对：" + buf[0]);
                    }
                    else
                    {
                        //receive data len
                        bRecv = Receive(buf, 4);
                        int iRecv = BitConverter.ToInt32(buf, 0);
                        if (bRecv)
                        {
                            // 长度转换成小端
                            iRecv = IPAddress.NetworkToHostOrder(iRecv);
                            // A negative length drops the connection, and the outer loop then
                            // reconnects.
                            if (iRecv < 0)
                            {
                                UTILS.Log("收到的长度不对：" + iRecv);
                                socket.Close();
                                break;
                            }
                            Byte[] bytes = ReceiveBody(iRecv);
                            bRecv = bytes != null;

                            if (bRecv)
                            {
                                // 解密
                                for (int i = 0; i < iRecv; i++)
                                {
                                    // Undoes the single-byte XOR that SendMessage applies, since
                                    // XOR with the same key restores the original byte.
                                    bytes[i] ^= cryptKey;
                                }
                                //锁加入的队列， Add(bytes)
                                lock (mutex)
                                {
                                    msgList.Add(bytes);
                                }
                                UTILS.Log("收到消息");
                                continue;//收到消息，跳出这次循环
                            }
                        }
                    }
                }
                else if (bRecv)
                {
                    UTILS.Log("收到的标志不对：" + buf[0]);
                }
                else
                    break;
            }
        }
    }

    /// <summary>
    /// Expects buf to hold the whole frame, with bytes 2 to 5 already filled by the caller. It
    /// stamps the two marker bytes and XORs in place everything from offset 6 up to len, so buf is
    /// altered; for len 10, bytes 6 to 9 are scrambled.
    /// </summary>
    public void SendMessage( byte[] buf , int len )
    {
        if (!socket.Connected)
            return;
        buf[0] = 0x08;
        buf[1] = 0x26;

        int pos = 6;
        for (int i = 0; i < len - pos; i++)
        {
            buf[i + pos] ^= cryptKey;
        }

        try
        {
            IAsyncResult result = socket.BeginSend(buf,0,len,SocketFlags.None,new AsyncCallback(SendCallback),socket);
            // Waits up to five seconds for the send; on timeout the socket is closed, so the
            // reader's next receive fails and it reconnects.
            bool success = result.AsyncWaitHandle.WaitOne(5000,true);
            if (!success)
            {
                socket.Close();
                UTILS.Log("链接超时！");
            }
        }
        catch (Exception ex)
        {
            UTILS.Log("connection error:"+ex);
        }
        

    }
    private void SendCallback(IAsyncResult result)
    {
    }
    //关闭socket
    public void Closed()
    {
        lock (mutex)
        {
            // Set under the mutex so the reader cannot create another socket afterwards; closing
            // also unblocks a pending receive, letting the thread reach its closed check.
            closed = true;
            if (socket != null && socket.Connected)
            {
                socket.Shutdown(SocketShutdown.Both);
            }
            socket.Close();
        }
    }

    /// <summary>
    /// Reads exactly nLen bytes in chunks of at most 4096, doubling the result but never past nLen,
    /// and returns null if the link fails. For nLen 10000 the array grows 4096, 8192, 10000; for
    /// nLen 0 it returns an empty array.
    /// </summary>
    private byte[] ReceiveBody(int nLen)
    {
        byte[] bytes = new byte[Math.Min(nLen, 4096)];
        byte[] chunk = new byte[4096];
        int received = 0;
        while (received < nLen)
        {
            int count = Math.Min(chunk.Length, nLen - received);
            if (!Receive(chunk, count))
                return null;
            if (received + count > bytes.Length)
                Array.Resize(ref bytes, (int)Math.Min(nLen, Math.Max((long)bytes.Length * 2, received + count)));
            Array.Copy(chunk, 0, bytes, received, count);
            received += count;
        }
        return bytes;
    }

    /// <summary>
    /// Blocks until exactly nLen bytes fill buf from offset 0; a zero-byte read (peer closed) or an
    /// exception closes the socket and returns false.
    /// </summary>
    private bool Receive(byte[] buf,int nLen )
    {
        try
        {
            int received = 0;
            while (received < nLen)
            {
                int length = socket.Receive(buf, received, nLen - received, SocketFlags.None);
                if (length <= 0)
                {
                    socket.Close();
                    return false;
                }
                received += length;
            }
            return true;
        }
        catch (Exception ex)
        {
            UTILS.Log("connection error:"+ex);
            socket.Close();
        }

        return false;
    }

    /// <summary>
    /// Returns the oldest queued message, or null when none is waiting, so the caller can poll.
    /// </summary>
    public byte[] pullOneMsg()
    {
        byte[] msg = null;
        if (msgList.Count > 0)
        {
            lock (mutex)
            {
                msg = msgList[0];
                msgList.RemoveAt(0);
            }
        }
        return msg;
    }

    public bool isConnected()
    {
        if(socket==null || !socket.Connected)
            return false;

        return true;
    }
}
