// Stand-in for OpenFTP, an outside FTP client library that no package registry serves.
// It keeps only the members that SyncThread calls and does real FTP through
// System.Net.FtpWebRequest; whatever the server refuses is thrown as a WebException.
using System.Collections.Generic;
using System.IO;
using System.Net;

namespace PRINOREL
{
    public class OpenFTP
    {
        string m_sHost = "";
        int m_iPort = 21;
        string m_sDir = "/";
        NetworkCredential m_credential = null;

        public FtpFileList Files;

        public OpenFTP()
        {
            Files = new FtpFileList(this);
        }

        public void Connect(string host, int port, string user, string password)
        {
            m_sHost = host;
            m_iPort = port;
            m_credential = new NetworkCredential(user, password);
            // a refused login throws here
            Files.Refresh();
        }

        public void ChangeDirectory(string path)
        {
            m_sDir = "/" + path.Trim('/') + "/";
            Files.Refresh();
        }

        public void Disconnect()
        {
            // every request closes its own connection
        }

        internal FtpWebRequest Request(string sName, string sMethod)
        {
            FtpWebRequest req = (FtpWebRequest)WebRequest.Create("ftp://" + m_sHost + ":" + m_iPort + m_sDir + sName);
            req.Method = sMethod;
            req.Credentials = m_credential;
            req.KeepAlive = false;
            return req;
        }
    }

    public class FtpFile
    {
        public string FileName;
    }

    public class FtpFileList
    {
        OpenFTP m_ftp;
        List<FtpFile> m_files = new List<FtpFile>();

        public bool UploadComplete = false;
        public bool DownloadComplete = false;

        internal FtpFileList(OpenFTP ftp)
        {
            m_ftp = ftp;
        }

        public int Count
        {
            get { return m_files.Count; }
        }

        public FtpFile this[int i]
        {
            get { return m_files[i]; }
        }

        internal void Refresh()
        {
            m_files.Clear();
            using (WebResponse resp = m_ftp.Request("", WebRequestMethods.Ftp.ListDirectory).GetResponse())
            using (StreamReader sr = new StreamReader(resp.GetResponseStream()))
            {
                string sLine;
                while ((sLine = sr.ReadLine()) != null)
                {
                    if (sLine != "")
                    {
                        m_files.Add(new FtpFile { FileName = Path.GetFileName(sLine) });
                    }
                }
            }
        }

        public void Upload(string remoteName, string localPath)
        {
            UploadComplete = false;
            FtpWebRequest req = m_ftp.Request(remoteName, WebRequestMethods.Ftp.UploadFile);
            using (FileStream fs = File.OpenRead(localPath))
            using (Stream s = req.GetRequestStream())
            {
                fs.CopyTo(s);
            }
            req.GetResponse().Close();
            UploadComplete = true;
        }

        public void Download(string remoteName, string localPath)
        {
            DownloadComplete = false;
            using (WebResponse resp = m_ftp.Request(remoteName, WebRequestMethods.Ftp.DownloadFile).GetResponse())
            using (FileStream fs = File.Create(localPath))
            {
                resp.GetResponseStream().CopyTo(fs);
            }
            DownloadComplete = true;
        }

        public void RemoveFile(string name)
        {
            m_ftp.Request(name, WebRequestMethods.Ftp.DeleteFile).GetResponse().Close();
        }
    }
}
