/*
 * Reads archives from an FTP server by listing the names of save files in the root directory and
 * downloading each file into an in-memory cache keyed by archive name. It then decodes the cached
 * bytes with the zip format of Compress7zArchiveDataRW. Network calls finish on task continuations
 * and report through IRequestCallback. ReadAllDataBlockGroup chains the downloads one after
 * another and blocks its own thread until the chain ends, and Read yields blocks only for names
 * that Preload has already cached.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using FrameworkNs;
using FrameworkNs.ArchiveNs;
using FrameworkNs.FileSystemNs;
using UnityEngine;

namespace ProjectSchoolNs.ArchiveNs
{
    public class FTPArchiveDataReader : IArchiveDataReader
    {
        protected string host;
        public string Host
        {
            get => host;
            set => host = value;
        }
        protected string username;
        public string Username
        {
            get => username;
            set => username = value;
        }
        protected string password;
        public string Password
        {
            get => password;
            set => password = value;
        }

        protected Compress7zArchiveDataRW compress7ZArchiveDataRW;
        /// <summary>
        /// Entries are never removed, so a later Preload of the same name returns without
        /// contacting the server.
        /// </summary>
        protected Dictionary<string, byte[]> fileBytesDict = new Dictionary<string, byte[]>();

        public FTPArchiveDataReader(string host, string username, string password)
        {
            this.host = host;
            this.username = username;
            this.password = password;
        }

        /// <summary>
        /// 获取远程存档文件名列表
        /// </summary>
        public virtual IEnumerable<DataBlockGroup> ReadAllDataBlockGroup(IList<Type> preloadArchiveDataTypes)
        {
            // Set by the last step of the download chain or by a listing failure; the wait loop
            // below polls it.
            bool b = false;
            var dataBlockGroups = new List<DataBlockGroup>();
            this.GetAllRemoteArchiveNames(new RequestCallback<List<string>>(list =>
            {
                // Reversed so that taking from the end in Download handles names in the server's
                // listing order.
                list.Reverse();
                // Each download's success or failure callback starts the next one, so only one
                // transfer runs at a time; an empty list ends the chain.
                void Download()
                {
                    if (list.Count > 0)    //倒序排列
                    {
                        string archiveName = list[^1];
                        list.RemoveAt(list.Count - 1);
                        DataBlockGroup dataBlockGroup = new DataBlockGroup(archiveName);
                        // The group is added before its download, so a failed download still
                        // returns a group, which Read leaves empty.
                        dataBlockGroups.Add(dataBlockGroup);
                        this.Preload(archiveName, new RequestCallback(Download, error =>
                        {
                            Debug.LogError(error);
                            Download();
                        }));
                    }
                    else
                    {
                        b = true;
                    }
                }
                Download();
            }, error =>
            {
                Debug.LogError(error);
                b = true;
            }));
            // Polls every 10 ms on the calling thread while the callbacks run on continuation
            // threads.
            while (!b)
            {
                System.Threading.Thread.Sleep(10);
            }
            foreach (var dataBlockGroup in dataBlockGroups)
            {
                // Decodes from the cache only after every download has finished or failed.
                Read(dataBlockGroup);
            }
            return dataBlockGroups;
        }

        public void Read(DataBlockGroup dataBlockGroup)
        {
            if (!fileBytesDict.TryGetValue(dataBlockGroup.ArchiveUniqueName, out var bytes))
            {
                return;
            }
            if (compress7ZArchiveDataRW == null)
            {
                // Created with no file accessor because only the byte-array overload is called,
                // which reads from the given array.
                compress7ZArchiveDataRW = new Compress7zArchiveDataRW(null);
            }

            compress7ZArchiveDataRW.Read(dataBlockGroup, bytes);
        }

        public void Remove(DataBlockGroup dataBlockGroup)
        {
        }

        /// <summary>
        /// Success is reported at once on a cache hit or after the download finishes; a failure
        /// reports null when no username is set and the exception text otherwise.
        /// </summary>
        public void Preload(string archiveUniqueName, IRequestCallback callback)
        {
            //从缓存中读取
            if (fileBytesDict.ContainsKey(archiveUniqueName))
            {
                callback?.Succeed();
                return;
            }
            if (string.IsNullOrEmpty(username))
            {
                callback?.Failed(null);
                return;
            }
            FtpWebRequest request = (FtpWebRequest)WebRequest.Create("ftp://" + host + "/" + archiveUniqueName + ".save1");
            request.Credentials = new NetworkCredential(username, password);
            request.Method = WebRequestMethods.Ftp.DownloadFile;
            request.GetResponseAsync().ContinueWith(t =>
            {
                try
                {
                    // t.Result throws if the request faulted, which sends control to the catch and
                    // reports failure.
                    var response = (FtpWebResponse)t.Result;
                    // 获取响应流
                    using (Stream responseStream = response.GetResponseStream())
                    {
                        MemoryStream ms = new MemoryStream();
                        // 读取响应数据到字节数组中
                        byte[] buffer = new byte[4096];
                        // Copies the stream in 4 KB chunks until Read returns 0.
                        int bytesRead = responseStream.Read(buffer, 0, buffer.Length);
                        while (bytesRead > 0)
                        {
                            ms.Write(buffer, 0, bytesRead);
                            bytesRead = responseStream.Read(buffer, 0, buffer.Length);
                        }

                        // 将内容缓存起来
                        byte[] bytes = ms.ToArray();
                        // Runs on a continuation thread before Succeed, so the bytes are cached by
                        // the time the callback fires.
                        fileBytesDict[archiveUniqueName] = bytes;
                    }
                }
                catch (Exception e)
                {
                    callback?.Failed(e.ToString());
                    return;
                }
                callback?.Succeed();
            });
        }

        public void GetAllRemoteArchiveNames(IRequestCallback<List<string>> callback)
        {
            if (string.IsNullOrEmpty(username))
            {
                callback?.Failed(null);
                return;
            }
            FtpWebRequest request = (FtpWebRequest)WebRequest.Create("ftp://" + host + "/");
            request.Method = WebRequestMethods.Ftp.ListDirectory;
            request.Credentials = new NetworkCredential(username, password);
            try
            {
                request.GetResponseAsync().ContinueWith(t =>
                {
                    List<string> list = new List<string>();
                    try
                    {
                        using (FtpWebResponse response = (FtpWebResponse)t.Result)
                        {
                            using (StreamReader reader = new StreamReader(response.GetResponseStream()))
                            {
                                string content = reader.ReadToEnd();
                                if (!string.IsNullOrEmpty(content))
                                {
                                    // Splitting on both CR and LF and removing empty entries
                                    // handles CRLF line endings.
                                    string[] lines = content.Split(new string[] { "\r", "\n" }, StringSplitOptions.RemoveEmptyEntries);
                                    foreach (string fileName in lines)
                                    {
                                        if (fileName.EndsWith(".save1"))
                                        {
                                            // Keeps the listed name without the extension, the
                                            // same form Preload adds ".save1" back to.
                                            string archiveUniqueName = fileName.Replace(".save1", "");
                                            list.Add(archiveUniqueName);
                                        }
                                    }
                                }
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        callback?.Failed(e.ToString());
                        return;
                    }
                    // An empty list, as for a directory with no save files, still counts as
                    // success.
                    callback?.Succeed(list);
                });
            }
            catch (Exception e)
            {
                // Catches errors raised while starting the request; errors during the transfer are
                // reported from the continuation.
                callback?.Failed(e.ToString());
            }
        }
    }
}
