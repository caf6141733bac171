/*
 * Exchanges lists of strings with a TCP server in one request and one reply. Each list is
 * serialized with BinaryWriter, sent as a single frame of a 4-byte length plus payload by
 * SendVarData, and the reply frame read by RecieveVarData is decoded back with BinaryReader.
 * GetValue, SetValue and GetItems treat a list as key-tab-value header lines, then a "#" line,
 * then item lines. CodeServer repeats the same exchange against a configured server on a fixed
 * port.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace ZW.NET
{
    public static class SocketTools
    {
        /// <summary>
        /// 字符串发送到服务器 并返回服务器发送的字符串
        /// </summary>
        /// <param name="serverIP">服务器IP</param>
        /// <param name="port">端口</param>
        /// <param name="sendMsg">发送的字符串</param>
        /// <returns></returns>
        public static List<string> SendMsg(string serverIP, string port, List<string> sendMsg)
        {
            // Holds the decoded reply, or after any failure a single "Message" entry that GetValue
            // with key "Message" can read.
            List<string> msgFromServer = new List<string>();
            //创建Socket.  
            Socket socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            // Disabling Nagle's algorithm sends the small header and payload without buffering
            // delay.
            socket.NoDelay = true;

            //创建服务端的IP和端口  
            IPEndPoint endPoint = new IPEndPoint(IPAddress.Parse(serverIP), int.Parse(port));
            //利用创建的Socket来关联指定的服务端IP和端口  
            try
            {
                // Address and port are parsed before this try, so a malformed IP or port throws to
                // the caller instead of yielding the error entry.
                socket.Connect(endPoint);

                // 将字符串写入到MemoryStream中，然后使用它的byte数组发送  
                byte[] data;
                using (MemoryStream ms = new MemoryStream())
                {
                    using (BinaryWriter bw = new BinaryWriter(ms))
                    {
                        for (int i = 0; i < sendMsg.Count; i++)
                        {
                            // BinaryWriter prefixes each string with its UTF-8 byte count as a
                            // 7-bit varint, e.g. "AB" becomes 02 41 42, the layout
                            // BinaryReader.ReadString expects.
                            bw.Write(sendMsg[i]);
                        }
                    }
                    data = ms.ToArray();
                }
                SendVarData(socket, data);

                // A null reply, from the peer closing early, makes the Length read throw and lands
                // in the catch.
                byte[] recieved = RecieveVarData(socket);
                int recievedLength = recieved.Length;

                // 和发送时一样，使用MemoryStream和BinaryReader来读取string数组。  
                using (MemoryStream ms = new MemoryStream(recieved, 0, recievedLength))
                {
                    using (BinaryReader br = new BinaryReader(ms))
                    {
                        // Reads strings until the buffer is used up; a truncated string throws and
                        // is handled by the catch as well.
                        while (ms.Position < ms.Length)
                        {
                            msgFromServer.Add(br.ReadString());
                        }
                    }
                }

                socket.Shutdown(SocketShutdown.Both);
                socket.Close();
            }
            catch
            {
                socket.Close();
                msgFromServer = new List<string>();
                msgFromServer.Add("Message" + "\t" + "服务器无法连接");
            }
            return msgFromServer;
        }

        /// <summary>  
        /// 发送变长数据  
        /// </summary>  
        /// <param name="s">Socket实例对象</param>  
        /// <param name="data">要发送的数据</param>  
        /// <returns>发送数据长度</returns>  
        public static int SendVarData(this Socket s, byte[] data)
        {
            int total = 0;
            int size = data.Length;
            int dataleft = size;
            int sent;

            // The header is the payload length in the machine's byte order, e.g. 0A 00 00 00 for
            // 10 bytes on a little-endian machine, so both ends must share that order.
            byte[] datasize = new byte[4];
            datasize = BitConverter.GetBytes(size);
            sent = s.Send(datasize);

            // Send may accept fewer bytes than asked, so the loop continues from offset total
            // until all are written; the returned count excludes the 4 header bytes.
            while (total < size)
            {
                sent = s.Send(data, total, dataleft, SocketFlags.None);
                total += sent;
                dataleft -= sent;
            }
            return total;
        }
        /// <summary>  
        /// 接受变长数据  
        /// </summary>  
        /// <param name="s">Socket实例对象</param>  
        /// <returns>接受的数据</returns>  
        public static byte[] RecieveVarData(this Socket s)
        {
            int total = 0;
            int recv;
            byte[] datasize = new byte[4];

            //长度头可能分几次到达，读满4字节
            for (int got = 0; got < 4; got += recv)
            {
                // Each pass asks only for the header bytes still missing; a 0 means the peer
                // closed before the header was complete.
                recv = s.Receive(datasize, got, 4 - got, SocketFlags.None);
                if (recv == 0)
                {
                    return null;
                }
            }
            int size = BitConverter.ToInt32(datasize, 0);
            int dataleft = size;
            // A size of 0 yields an empty array and skips the loop.
            byte[] data = new byte[size];

            while (total < size)
            {
                recv = s.Receive(data, total, dataleft, SocketFlags.None);
                // A close mid-payload discards the partial buffer and returns null rather than a
                // short array.
                if (recv == 0)
                {
                    data = null;
                    break;
                }
                total += recv;
                dataleft -= recv;
            }
            return data;
        }

        /// <summary>
        /// Searches only the header part, stopping at the first "#" line; matching key plus tab
        /// keeps "Code" from matching "CodeNo". Returns the field after the first tab, e.g.
        /// "Name\tBolt\tM8" gives "Bolt"; a missing key gives "".
        /// </summary>
        public static string GetValue(this List<string> listMsg, string key)
        {
            string value = "";
            for (int i = 0; i < listMsg.Count; i++)
            {
                if (listMsg[i] == "#")
                {
                    break;
                }
                if (StringTools.Left(listMsg[i], key.Length + 1) == key + "\t")
                {
                    value = listMsg[i].Split("\t".ToCharArray())[1];
                    break;
                }
            }
            return value;
        }

        /// <summary>
        /// Rewrites the first matching header line as key, tab, value, dropping any further tab
        /// fields; when the key is absent nothing is added.
        /// </summary>
        public static void SetValue(this List<string> listMsg, string key, string value)
        {
            for (int i = 0; i < listMsg.Count; i++)
            {
                if (listMsg[i] == "#")
                {
                    break;
                }
                if (StringTools.Left(listMsg[i], key.Length + 1) == key + "\t")
                {
                    listMsg[i] = key + "\t" + value;
                    break;
                }
            }
        }
        /// <summary>
        /// Returns every line after the first "#", e.g. {"A\t1", "#", "x", "y"} gives {"x", "y"};
        /// later "#" lines count as items, and a list without "#" gives an empty list.
        /// </summary>
        public static List<string> GetItems(this List<string> listMsg)
        {
            List<string> items = new List<string>();

            bool jumpOut = false;
            for (int i = 0; i < listMsg.Count; i++)
            {
                if (jumpOut)
                {
                    items.Add(listMsg[i]);
                }
                if (listMsg[i] == "#")
                {
                    jumpOut = true;
                }
            }
            return items;
        }
    }

    /// <summary>
    /// Same exchange as SocketTools.SendMsg, sent to the CODESERVER address from PathTools on port
    /// 8091.
    /// </summary>
    public static class CodeServer
    {
        public static List<string> SendMsg(List<string> sendMsg)
        {
            List<string> msgFromServer = new List<string>();
            string serverIP = PathTools.GetServer("CODESERVER", "192.168.0.123");
            //创建Socket.  
            Socket socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            socket.NoDelay = true;

            //创建服务端的IP和端口  
            IPEndPoint endPoint = new IPEndPoint(IPAddress.Parse(serverIP), int.Parse("8091"));
            //利用创建的Socket来关联指定的服务端IP和端口  
            try
            {
                socket.Connect(endPoint);

                // 将字符串写入到MemoryStream中，然后使用它的byte数组发送  
                byte[] data;
                using (MemoryStream ms = new MemoryStream())
                {
                    using (BinaryWriter bw = new BinaryWriter(ms))
                    {
                        for (int i = 0; i < sendMsg.Count; i++)
                        {
                            bw.Write(sendMsg[i]);
                        }
                    }
                    data = ms.ToArray();
                }
                SocketTools.SendVarData(socket, data);

                byte[] recieved = SocketTools.RecieveVarData(socket);
                int recievedLength = recieved.Length;

                // 和发送时一样，使用MemoryStream和BinaryReader来读取string数组。  
                using (MemoryStream ms = new MemoryStream(recieved, 0, recievedLength))
                {
                    using (BinaryReader br = new BinaryReader(ms))
                    {
                        while (ms.Position < ms.Length)
                        {
                            msgFromServer.Add(br.ReadString());
                        }
                    }
                }

                socket.Shutdown(SocketShutdown.Both);
                socket.Close();
            }
            catch
            {
                // No error entry is added, so a failure shows up as an empty list, or as the
                // strings decoded before it.
                socket.Close();
            }
            return msgFromServer;
        }
    }

}
