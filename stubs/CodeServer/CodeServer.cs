// Stand-in for the code database server that ZW.NET's CodeServer.SendMsg (src/SocketTools.cs) talks to
// on port 8091: answers the DB_By_Code and DB_By_Codes requests from a tab-separated codes file
// (Code, Description, Valid) instead of the real database. Listens on 127.0.0.1 only.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace CodeServerStub
{
    public class CodeRow
    {
        public string Code;
        public string Description;
        public string Valid;
    }

    public static class CodeServer
    {
        public const int DefaultPort = 8091;

        public static int Main(string[] args)
        {
            if (args.Length < 1 || args.Length > 2)
            {
                Console.WriteLine("usage: mono codeserver.exe <codes file> [port]");
                return 1;
            }

            int port = DefaultPort;
            if (args.Length == 2 && !int.TryParse(args[1], out port))
            {
                Console.WriteLine("bad port: " + args[1]);
                return 1;
            }

            if (!File.Exists(args[0]))
            {
                Console.WriteLine("codes file not found: " + args[0]);
                return 1;
            }

            Serve(args[0], port);
            return 0;
        }

        /// <summary>
        /// Starts the server and blocks for good (the console program).
        /// </summary>
        public static void Serve(string codesFile, int port)
        {
            TcpListener listener = Start(codesFile, port);
            Console.WriteLine("codeserver listening on " + listener.LocalEndpoint + " (" + codesFile + ")");
            Thread.Sleep(Timeout.Infinite);
        }

        /// <summary>
        /// Loads the codes file, listens on 127.0.0.1:port (0 picks a free port) and answers on a
        /// background thread, one thread per connection. Stop() on the returned listener ends it.
        /// </summary>
        public static TcpListener Start(string codesFile, int port)
        {
            Dictionary<string, CodeRow> codes = LoadCodes(codesFile);

            TcpListener listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();

            Thread acceptThread = new Thread(() => AcceptLoop(listener, codes));
            acceptThread.IsBackground = true;
            acceptThread.Start();

            return listener;
        }

        /// <summary>
        /// Reads the codes file (UTF-8, header line first). Lines with an empty or "#" code are
        /// skipped; a missing Valid is taken as Y. A later line with the same code wins.
        /// </summary>
        public static Dictionary<string, CodeRow> LoadCodes(string codesFile)
        {
            Dictionary<string, CodeRow> codes = new Dictionary<string, CodeRow>();
            string[] lines = File.ReadAllLines(codesFile, Encoding.UTF8);

            for (int i = 1; i < lines.Length; i++)
            {
                string[] fields = lines[i].Split('\t');
                string code = fields[0].Trim();
                if (code == "" || code.StartsWith("#", StringComparison.Ordinal))
                {
                    continue;
                }

                CodeRow row = new CodeRow();
                row.Code = code;
                row.Description = fields.Length > 1 ? fields[1].Trim() : "";
                row.Valid = fields.Length > 2 ? fields[2].Trim().ToUpper() : "";
                if (row.Valid != "N")
                {
                    row.Valid = "Y";
                }
                codes[code] = row;
            }
            return codes;
        }

        /// <summary>
        /// Builds the reply strings for one request (the strings the client wrote).
        /// </summary>
        public static List<string> Answer(Dictionary<string, CodeRow> codes, List<string> request)
        {
            List<string> reply = new List<string>();
            string pr = GetValue(request, "PR");

            if (pr == "DB_By_Code")
            {
                string code = GetValue(request, "Code").Trim();
                CodeRow row;
                if (codes.TryGetValue(code, out row))
                {
                    reply.Add("Code\t" + row.Code);
                    reply.Add("Description\t" + row.Description);
                    reply.Add("Valid\t" + row.Valid);
                    reply.Add("Message\tOK");
                }
                else
                {
                    reply.Add("Code\t" + code);
                    reply.Add("Description\t");
                    reply.Add("Valid\tN");
                    reply.Add("Message\t" + (code == "" ? "编码为空" : "编码不存在"));
                }
                reply.Add("#");
            }
            else if (pr == "DB_By_Codes")
            {
                reply.Add("Message\tOK");
                reply.Add("#");

                // "#" 之后每个字符串是一个编码，查不到的编码不回行
                bool inCodeList = false;
                for (int i = 0; i < request.Count; i++)
                {
                    if (inCodeList)
                    {
                        CodeRow row;
                        if (codes.TryGetValue(request[i].Trim(), out row))
                        {
                            reply.Add("Code\t" + row.Code + "\tDescription\t" + row.Description + "\tValid\t" + row.Valid);
                        }
                    }
                    if (request[i] == "#")
                    {
                        inCodeList = true;
                    }
                }
            }
            else
            {
                reply.Add("Message\t未知请求: " + pr);
                reply.Add("#");
            }
            return reply;
        }

        private static void AcceptLoop(TcpListener listener, Dictionary<string, CodeRow> codes)
        {
            while (true)
            {
                TcpClient client;
                try
                {
                    client = listener.AcceptTcpClient();
                }
                catch
                {
                    // listener.Stop() 之后退出
                    return;
                }

                Thread thread = new Thread(() => HandleClient(client, codes));
                thread.IsBackground = true;
                thread.Start();
            }
        }

        private static void HandleClient(TcpClient client, Dictionary<string, CodeRow> codes)
        {
            try
            {
                Socket socket = client.Client;
                socket.NoDelay = true;

                byte[] recieved = RecieveVarData(socket);
                if (recieved == null)
                {
                    return;
                }

                // 和客户端一样，使用MemoryStream和BinaryReader来读取string数组
                List<string> request = new List<string>();
                using (MemoryStream ms = new MemoryStream(recieved))
                {
                    using (BinaryReader br = new BinaryReader(ms))
                    {
                        while (ms.Position < ms.Length)
                        {
                            request.Add(br.ReadString());
                        }
                    }
                }

                List<string> reply = Answer(codes, request);

                // 将字符串写入到MemoryStream中，然后使用它的byte数组发送
                byte[] data;
                using (MemoryStream ms = new MemoryStream())
                {
                    using (BinaryWriter bw = new BinaryWriter(ms))
                    {
                        for (int i = 0; i < reply.Count; i++)
                        {
                            bw.Write(reply[i]);
                        }
                    }
                    data = ms.ToArray();
                }
                SendVarData(socket, data);
                socket.Shutdown(SocketShutdown.Send);
            }
            catch (Exception ex)
            {
                Console.WriteLine("codeserver: " + ex.Message);
            }
            finally
            {
                client.Close();
            }
        }

        /// <summary>
        /// 发送变长数据：4字节长度（小端）+ 数据
        /// </summary>
        public static int SendVarData(Socket s, byte[] data)
        {
            int total = 0;
            int size = data.Length;
            int dataleft = size;
            int sent;

            byte[] datasize = BitConverter.GetBytes(size);
            sent = s.Send(datasize);

            while (total < size)
            {
                sent = s.Send(data, total, dataleft, SocketFlags.None);
                total += sent;
                dataleft -= sent;
            }
            return total;
        }

        /// <summary>
        /// 接受变长数据：先读4字节长度，再读数据；连接提前关闭时返回null
        /// </summary>
        public static byte[] RecieveVarData(Socket s)
        {
            byte[] datasize = new byte[4];
            if (!RecieveAll(s, datasize))
            {
                return null;
            }

            int size = BitConverter.ToInt32(datasize, 0);
            if (size < 0 || size > 16 * 1024 * 1024)
            {
                return null;
            }

            byte[] data = new byte[size];
            if (!RecieveAll(s, data))
            {
                return null;
            }
            return data;
        }

        private static bool RecieveAll(Socket s, byte[] buffer)
        {
            int total = 0;
            while (total < buffer.Length)
            {
                int recv = s.Receive(buffer, total, buffer.Length - total, SocketFlags.None);
                if (recv == 0)
                {
                    return false;
                }
                total += recv;
            }
            return true;
        }

        // 同 SocketTools.GetValue：在 "#" 之前找 key\t 开头的字符串
        private static string GetValue(List<string> listMsg, string key)
        {
            for (int i = 0; i < listMsg.Count; i++)
            {
                if (listMsg[i] == "#")
                {
                    break;
                }
                if (listMsg[i].StartsWith(key + "\t", StringComparison.Ordinal))
                {
                    return listMsg[i].Split('\t')[1];
                }
            }
            return "";
        }
    }
}
