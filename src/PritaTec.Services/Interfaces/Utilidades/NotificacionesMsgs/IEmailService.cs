/*
 * Contract for sending one mail to one recipient; implemented by EmailService.
 */
namespace PritaTec.Services.Interfaces.Utilidades.NotificacionesMsgs
{
    public interface IEmailService
    {
        Task enviarCorreo(string destinatario, string asunto, string cuerpo);
    }
}
