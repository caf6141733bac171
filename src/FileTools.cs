/*
 * Offers file-system helpers. One copies a file only when the target is missing or has a different
 * last-write time. Two others walk a folder tree breadth-first and collect file paths, with an
 * optional case-insensitive extension filter. The last two read and write text files line by line
 * in the system default encoding, so their output and input match. The copy helper and the tree
 * walk swallow exceptions, so failures show up only as skipped files or folders.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace ZW.NET
{
    public static class FileTools
    {
        /// <summary>
        /// 更新或创建文件
        /// </summary>
        /// <param name="sourceFileName">源文件</param>
        /// <param name="destFileName">目标文件</param>
        /// <param name="fileAttributes">目标文件属性</param>
        public static void UpdateFile(string sourceFileName, string destFileName, FileAttributes fileAttributes = FileAttributes.Normal)
        {
            //如果源文件夹中文件存在
            if (File.Exists(sourceFileName))
            {
                //如果目标文件夹中文件也存在
                if (File.Exists(destFileName))
                {
                    // Only the last-write times are compared, not size or content. A target with
                    // the same timestamp is left alone even if its content differs.
                    FileInfo source = new FileInfo(sourceFileName);
                    FileInfo dest = new FileInfo(destFileName);

                    //如果文件的最后修改日期不一样
                    if (source.LastWriteTime != dest.LastWriteTime)
                    {
                        // The target's attributes are reset to Normal before the overwrite,
                        // because File.Copy cannot overwrite a read-only target. Any failure in
                        // this block is swallowed and leaves the existing target as it was.
                        try
                        {
                            //重置目标文件属性
                            File.SetAttributes(destFileName, FileAttributes.Normal);
                            //用同名称覆盖拷贝，拷贝失败时保留原文件
                            File.Copy(sourceFileName, destFileName, true);
                            // The requested attributes are applied only after a successful copy.
                            // The default, Normal, clears flags such as read-only.
                            File.SetAttributes(destFileName, fileAttributes);
                        }
                        catch { }
                    }
                }
                else
                {
                    //如果不存在就直接拷贝过去
                    try
                    {
                        // Without the overwrite flag this copy fails if the target appears in the
                        // meantime. That failure is swallowed.
                        File.Copy(sourceFileName, destFileName);
                        File.SetAttributes(destFileName, fileAttributes);
                    }
                    catch { }
                }
            }
        }
        /// <summary>
        /// 获取所有指定类型的文件 性能低，可通过指定输出文件数量限制范围
        /// </summary>
        /// <param name="path">根目录</param>
        /// <param name="extension">扩展名</param>
        /// <param name="limit">限制数量</param>
        public static List<string> GetFiles(string path, string extension, int limit)
        {
            List<string> files = new List<string>();
            // An empty extension returns an empty list rather than every file.
            if (extension.Length == 0)
            {
                return files;
            }
            // The limit is applied to the unfiltered walk. For example, with limit 100, up to 101
            // files of any type are gathered first and then filtered, so fewer matches than the
            // limit may come back even when more exist deeper in the tree.
            List<string> fs = GetFiles(path, limit);
            for (int i = 0; i < fs.Count; i++)
            {
                // The last extension.Length + 1 characters are compared with the dot-prefixed
                // extension, both upper-cased. For extension "dwg", the last 4 characters must
                // equal ".DWG", so "a.Dwg" matches.
                if (StringTools.Right(fs[i], extension.Length + 1).ToUpper() == "." + extension.ToUpper())
                {
                    files.Add(fs[i]);
                }
            }
            return files;
        }
        /// <summary>
        /// 获取所有文件 性能低，可通过指定输出文件数量限制范围
        /// </summary>
        /// <param name="path">根目录</param>
        /// <param name="limit">限制数量</param>
        public static List<string> GetFiles(string path, int limit)
        {
            //创建文件列表
            List<string> fileList = new List<string>();
            // A limit of zero or less returns an empty list without touching the disk.
            if (limit <= 0)
            {
                return fileList;
            }
            //获取待查找文件夹列表
            List<string> folderList = new List<string>();
            folderList.Add(path);
            //创建子文件夹列表
            List<string> subfolderList;
            // Each pass lists every folder of one depth level and collects their subfolders for
            // the next pass. The loop ends when a level has no subfolders.
            while (folderList.Count > 0)
            {
                //初始化子文件夹列表
                subfolderList = new List<string>();
                //遍历待查找的文件夹列表
                for (int i = 0; i < folderList.Count; i++)
                {
                    try
                    {
                        //获取该文件夹下的所有文件
                        string[] subFileList = Directory.GetFiles(folderList[i]);
                        //获取该文件夹下的所有子文件夹
                        string[] subFolderList = Directory.GetDirectories(folderList[i]);
                        //添加该文件夹下的所有文件
                        foreach (string item in subFileList)
                        {
                            fileList.Add(item);
                            // The check is strictly greater-than, so the walk stops after limit +
                            // 1 files. For example, limit 3 returns 4 paths. A partly listed
                            // folder ends the walk immediately.
                            if (fileList.Count > limit)
                            {
                                return fileList;
                            }
                        }
                        //添加该文件夹下的所有子文件夹
                        foreach (string item in subFolderList)
                        {
                            subfolderList.Add(item);
                        }
                    }
                    catch
                    {
                    }
                }
                //清除当前文件列表下所有元素
                folderList.Clear();
                // Both file and subfolder names are read before any file is added. A folder whose
                // listing throws therefore contributes nothing, and its subtree is skipped.
                folderList = subfolderList;
            }
            return fileList;
        }
        /// <summary>
        /// 读取文本
        /// </summary>
        /// <param name="fileName">文件</param>
        /// <returns></returns>
        public static List<string> ReadTXT(string fileName)
        {
            List<string> lines = new List<string>();
            // A missing file yields an empty list, the same as an empty file.
            if (File.Exists(fileName))
            {
                //创建一个和该路径相关的文件  
                StreamReader sr = new StreamReader(fileName, Encoding.Default);
                string line;
                while ((line = sr.ReadLine()) != null)
                {
                    lines.Add(line);
                }
                sr.Close();
                sr.Dispose();
            }
            return lines;
        }
        /// <summary>
        /// 转存文本
        /// </summary>
        /// <param name="lines">文本</param>
        /// <param name="fileName">文件</param>
        public static void WriteTXT(this List<string> lines, string fileName)
        {
            // The append argument is false, so an existing file is overwritten. Encoding.Default
            // matches ReadTXT, so text written here reads back unchanged.
            using (StreamWriter writer = new StreamWriter(fileName, false, Encoding.Default))
            {
                for (int i = 0; i < lines.Count; i++)
                {
                    writer.WriteLine(lines[i]);
                }
            }
        }
    }
}
