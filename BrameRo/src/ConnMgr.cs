/*
 * Opens a web request to a fixed address and closes the response unread, swallowing any exception
 * so none leaves the call.
 */
using System;


namespace BrameRo
{
    public class ConnMgr
    {
        public static void EstablishConnection()
        {
            try
            {
                System.Net.WebRequest req = System.Net.WebRequest.Create("http://download.example/Mobile/PDA/version.txt");
                System.Net.WebResponse res = req.GetResponse();

                res.Close();
            }
            catch (Exception)
            {

            }
        }
    }
}
