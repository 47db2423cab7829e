// Sustituto (stub): servidor HTTP mínimo en loopback sobre el que corren los sustitutos de los
// servicios externos que la biblioteca llama. No es parte de la biblioteca.
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;

namespace Stubs
{
    public abstract class ServidorLocal : IDisposable
    {
        private readonly HttpListener escucha = new HttpListener();

        public string Url { get; }

        /// <summary>
        /// Escucha en 127.0.0.1 en el puerto dado; con puerto 0 toma uno libre.
        /// </summary>
        protected ServidorLocal(int puerto)
        {
            if (puerto.Equals(0))
            {
                TcpListener libre = new TcpListener(IPAddress.Loopback, 0);
                libre.Start();
                puerto = ((IPEndPoint)libre.LocalEndpoint).Port;
                libre.Stop();
            }
            Url = "http://127.0.0.1:" + puerto;
            escucha.Prefixes.Add(Url + "/");
            escucha.Start();
            Task.Run(aceptar);
        }

        /// <summary>
        /// Devuelve el cuerpo de la respuesta: XML si empieza por "&lt;", JSON si no. Una
        /// excepción se responde con estado 500 y su mensaje.
        /// </summary>
        protected abstract string atender(HttpListenerRequest solicitud, string cuerpo);

        private async Task aceptar()
        {
            while (escucha.IsListening)
            {
                HttpListenerContext contexto;
                try
                {
                    contexto = await escucha.GetContextAsync();
                }
                catch (Exception)
                {
                    return;
                }
                _ = Task.Run(() => responder(contexto));
            }
        }

        private void responder(HttpListenerContext contexto)
        {
            string respuesta;
            try
            {
                string cuerpo = new StreamReader(contexto.Request.InputStream, Encoding.UTF8).ReadToEnd();
                respuesta = atender(contexto.Request, cuerpo);
            }
            catch (Exception ex)
            {
                contexto.Response.StatusCode = 500;
                respuesta = ex.Message;
            }
            byte[] datos = Encoding.UTF8.GetBytes(respuesta);
            contexto.Response.ContentType = (respuesta.StartsWith("<") ? "text/xml" : "application/json") + "; charset=utf-8";
            contexto.Response.ContentLength64 = datos.Length;
            contexto.Response.OutputStream.Write(datos, 0, datos.Length);
            contexto.Response.Close();
        }

        public void Dispose()
        {
            escucha.Close();
        }
    }
}
