// Stand-in do servidor HTTP principal do OpenSimulator (MainServer, BaseHttpServer e o
// SimpleStreamHandler), sobre System.Net.HttpListener em localhost.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading;
using OpenSim.Framework.Servers.HttpServer;

namespace OpenSim.Framework.Servers
{
    public static class MainServer
    {
        public static BaseHttpServer Instance { get; set; }
    }
}

namespace OpenSim.Framework.Servers.HttpServer
{
    public interface IOSHttpRequest
    {
        Dictionary<string, string> QueryAsDictionary { get; }
    }

    public interface IOSHttpResponse
    {
        int StatusCode { get; set; }
        string ContentType { get; set; }
        byte[] RawBuffer { get; set; }
    }

    public delegate void SimpleStreamMethod(IOSHttpRequest request, IOSHttpResponse response);

    public class SimpleStreamHandler
    {
        public readonly string Path;
        public readonly SimpleStreamMethod Method;

        public SimpleStreamHandler(string path, SimpleStreamMethod method)
        {
            Path = path;
            Method = method;
        }
    }

    public class BaseHttpServer
    {
        private readonly HttpListener m_listener = new HttpListener();
        private readonly Dictionary<string, SimpleStreamHandler> m_handlers =
            new Dictionary<string, SimpleStreamHandler>();

        public BaseHttpServer(uint port)
        {
            m_listener.Prefixes.Add("http://localhost:" + port + "/");
        }

        // varPath: so o caminho exato e atendido, o unico uso do modulo.
        public void AddSimpleStreamHandler(SimpleStreamHandler handler, bool varPath)
        {
            lock (m_handlers)
                m_handlers[handler.Path] = handler;
        }

        public void Start()
        {
            m_listener.Start();
            new Thread(Atender) { IsBackground = true }.Start();
        }

        private void Atender()
        {
            while (m_listener.IsListening)
            {
                try
                {
                    HttpListenerContext ctx = m_listener.GetContext();
                    SimpleStreamHandler handler;
                    lock (m_handlers)
                        m_handlers.TryGetValue(ctx.Request.Url.AbsolutePath, out handler);

                    var q = ctx.Request.QueryString;
                    Troca troca = new Troca
                    {
                        StatusCode = handler == null ? 404 : 200,
                        QueryAsDictionary = q.AllKeys.Where(k => k != null).ToDictionary(k => k, k => q[k])
                    };
                    handler?.Method(troca, troca);

                    ctx.Response.StatusCode = troca.StatusCode;
                    if (troca.ContentType != null)
                        ctx.Response.ContentType = troca.ContentType;
                    if (troca.RawBuffer != null)
                        ctx.Response.OutputStream.Write(troca.RawBuffer);
                    ctx.Response.Close();
                }
                catch (Exception)
                {
                }
            }
        }

        private class Troca : IOSHttpRequest, IOSHttpResponse
        {
            public Dictionary<string, string> QueryAsDictionary { get; set; }
            public int StatusCode { get; set; }
            public string ContentType { get; set; }
            public byte[] RawBuffer { get; set; }
        }
    }
}
