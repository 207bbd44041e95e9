/*
 * Exchanges waterfall images with a TCP server on port 9090 at info.wfserver_ipaddress. Each 100
 * ms pass does work only while info.sendPic is set and info.callsign equals one of two fixed
 * values. It uploads the saved waterfall file once info.tempbitmap is set and the interval has
 * passed, and fetches the friend's picture when info.getbitmap is set. Other threads drive it
 * through these flags and learn of a fetched picture from info.fpicavail.
 */
using System;
using System.Threading;
using System.IO;
using System.Net.Sockets;
using System.Net;


namespace wsprlinux
{
    /// <summary>
    /// Uploads the own waterfall image and fetches the friend's from a TCP server, polling
    /// every 100 ms on its own thread.
    /// </summary>
    class send_waterfall
    {
        Thread send_waterfallthread;
        /// <summary>
        /// Starts the loop thread at once; Stop joins it and returns only after info.RunThread is
        /// false.
        /// </summary>
        public send_waterfall()
        {
            info.diag("SEND_WF", "start send_waterfall");
            send_waterfallthread = new Thread(swfloop);
            send_waterfallthread.Name = "send_waterfallthread";
            send_waterfallthread.Start();
        }

        public void Stop()
        {
            send_waterfallthread.Join();
        }

        private void swfloop()
        {
            // Port number
            int portno = 9090;
            // Connect address, a setting
            string addres = info.wfserver_ipaddress;

            DateTime oldswftime = DateTime.UtcNow;

            // The address is read and parsed once when the thread starts, so later changes to
            // info.wfserver_ipaddress are not seen. IPAddress.Parse accepts only a numeric
            // address.
            IPEndPoint ep = new IPEndPoint(IPAddress.Parse(addres), portno);

            while (info.RunThread)
            {
                Thread.Sleep(100);

                if (!info.sendPic)
                    continue;

                try
                {
                    if (!(info.callsign=="NORMETIA"||info.callsign=="SELMEBEX"))
                        continue;

                    // if its time, loadup waterfall and send it to server
                    TimeSpan ts = DateTime.UtcNow - oldswftime;
                    // If reading the file throws, the outer catch skips the resets below, so the
                    // upload is tried again on the next pass.
                    if (info.tempbitmap && ts.TotalSeconds > info.secondWFinterval)
                    {
                        byte[] filearray = File.ReadAllBytes(info.myFilePath("/tmp/waterfall.sav"));
                        if (filearray != null && filearray.Length > 0)
                        {
                            // Frame layout: 10 bytes of space-padded callsign, 4 length bytes,
                            // then the file bytes.
                            byte[] totalarray = new byte[10 + 4 + filearray.Length];

                            // write some info
                            info.InsertStringToByteArray(totalarray, 0, 10, info.callsign.Trim().PadRight(10, ' '));

                            // add leght bytewise
                            totalarray[10] = (byte)(filearray.Length & 0x000000FF);
                            // The length is written least significant byte first: 70000 (0x11170)
                            // becomes 0x70, 0x11, 0x01, 0x00.
                            totalarray[11] = (byte)((filearray.Length & 0x0000FF00) >> 8);
                            totalarray[12] = (byte)((filearray.Length & 0x00FF0000) >> 16);
                            totalarray[13] = (byte)((filearray.Length & 0xFF000000) >> 24);

                            // add picturedata
                            System.Array.Copy(filearray, 0, totalarray, 14, filearray.Length);


                            // send 
                            try
                            {
                                using (var client = new TcpClient())
                                {
                                    client.Connect(ep);
                                    using (var stream = client.GetStream())
                                    {
                                        stream.WriteTimeout = 5000;
                                        stream.Write(totalarray, 0, totalarray.Length);
                                        // Keeps the connection open for a second after writing,
                                        // before disposal closes it.
                                        Thread.Sleep(1000);
                                    }
                                }
                            }
                            catch (Exception)
                            {
                            }

                        }
                        // Reset even when sending failed, so the next upload waits for a new
                        // tempbitmap and the full interval.
                        info.tempbitmap = false;
                        oldswftime = DateTime.UtcNow;
                    }

                    // if friend picture is to be loaded
                    if (info.getbitmap)
                    {
                        try
                        {
                            // create connect frame
                            byte[] frame = info.StringToByteArray(info.friendcallsign.Trim().PadRight(10, ' '));

                            // connect
                            using (var client = new TcpClient())
                            {
                                // The request is just the friend's callsign padded to 10 bytes;
                                // whatever the server sends back is stored as the picture.
                                client.Connect(ep);
                                using (var stream = client.GetStream())
                                {
                                    stream.WriteTimeout = 1000;
                                    stream.ReadTimeout = 5000;
                                    // write request
                                    stream.Write(frame, 0, frame.Length);

                                    int nret;
                                    int pause = 0;
                                    int buflen=0;
                                    byte[] buffer = new byte[1000000];
                                    byte[] buffer2 = new byte[1000000];
                                    // Chunks are appended to buffer2. Once the server has closed
                                    // the stream, Read returns 0 at once, and after 11 such
                                    // returns the gathered bytes are written to the file. A read
                                    // timeout, or more than 1000000 bytes in total, throws, and
                                    // the catch below ends the attempt without writing a file.
                                    while (info.RunThread)
                                    {
                                        // read frame
                                        nret = stream.Read(buffer, 0, buffer.Length);

                                        // if server send 0 bytes -> stop
                                        if (nret == 0)
                                            pause++;

                                        // wait 
                                        if (pause > 10)
                                        {
                                            byte[] filecopy = new byte[buflen];
                                            Array.Copy(buffer2, 0, filecopy, 0, buflen);
                                            File.WriteAllBytes(info.myFilePath("/tmp/friend.pic"), filecopy);
                                            info.fpicavail = true;
                                            break;
                                        }

                                        if (nret > 0)
                                        {
                                            Array.Copy(buffer, 0, buffer2, buflen, nret);
                                            buflen += nret;
                                            Thread.Sleep(100);
                                        }
                                    }
                                }
                            }
                        }
                        catch (Exception)
                        {
                        }
                        // Cleared after every attempt, successful or not, so a retry needs a new
                        // request.
                        info.getbitmap = false;
                    }

                }
                catch
                {
                }


            }
        }


    }
}
