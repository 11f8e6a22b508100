/*
 * Encrypts and decrypts strings with DES using the provider's default CBC mode and PKCS7 padding,
 * and passes ciphertext around as Base64 text. Plain text is UTF-8 encoded before encryption and
 * decoded the same way after it. The one-argument overloads only pass the built-in key and IV to
 * the three-argument ones, so text must be decrypted with the same key and IV it was encrypted
 * with.
 */
using System;
using System.Text;
using System.IO;

namespace Utils
{
    public static class DesUtil
    {
        /// <summary>
        /// Used as key and IV by the one-argument overloads; like any key or IV passed in, each
        /// must encode to the 8 bytes DES takes.
        /// </summary>
        private static readonly string DefaultKey = "CHANGEME";
        private static readonly string DefaultIV = "CHANGEIV";


        /// <summary>
        /// 加密(建议将明文加密后的密文发送给Des解密者)
        /// </summary>
        /// <param name="data">明文</param>
        /// <returns>密文</returns>
        public static string DESEncrypt(string data)
        {
            return DESEncrypt(data, DefaultKey, DefaultIV);//将明文变成密文
        }

        /// <summary>
        /// 解密(建议接收加密者发送过来的密文。如果接收明文将会发生错误)
        /// </summary>
        /// <param name="data">密文</param>
        /// <returns>明文</returns>
        public static string DESDecrypt(string data)
        {
            return DESDecrypt(data, DefaultKey, DefaultIV);//将密文变成明文
        }

        /// <summary>
        /// 对称算法加密
        /// </summary>
        /// <param name="data">明文</param>
        /// <param name="key">密钥</param>
        /// <param name="iv">初始化向量</param>
        /// <returns>密文</returns>
        public static string DESEncrypt(string data, string key, string iv)
        {
            // Key and IV are the raw UTF-8 bytes of the strings; any length other than 8 bytes
            // makes CreateEncryptor throw.
            byte[] keyBytes = System.Text.Encoding.UTF8.GetBytes(key);
            byte[] ivBytes = System.Text.Encoding.UTF8.GetBytes(iv);

            System.Security.Cryptography.DESCryptoServiceProvider cryptography = new System.Security.Cryptography.DESCryptoServiceProvider();

            MemoryStream mStream = new MemoryStream();//内存流
            System.Security.Cryptography.CryptoStream cStream = new System.Security.Cryptography.CryptoStream(mStream, cryptography.CreateEncryptor(keyBytes, ivBytes), System.Security.Cryptography.CryptoStreamMode.Write);//加密流
            StreamWriter sWriter = new StreamWriter(cStream, System.Text.Encoding.UTF8);//写入加密流
            sWriter.Write(data);//写入明文
            sWriter.Flush();//清空
            // FlushFinalBlock writes the padded last block; without it the output would lack its
            // final block.
            cStream.FlushFinalBlock();
            sWriter.Flush();

            // GetBuffer can be longer than the data written, so only the first Length bytes are
            // encoded.
            return Convert.ToBase64String(mStream.GetBuffer(), 0, (int)mStream.Length);//输出流转换成字符串返回
        }

        //解密(对称算法中，将密文变成明文的过程)

        /// <summary>
        /// 对称性解密
        /// </summary>
        /// <param name="data">密文</param>
        /// <param name="key">密钥(加密的密钥)</param>
        /// <param name="iv">初始化矢量(加密的密钥)</param>
        /// <returns>明文</returns>
        public static string DESDecrypt(string data, string key, string iv)
        {
            #region 检验IV和Key 要与加密时的相同，不同解密失败(有时候不报错，解密后的字符和原字符不相同)

            byte[] keyBytes = System.Text.Encoding.UTF8.GetBytes(key);
            byte[] ivBytes = System.Text.Encoding.UTF8.GetBytes(iv);

            #endregion

            byte[] dataByteArray;
            try
            {
                dataByteArray = Convert.FromBase64String(data);//将密文转换成字节数组
            }
            catch (Exception)
            {
                // Text that is not valid Base64 gives null instead of an exception.
                return null;
            }

            System.Security.Cryptography.DESCryptoServiceProvider desProvider = new System.Security.Cryptography.DESCryptoServiceProvider();
            MemoryStream mStream = new MemoryStream(dataByteArray);//将字节数组转换成输入流
            System.Security.Cryptography.CryptoStream cStream = new System.Security.Cryptography.CryptoStream(mStream, desProvider.CreateDecryptor(keyBytes, ivBytes), System.Security.Cryptography.CryptoStreamMode.Read);//将输入流解密
            StreamReader sReader = new StreamReader(cStream, System.Text.Encoding.UTF8);//将解密后流中读出明文

            // With valid Base64 but a wrong key or IV, reading can still throw when the padding
            // does not check out.
            return sReader.ReadToEnd();//返回明文
        }
    }
}
