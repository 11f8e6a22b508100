/*
 * Creates and extracts ZIP archives with SharpZipLib and checks a file's leading bytes against a
 * stored signature. ZipFile and ZipFiles stream sources into flat archive entries at a chosen
 * compression level, and ZipFiles writes every source into one archive. UnZipFile recreates each
 * file entry beneath a target directory and skips entries that resolve outside it. IsZipFile reads
 * only the first two bytes.
 */
using ICSharpCode.SharpZipLib.Zip;
using System;
using System.Collections.Generic;
using System.IO;

namespace Utils
{
    public static class ZipUtil
    {
        /// <summary>
        /// IsZipFile compares against this string: the decimal values of the first two bytes,
        /// written one after the other.
        /// </summary>
        public const string ZipFileType = "8075";

        public const string RARFileType = "8297";

        /// <summary>  
        /// 压缩单文件  
        /// </summary>  
        /// <param name="sourceFileName">被压缩的文件名称</param>  
        /// <param name="zipedFile">压缩后的文件名称</param>  
        /// <param name="level">压缩等级</param>  
        public static void ZipFile(string sourceFileName, string zipedFile, int level = 9)
        {
            // A missing source file is ignored without error, and no archive is created.
            if (!File.Exists(sourceFileName))
            {
                return;
            }

            using (FileStream sourceStream = File.OpenRead(sourceFileName))
            {
                using (ZipOutputStream zipStream = new ZipOutputStream(File.Create(zipedFile)))
                {
                    // The entry is named by file name alone, so the archive holds no folder
                    // structure.
                    ZipEntry entry = new ZipEntry(Path.GetFileName(sourceFileName));
                    zipStream.PutNextEntry(entry);
                    zipStream.SetLevel(level);
                    int length = 1024 * 4;
                    byte[] buffer = new byte[length];
                    // Copies in 4 KB chunks until the running count equals the source length.
                    // Example: a 10,000-byte file is read as 4096, then 8192, then 10,000 bytes in
                    // total.
                    int size = sourceStream.Read(buffer, 0, buffer.Length);
                    zipStream.Write(buffer, 0, size);
                    while (size < sourceStream.Length)
                    {
                        int readSize = sourceStream.Read(buffer, 0, buffer.Length);
                        zipStream.Write(buffer, 0, readSize);
                        size += readSize;
                    }
                    // Finish writes the archive's closing directory, and an archive without it
                    // cannot be opened.
                    zipStream.Finish();
                    zipStream.Close();
                }
            }
        }



        /// <summary>  
        /// 压缩目录  
        /// </summary> 
        /// <param name="sourceFiles">源文件集合</param>  
        /// <param name="zipedFile">压缩后的文件名称</param>  
        /// <param name="level">压缩等级</param>  
        public static void ZipFiles(List<string> sourceFiles, string zipedFile, int level = 9)
        {

            // Every source becomes a flat entry in one archive, so two sources with the same file
            // name give two entries with the same name. A source that can't be opened throws and
            // ends the loop.
            using (ZipOutputStream zipStream = new ZipOutputStream(File.Create(zipedFile)))
            {
                foreach (var sourceFile in sourceFiles)
                {
                    using (FileStream sourceStream = File.OpenRead(sourceFile))
                    {
                        ZipEntry entry = new ZipEntry(Path.GetFileName(sourceFile));
                        zipStream.PutNextEntry(entry);
                        zipStream.SetLevel(level);
                        int length = 1024 * 4;
                        byte[] buffer = new byte[length];
                        int size = sourceStream.Read(buffer, 0, buffer.Length);
                        zipStream.Write(buffer, 0, size);
                        while (size < sourceStream.Length)
                        {
                            int readSize = sourceStream.Read(buffer, 0, buffer.Length);
                            zipStream.Write(buffer, 0, readSize);
                            size += readSize;
                        }
                    }
                }
                zipStream.Finish();
                zipStream.Close();
            }
        }


        /// <summary>  
        /// 解压文件  
        /// </summary>  
        /// <param name="sourceFilePath">需要解压的文件</param>  
        /// <param name="targetDirectory">解压到的目录</param>  
        public static void UnZipFile(string sourceFilePath, string targetDirectory)
        {

            // An empty target means the process's current directory. The base path is made
            // absolute and given a trailing separator so that the prefix test below cannot match a
            // sibling folder, such as "out2" for "out".
            string baseDirectory = string.IsNullOrEmpty(targetDirectory)
                ? Directory.GetCurrentDirectory()
                : Path.GetFullPath(targetDirectory);
            if (!baseDirectory.EndsWith(Path.DirectorySeparatorChar.ToString()))
            {
                baseDirectory += Path.DirectorySeparatorChar;
            }

            //读取压缩文件(zip文件),准备解压缩  
            using (ZipInputStream zipStream = new ZipInputStream(File.OpenRead(sourceFilePath)))
            {
                ZipEntry entry;
                while ((entry = zipStream.GetNextEntry()) != null)
                {
                    // Directory entries are skipped; folders are created only for the files they
                    // contain, so empty folders in the archive are not recreated.
                    if (entry.Name.EndsWith("/"))//文件夹
                        continue;
                    string filePath = Path.GetFullPath(Path.Combine(baseDirectory, entry.Name));
                    // An entry whose resolved path falls outside the base, for example "../x.txt",
                    // is skipped and not written.
                    if (!filePath.StartsWith(baseDirectory, StringComparison.OrdinalIgnoreCase))
                        continue;

                    //创建文件目录  
                    string directoryPath = Path.GetDirectoryName(filePath);
                    if (!Directory.Exists(directoryPath))
                    {
                        Directory.CreateDirectory(directoryPath);
                    }

                    // An existing file at the path is overwritten. Data is copied in 4 KB reads
                    // until the entry stream returns 0 at the entry's end.
                    using (FileStream streamWriter = File.Create(filePath))
                    {
                        int size = 0;
                        byte[] data = new byte[4096];
                        while (true)
                        {
                            size = zipStream.Read(data, 0, data.Length);
                            if (size > 0)
                            {
                                streamWriter.Write(data, 0, size);
                            }
                            else
                            {
                                break;
                            }
                        }
                        streamWriter.Close();
                    }
                }
                zipStream.Close();
            }
        }

        /// <summary>
        /// 判断文件是否Zip文件
        /// </summary>
        public static bool IsZipFile(string filePath)
        {
            var fileCode = string.Empty;
            using (FileStream fs = File.OpenRead(filePath))
            {

                // ReadByte returns -1 past the end of the file, so a file shorter than two bytes
                // yields a string such as "-1-1" and the check returns false.
                int cache = fs.ReadByte();
                fileCode += cache.ToString();
                cache = fs.ReadByte();
                fileCode += cache.ToString();

            }
            return fileCode.Equals(ZipFileType);

        }
    }
}
