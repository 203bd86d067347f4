/*
 * Hosts BOSServiceImpl with WCF on the endpoints that the application configuration declares. It
 * prints each endpoint's address and serves until Enter is pressed, when disposing the host closes
 * it.
 */
using System.ServiceModel;
using System.ServiceModel.Description;

using vs.com.galretro.cloud.baidu.service;

namespace vs.com.galretro.cloud.baidu.host
{
    public class Program
    {
        public static void Main(string[] args)
        {
            using (ServiceHost host = new ServiceHost(typeof(BOSServiceImpl)))
            {
                host.Open();
                foreach (ServiceEndpoint endpoint in host.Description.Endpoints)
                {
                    System.Console.WriteLine("Serving at " + endpoint.Address);
                }
                System.Console.WriteLine("Press Enter to stop.");
                System.Console.ReadLine();
            }
        }
    }
}
