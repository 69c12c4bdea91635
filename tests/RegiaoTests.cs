using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using Xunit;

// Sobe example/ como processo filho, como o OpenSimulator subiria a regiao.
public class RegiaoTests
{
    private static Process Iniciar(string pasta, string extra = null)
    {
        ProcessStartInfo psi = new ProcessStartInfo("dotnet") { RedirectStandardInput = true };
        psi.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "example.dll"));
        // ilha.json is written into the folder this path names. OpenSim.ini itself is never
        // created.
        psi.ArgumentList.Add("-inifile=" + Path.Combine(pasta, "OpenSim.ini"));
        if (extra != null)
            psi.ArgumentList.Add(extra);
        return Process.Start(psi);
    }

    [Fact]
    public async Task ProvaRespondeIdVersaoEAssinatura()
    {
        string pasta = Directory.CreateTempSubdirectory().FullName;
        File.WriteAllText(Path.Combine(pasta, "ilha.json"), "{\"id\": 7, \"token\": \"segredo\"}");
        string url = "http://localhost:9000/lanrario-prova?c=";
        string nonce = "0123456789abcdef";
        using Process regiao = Iniciar(pasta);
        using HttpClient http = new HttpClient();
        try
        {
            HttpResponseMessage r = null;
            // Polls up to 100 times, 200 ms apart (about 20 s), until the region answers 200.
            // Connection errors while it starts are ignored.
            for (int i = 0; i < 100 && r?.StatusCode != HttpStatusCode.OK; i++)
            {
                await Task.Delay(200);
                try { r = await http.GetAsync(url + nonce); } catch (HttpRequestException) { }
            }
            // The key is the ASCII of the lowercase hex SHA-256 of the token, 64 bytes. The body
            // is "7|2|" plus the lowercase hex HMAC of nonce + "|7|2".
            byte[] chave = Encoding.ASCII.GetBytes(Convert.ToHexString(
                SHA256.HashData(Encoding.ASCII.GetBytes("segredo"))).ToLowerInvariant());
            string assinatura = Convert.ToHexString(HMACSHA256.HashData(
                chave, Encoding.ASCII.GetBytes(nonce + "|7|2"))).ToLowerInvariant();
            Assert.Equal("7|2|" + assinatura, await r.Content.ReadAsStringAsync());

            // A 15-character nonce and a 129-character one both give 404.
            Assert.Equal(HttpStatusCode.NotFound, (await http.GetAsync(url + nonce[1..])).StatusCode);
            Assert.Equal(HttpStatusCode.NotFound, (await http.GetAsync(url + new string('a', 129))).StatusCode);
        }
        finally
        {
            // Killing in finally frees port 9000 for the next test even when an assert fails.
            regiao.Kill();
            regiao.WaitForExit();
        }
    }

    [Fact]
    public void SemModuloDePermissoesEncerraComCodigo1()
    {
        using Process regiao = Iniciar(Path.GetTempPath(), "-sempermissoes");
        // The region must exit on its own within 30 s.
        Assert.True(regiao.WaitForExit(30000));
        Assert.Equal(1, regiao.ExitCode);
    }
}
