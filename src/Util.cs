/*
 * Hashes a file's content with MD5 while streaming it and returns 32 lowercase hex characters; a
 * missing file throws from File.OpenRead.
 */
using System;
using System.IO;
using System.Security.Cryptography;

namespace LuaFramework
{
    public static class Util
    {
        /// <summary>
        /// 文件的MD5: 小写十六进制
        /// </summary>
        public static string md5file(string file)
        {
            using (FileStream fs = File.OpenRead(file))
            {
                return Convert.ToHexStringLower(MD5.HashData(fs));
            }
        }
    }
}
