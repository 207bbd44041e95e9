/*
 * Fetches a URL either into a file or into a string through MyWebRankClient. Each call makes its
 * own client and disposes of it before returning, and every exception is caught and turned into
 * false or null, so callers never see an error.
 */
using System.IO;

namespace wsprlinux
{
    /// <summary>
    /// Downloads a file or a page through MyWebRankClient.
    /// </summary>
    public class webdownloader
    {
        string url;
        string destinationPath;

        public webdownloader()
        {
        }

        /// <summary>
        /// Sets the two fields that filedownload_ready uses. The parameterless constructor leaves
        /// them unset, so only download_website is usable after it.
        /// </summary>
        public webdownloader(string url, string destinationPath)
        {
            this.url = url;
            this.destinationPath = destinationPath;
        }

        // true when the file arrived, false on any failure
        public bool filedownload_ready()
        {
            try
            {
                using (MyWebRankClient wc = new MyWebRankClient())
                {
                    // 600000 is in the same unit as download_website's timeoutMs, that is ten
                    // minutes for a large file.
                    wc.Timeout = 600000;
                    wc.DownloadFile(url, destinationPath);
                }
                // Success is judged by the destination file existing once DownloadFile has
                // returned, not by what it holds.
                return File.Exists(destinationPath);
            }
            catch
            {
                return false;
            }
        }

        // the page text, null on failure
        public string download_website(string url, int timeoutMs)
        {
            try
            {
                using (MyWebRankClient wc = new MyWebRankClient())
                {
                    // Uses the url and timeout passed in and ignores the fields set by the
                    // constructor.
                    wc.Timeout = timeoutMs;
                    return wc.DownloadString(url);
                }
            }
            catch
            {
                return null;
            }
        }
    }
}
