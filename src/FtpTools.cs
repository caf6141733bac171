/*
 * Wraps FtpWebRequest for creating a remote directory and uploading a file. Each operation builds
 * its own request through GetRequest with the given credentials and keep-alive turned off, so no
 * connection is reused between calls. MakeDir ignores every error. UploadFile lets request and
 * response errors reach the caller and always closes the local file.
 */
using System.IO;
using System.Net;

namespace ZW.NET
{
    public static class FtpTools
    {
        /// <summary>
        /// FTP请求对象
        /// </summary>
        /// <param name="uri">目标服务器</param>
        public static FtpWebRequest GetRequest(string uri, string username, string password)
        {
            //建立ftp连接
            FtpWebRequest result = (FtpWebRequest)WebRequest.Create(uri);
            result.Credentials = new NetworkCredential(username, password);
            // KeepAlive set to false closes the control connection after the request completes.
            result.KeepAlive = false;
            return result;
        }
        /// <summary>
        /// 建立目录
        /// </summary>
        /// <param name="uri">目标服务器</param>
        public static void MakeDir(string uri, string username, string password)
        {
            // Any failure is swallowed, including one for a directory that already exists, so
            // callers cannot tell success from failure.
            try
            {
                //打开一个FTP连接
                FtpWebRequest request = GetRequest(uri, username, password);
                //指示服务器建立文件夹
                request.Method = "MKD";
                //传输完毕后释放连接
                request.KeepAlive = false;
                //释放资源
                (request.GetResponse() as FtpWebResponse).Close();
            }
            catch { }
        }
        /// <summary>
        /// 上传文件
        /// </summary>
        /// <param name="fileName">源文件</param>
        /// <param name="uri">目标服务器</param>
        public static void UploadFile(string fileName, string uri, string username, string password)
        {
            //打开一个FTP连接
            FtpWebRequest request = GetRequest(uri, username, password);
            //指示服务器上传文件
            request.Method = "STOR";
            //以二进制的方式传输
            request.UseBinary = true;
            //被动发送数据
            request.UsePassive = true;
            //确定源文件是否存在，并且确定源文件的信息(大小)
            FileInfo file_info = new FileInfo(fileName);
            //告诉服务器要传输的内容的大小
            request.ContentLength = file_info.Length;
            //设置传输的缓冲区
            const int BufferSize = 2048;
            // Data is sent in 2048-byte chunks. ContentLength is set from the file size before the
            // request stream is opened.
            byte[] content = new byte[BufferSize];
            //读取几次
            int dataRead;
            //从本机打开该文件
            using (FileStream fs = file_info.OpenRead())
            {
                try
                {
                    //将文件内容写到网络流中，并发送到目标服务器
                    using (Stream rs = request.GetRequestStream())
                    {
                        do
                        {
                            // The loop stops after the first read shorter than the buffer. For
                            // example, a 5000-byte file is sent as 2048 + 2048 + 904 bytes. A
                            // 4096-byte file ends with a final read of 0 bytes, which writes
                            // nothing.
                            dataRead = fs.Read(content, 0, BufferSize);
                            rs.Write(content, 0, dataRead);
                        } while (!(dataRead < BufferSize));
                        //关闭网络流
                        rs.Close();
                    }
                    //读取服务器的应答，上传失败时抛出异常
                    (request.GetResponse() as FtpWebResponse).Close();
                }
                finally
                {
                    // The finally block closes the local file even when the stream or the response
                    // throws. The exception still reaches the caller.
                    fs.Close();
                }
            }
        }
    }
}
