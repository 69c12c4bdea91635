using System;
using System.IO;
using log4net;
using OpenSim.Framework.Servers;
using OpenSim.Framework.Servers.HttpServer;

namespace LANRARIO.RegionCore
{
    /// <summary>
    /// LANRARIO Region Core - prova de que o Region Core esta carregado.
    ///
    /// Responde GET /lanrario-prova?c=<nonce> com id|versao|HMAC-SHA256(chave, nonce|id|versao),
    /// onde a chave e o SHA-256 (hex) do token lido de ilha.json.
    /// </summary>
    internal static class Prova
    {
        private static readonly ILog m_log = LogManager.GetLogger(
            System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        public const string Versao = "2";

        private static int m_registrado;
        private static byte[] m_chave;
        private static string m_id = "";

        public static void Registrar()
        {
            // Later calls return here even if the first call failed inside the try.
            if (System.Threading.Interlocked.Exchange(ref m_registrado, 1) == 1)
                return;

            try
            {
                // With no ilha.json or no token, m_chave stays null and every request gets 404.
                LerChave();
                MainServer.Instance.AddSimpleStreamHandler(
                    new SimpleStreamHandler("/lanrario-prova", Responder), false);
            }
            catch (Exception ex)
            {
                m_log.Error("[REGION CORE]: prova nao registrada: " + ex.Message);
            }
        }

        /// <summary>Le id e token de ilha.json, na pasta do arquivo passado em -inifile.</summary>
        private static void LerChave()
        {
            string ini = null;
            foreach (string s in Environment.GetCommandLineArgs())
                if (s.StartsWith("-inifile=", StringComparison.OrdinalIgnoreCase))
                    ini = s.Substring(9).Trim('"');
            if (string.IsNullOrEmpty(ini))
                return;

            string arquivo = Path.Combine(Path.GetDirectoryName(Path.GetFullPath(ini)), "ilha.json");
            if (!File.Exists(arquivo))
                return;

            using System.Text.Json.JsonDocument j = System.Text.Json.JsonDocument.Parse(
                File.ReadAllText(arquivo));
            if (j.RootElement.TryGetProperty("id", out System.Text.Json.JsonElement ide))
                m_id = ide.ToString();
            if (!j.RootElement.TryGetProperty("token", out System.Text.Json.JsonElement tok))
                return;

            string token = tok.GetString() ?? "";
            if (string.IsNullOrEmpty(token))
                return;

            // The HMAC key is the 64 ASCII bytes of the lowercase hex digest, not the 32 raw hash
            // bytes, so a verifier has to derive it the same way.
            m_chave = System.Text.Encoding.ASCII.GetBytes(
                Convert.ToHexString(System.Security.Cryptography.SHA256.HashData(
                    System.Text.Encoding.ASCII.GetBytes(token))).ToLowerInvariant());
        }

        private static void Responder(IOSHttpRequest req, IOSHttpResponse resp)
        {
            string nonce = "";
            if (req.QueryAsDictionary != null)
                req.QueryAsDictionary.TryGetValue("c", out nonce);
            if (nonce == null)
                nonce = "";

            // A missing key and a nonce outside 16 to 128 characters get the same 404.
            if (m_chave == null || nonce.Length < 16 || nonce.Length > 128)
            {
                resp.StatusCode = 404;
                return;
            }

            // The signed text is nonce|id|version, for example "abcdefghijklmnop|7|2". The body
            // leaves out the nonce: "7|2|" followed by 64 hex characters.
            string assinatura = Convert.ToHexString(
                System.Security.Cryptography.HMACSHA256.HashData(
                    m_chave,
                    System.Text.Encoding.ASCII.GetBytes(nonce + "|" + m_id + "|" + Versao))
            ).ToLowerInvariant();

            resp.ContentType = "text/plain";
            resp.RawBuffer = System.Text.Encoding.ASCII.GetBytes(m_id + "|" + Versao + "|" + assinatura);
            resp.StatusCode = 200;
        }
    }
}
