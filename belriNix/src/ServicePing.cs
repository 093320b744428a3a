/*
 * Tracks whether the background service answers over the named pipe and shows that state on the
 * form. A background thread started by StartPingThread wakes every 100 ms, sends a Ping request on
 * some passes, and treats the service as available while the last "online" reply is under five
 * seconds old. HandleResponse records that reply time. On each change of availability the form is
 * told, and coming online also requests roster presence.
 */
using System;
using System.Xml;

namespace belriNix
{
    class ServicePing : NamedPipeRequest
    {
        static int pingsOutstanding = 0;
        /// <summary>
        /// Starts at DateTime.MinValue, so the service counts as unavailable until the first online
        /// reply.
        /// </summary>
        static DateTime lastPong;
        public static bool serviceAvailable = false;
        static fentaTec_XMPP_GUI Form;
        public override void HandleResponse(XmlNode response)
        {
            pingsOutstanding--;
            if (response != null && response.InnerText == "online")
                lastPong = DateTime.Now;
        }
        public override XmlNode CreateMessage()
        {
            pingsOutstanding++;
            XmlDocument doc = new XmlDocument();
            AddChildElement(doc, doc, "Ping");
            return doc.FirstChild;
        }

        public static void StartPingThread(fentaTec_XMPP_GUI form)
        {
            Form = form;
            Form.SetOnlineStatus(false);
            System.Threading.Thread pingThread = new System.Threading.Thread(new System.Threading.ThreadStart(PingThread));
            pingThread.IsBackground = true;
            pingThread.Start();
        }
        public static void PingThread()
        {
            int loopTime = 0;
            while (true)
            {
                System.Threading.Thread.Sleep(100);
                // loopTime also increments inside this branch, so pings go out when loopTime is 0,
                // 5, 10 and so on, on passes 1, 5, 9, which is about every 400 ms.
                if (loopTime % 5 == 0)
                {
                    ServicePing ping = new ServicePing();
                    ping.Send();
                    loopTime++;
                }
                // The form is updated only on a transition, not on every pass.
                if ((DateTime.Now - lastPong) > new TimeSpan(0, 0, 5))
                {
                    if (serviceAvailable)
                    {
                        serviceAvailable = false;
                        Form.SetOnlineStatus(serviceAvailable);
                    }
                }
                else
                {
                    if (!serviceAvailable)
                    {
                        serviceAvailable = true;
                        Form.SetOnlineStatus(serviceAvailable);
                        RosterManager.RequestRosterPresenceInfo();
                    }
                }
                loopTime++;
            }
        }

    }
}
