using System.Net.Mail;
using Microsoft.Extensions.Configuration;
using PritaTec.Services.Interfaces.Utilidades.NotificacionesMsgs;

namespace PritaTec.Services.Utilidades
{
    /// <summary>
    /// Envía correos por SMTP con la sección "Correo" de la configuración. Con PickupDirectory el
    /// correo se escribe como archivo .eml en esa carpeta en lugar de enviarse.
    /// </summary>
    public class EmailService : IEmailService
    {
        private readonly IConfiguration _config;

        public EmailService(IConfiguration config)
        {
            _config = config;
        }

        public async Task enviarCorreo(string destinatario, string asunto, string cuerpo)
        {
            var seccion = _config.GetSection("Correo");
            using var mensaje = new MailMessage(seccion["Remitente"], destinatario, asunto, cuerpo) { IsBodyHtml = true };
            // Quoted-printable deja el código legible en el mensaje tal como se envía
            mensaje.BodyTransferEncoding = System.Net.Mime.TransferEncoding.QuotedPrintable;
            using var cliente = new SmtpClient(seccion["Host"], seccion.GetValue("Puerto", 25));
            string carpeta = seccion["PickupDirectory"];
            if (!string.IsNullOrEmpty(carpeta))
            {
                Directory.CreateDirectory(carpeta);
                cliente.DeliveryMethod = SmtpDeliveryMethod.SpecifiedPickupDirectory;
                cliente.PickupDirectoryLocation = Path.GetFullPath(carpeta);
            }
            await cliente.SendMailAsync(mensaje);
        }
    }
}
