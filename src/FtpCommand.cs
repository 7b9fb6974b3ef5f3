/*
 * Holds FTP command words as string constants. Commands that take an argument end in a space, so a
 * caller can append a path or name directly.
 */
using System.Net.Sockets;
namespace Update
{
    class FtpCommand
    {
        public const string USER = "USER ";     //指定用户名
        public const string PASS = "PASS ";     //指定用户密码
        public const string CWD = "CWD ";      //改变工作目录
        public const string NLST = "NLST ";     //获得目录列表
        /// <summary>
        /// PASV asks the server for an address to open the data connection to. This is used before
        /// listing and file transfers.
        /// </summary>
        public const string PASV = "PASV";      //设置被动模式
        public const string STOR = "STOR ";     //上传文件
        public const string RETR = "RETR ";     //下载文件
        public const string TYPEI = "TYPE I";  //以二进制方式传输数据
        public const string TYPEA = "TYPE A";   //以ASCII方式传输数据
        public const string SIZE = "SIZE ";     //获得指定文件的字节数
        public const string DELE = "DELE ";     //删除文件
        public const string MKD = "MKD ";      //创建目录
        public const string RMD = "RMD ";      //删除目录
        public const string RNFR = "RNFR ";     //重命名前
        public const string RNTO = "RNTO ";     //重命名后
        public const string QUIT = "QUIT ";     //退出                
    }
}
