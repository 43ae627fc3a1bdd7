/*
 * Runs the second step of signing in after the first render. It decrypts the route parameter into
 * the user, the remember-me flag and the login audit id, then emails a fresh six-digit code. The
 * child screen shares otp_code and calls back VerificarOTP or ReenviarOTP. Verification compares
 * the six boxes with the last code sent, clears that code, stores the session, connects the
 * circuit, records the login and reloads into /Home. A parameter that cannot be decrypted or
 * parsed sends the browser back to the start page.
 */
using System.Security.Cryptography;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.JSInterop;
using PritaTec.Model.DTO;
using PritaTec.Services.Interfaces.Configuracion.Perfilamiento;
using PritaTec.Services.Interfaces.Utilidades;
using PritaTec.Services.Interfaces.Utilidades.NotificacionesMsgs;
using PritaTec.Web.Authentication;
using PritaTec.Web.Helpers;
using PritaTec.Web.Shared;

namespace PritaTec.Web.Pages
{
    /// <summary>
    /// Segundo paso del ingreso: envía un código de seis dígitos al correo del usuario y, si se
    /// ingresa bien, guarda la sesión y entra a /Home. Los parámetros llegan cifrados desde Login.
    /// </summary>
    [Layout(typeof(OTPLayout)), Route("/OtpLogin/{parametros}")]
    public class OtpLogin : ComponentBase
    {
        #region parametros
        [Inject] private ILogger<OtpLogin> _logger { get; set; }
        [Inject] private IUserService _userService { get; set; }
        [Inject] private IEncryptService _encryptService { get; set; }
        [Inject] private IEmailService _emailService { get; set; }
        [Inject] private AuthenticationService _authenticationService { get; set; }
        [Inject] private NavigationManager _navigationManager { get; set; }
        [Inject] private IJSRuntime _jsRuntime { get; set; }

        [Parameter] public string parametros { get; set; }
        #endregion

        /// <summary>
        /// VerificarOTP reads the digits from the same object that is given to the screen, and
        /// ReenviarOTP swaps in a new, empty one.
        /// </summary>
        private OTP_DTO otp_code = new OTP_DTO();
        /// <summary>
        /// Starts true so the screen shows the sending state until the first code has gone out.
        /// </summary>
        private bool enviando_otp = true;
        private bool otp_enviado = false;
        /// <summary>
        /// Null until a code is sent, and null again once it has been used, so each code works only
        /// once.
        /// </summary>
        private string codigo_enviado;
        private string usuario;
        private bool rememberMe;
        private long id_auditoria_login;

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<_OTPScreen>(0);
            builder.AddAttribute(1, "otp_code", otp_code);
            builder.AddAttribute(2, "enviando_otp", enviando_otp);
            builder.AddAttribute(3, "otp_enviado", otp_enviado);
            builder.AddAttribute(4, "eventoVerificarOTP", EventCallback.Factory.Create(this, VerificarOTP));
            builder.AddAttribute(5, "eventoReenviarOTP", EventCallback.Factory.Create(this, ReenviarOTP));
            builder.CloseComponent();
        }

        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            if (!firstRender)
            {
                return;
            }
            try
            {
                // All three keys must be present and must parse. A missing key, a flag other than
                // true or false, or an id that is not a number throws and lands in the catch.
                var datos = _encryptService.desencriptarParametros(parametros);
                usuario = datos["usuario"];
                rememberMe = bool.Parse(datos["rememberme"]);
                id_auditoria_login = long.Parse(datos["idauditorialogin"]);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Parámetros de verificación OTP no válidos");
                await _jsRuntime.SweetAlertConfirmSuccess("Error", "El enlace de verificación no es válido", IJSRuntimeExtension.TipoMensajeSweetAlert.error);
                // Forces a full load of the start page; the return keeps EnviarOTP from running
                // without a user.
                _navigationManager.NavigateTo("/", true);
                return;
            }
            await EnviarOTP();
        }

        /// <summary>
        /// Genera un código nuevo, que reemplaza al anterior, y lo envía al correo del usuario
        /// </summary>
        private async Task EnviarOTP()
        {
            try
            {
                enviando_otp = true;
                StateHasChanged();
                var datosUsuario = await _userService.getUsuarioByUser(usuario);
                // Drawn evenly from 0 to 999999 and padded to six digits, so 42 becomes "000042".
                // Each send overwrites the previous code, so only the latest one is accepted.
                codigo_enviado = RandomNumberGenerator.GetInt32(0, 1000000).ToString("D6");
                await _emailService.enviarCorreo(datosUsuario.email, "Código de verificación",
                    $"<p>Tu código de verificación es: <b>{codigo_enviado}</b></p>");
                otp_enviado = true;
                enviando_otp = false;
                StateHasChanged();
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, $"Error al enviar OTP a {usuario}");
                await _jsRuntime.SweetAlertUsual("Error", "No fue posible enviar el código", IJSRuntimeExtension.TipoMensajeSweetAlert.error);
            }
        }

        private async Task ReenviarOTP()
        {
            // Empties the boxes before the new code is sent.
            otp_code = new OTP_DTO();
            await EnviarOTP();
        }

        private async Task VerificarOTP()
        {
            try
            {
                // Null boxes join as empty text. With one box left empty, the result has five
                // characters and can never match.
                string codigo = otp_code.C1 + otp_code.C2 + otp_code.C3 + otp_code.C4 + otp_code.C5 + otp_code.C6;
                // Also rejects the entry when no code was ever sent or when the last code was
                // already used.
                if (codigo_enviado == null || codigo != codigo_enviado)
                {
                    await _jsRuntime.SweetAlertUsual("Error", "El código ingresado no es válido", IJSRuntimeExtension.TipoMensajeSweetAlert.error);
                    return;
                }
                // Cleared before the remaining awaits, so the same code cannot pass a second time.
                codigo_enviado = null;
                string ipAddress = await _jsRuntime.GetIpAddress();
                var datosUsuario = await _userService.getUsuarioByUser(usuario);
                var session = new UserSession
                {
                    UserName = usuario,
                    RememberMe = rememberMe,
                    id_auditoria_login = id_auditoria_login,
                    last_login = DateTime.Now,
                    Ip = ipAddress,
                    Role = datosUsuario.id_rol.ToString()
                };
                // The order is: store the session in the browser, tie the circuit to it, record
                // the login, then force a full load of /Home.
                await _authenticationService.updateActualSession(session);
                _authenticationService.conectarCircuito(session);
                await _userService.procesarIngreso(usuario, ipAddress, "Exitoso, ingreso con código OTP");
                _navigationManager.NavigateTo("/Home", true);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, $"Error al verificar OTP de {usuario}");
                await _jsRuntime.SweetAlertUsual("Error", "Error interno del servidor", IJSRuntimeExtension.TipoMensajeSweetAlert.error);
            }
        }
    }
}
