// Stand-in for the product server, which can't be had here: an HTTP server on 127.0.0.1 that
// answers the two calls that the tray program's Edit settings makes, getChangeStatus and
// getHashCode with action=invalidate, at the URL and operation names that
// PopulateDefaultTableValues stores. It recomputes the one-time code from tB, checks the posted
// key hashes against its own list of agents (machine name and key) and answers with its own two
// policy settings.
// Usage: mono ProductServer.exe <port> <password policy: true|false> <breached-password check: true|false> [machine=key ...]
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Web;

namespace ProductServer
{
    public class Server
    {
        private readonly HttpListener listener = new HttpListener();
        private readonly Dictionary<string, string> agents;
        private readonly bool pwdPolicyEnabled;
        private readonly bool breachedPwdEnabled;

        /// <param name="agents">Machine name to key; invalidate removes its machine from it.</param>
        public Server(int port, bool pwdPolicyEnabled, bool breachedPwdEnabled, Dictionary<string, string> agents)
        {
            this.agents = agents;
            this.pwdPolicyEnabled = pwdPolicyEnabled;
            this.breachedPwdEnabled = breachedPwdEnabled;
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
        }

        public void Start()
        {
            listener.Start();
            Thread worker = new Thread(Serve);
            worker.IsBackground = true;
            worker.Start();
        }

        public void Stop()
        {
            listener.Close();
        }

        private void Serve()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = listener.GetContext();
                }
                catch (Exception)
                {
                    return;
                }
                string answer = Answer(context.Request);
                Console.WriteLine(context.Request.Url + " -> " + answer);
                byte[] body = Encoding.UTF8.GetBytes(answer);
                context.Response.ContentLength64 = body.Length;
                context.Response.OutputStream.Write(body, 0, body.Length);
                context.Response.Close();
            }
        }

        private string Answer(HttpListenerRequest request)
        {
            NameValueCollection query = request.QueryString;
            NameValueCollection form;
            using (StreamReader reader = new StreamReader(request.InputStream))
            {
                form = HttpUtility.ParseQueryString(reader.ReadToEnd());
            }
            string operation = query["operation"];
            bool invalidate = operation == "getHashCode" && query["action"] == "invalidate";
            if (request.Url.AbsolutePath != "/RestAPI/PMAgent/InitializeAgent" || (operation != "getChangeStatus" && !invalidate))
                return "unknown call";
            // getChangeStatus sends otp twice, with the same value.
            string[] otp = query.GetValues("otp");
            if (otp == null || otp[0] != GetOTP(query["tB"]))
                return "OTP is invalid";

            string key;
            if (query["mN"] == null || !agents.TryGetValue(query["mN"], out key))
                return "Agent does not Exist";
            bool keyMatches = form["key"] == Hash(new HMACSHA1(Encoding.ASCII.GetBytes(key)), key)
                && form["key256"] == Hash(new HMACSHA256(Encoding.ASCII.GetBytes(key)), key);
            if (invalidate && (keyMatches || query["forcedelete"] == "true"))
            {
                agents.Remove(query["mN"]);
                return "success";
            }
            if (!keyMatches)
                return "key mismatch";
            return "success|IS_PWDPOL_ENABLED:" + pwdPolicyEnabled.ToString().ToLower() + "|BREACHED_PWD_ENABLED:" + breachedPwdEnabled.ToString().ToLower();
        }

        private static string Hash(HMAC hmac, string key)
        {
            using (hmac)
            {
                return Convert.ToBase64String(hmac.ComputeHash(Encoding.ASCII.GetBytes(key)));
            }
        }

        /// <summary>
        /// The one-time code for the time bytes that the agent sends as tB ("12,0,255,..."): the
        /// agent's own HMAC-SHA1 truncation to six digits, with the same seed.
        /// </summary>
        private static string GetOTP(string tB)
        {
            if (tB == null)
                return null;
            byte[] timeBytes = Array.ConvertAll(tB.Split(','), byte.Parse);
            byte[] hashed = new HMACSHA1(Encoding.ASCII.GetBytes("OTP_SEED_PLACEHOLDER")).ComputeHash(timeBytes);
            int offset = hashed[hashed.Length - 1] & 0xf;
            long otp = hashed[offset] & 0x7f;
            for (int i = 1; i < 4; i++)
                otp = (otp << 8) | hashed[offset + i];
            return (otp % 1000000).ToString();
        }

        static void Main(string[] args)
        {
            Dictionary<string, string> agents = new Dictionary<string, string>();
            for (int i = 3; i < args.Length; i++)
            {
                string[] agent = args[i].Split(new char[] { '=' }, 2);
                agents[agent[0]] = agent[1];
            }
            Server server = new Server(int.Parse(args[0]), bool.Parse(args[1]), bool.Parse(args[2]), agents);
            server.Start();
            Console.WriteLine("Product server stand-in on http://127.0.0.1:" + args[0] + "/");
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
