/*
 * Looks up the public IP address as plain text from a web service, making up to three attempts. It
 * returns null if every attempt fails.
 */
using System;
using System.Net.Http;
using System.Threading.Tasks;

namespace TALNENOR.Logic.Services
{
    public static class PublicIPFetcher
    {
        public const string ApiAddress = "https://api.ipify.org";

        public static async Task<string> GetPublicIP()
        {
            int count = 0;
            int maxTries = 3;
            string ip = null;
            using (HttpClient httpClient = new HttpClient())
            {
                while (count < maxTries)
                {
                    try
                    {
                        // An environment variable, when set, overrides ApiAddress.
                        ip = await httpClient.GetStringAsync(Environment.GetEnvironmentVariable("TALNENOR_PUBLIC_IP_URL") ?? ApiAddress);
                        ip = ip.Replace("_", "");
                        // Setting count to the limit ends the loop after the first success.
                        count = maxTries;
                    }
                    catch (Exception)
                    {
                        // Any failure counts as one used attempt; there is no delay between tries.
                        count++;
                    }
                }
            }

            Console.WriteLine("Public IP address is: " + ip);
            return ip;
        }
    }
}
