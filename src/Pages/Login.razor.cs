/*
 * Serves the root login page in two stages: a check of any stored session, then an email-only
 * form. While _isLoading is true only a loading component renders; the first OnAfterRenderAsync
 * runs ValidarRememberMe and then clears the flag. A remembered session is refreshed, its circuit
 * connected and its entry audited before a full reload to /Home. Otherwise the session is closed
 * and the form appears. Submitting sends the email and client IP to the user service; on OK the
 * user, remember-me flag and audit id are encrypted into the /OtpLogin route.
 */
using System.Linq.Expressions;
using Radzen;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Web;
using Radzen.Blazor;
using PritaTec.Model.DTO.Configuracion.Perfilamiento;
using PritaTec.Model.Response;
using Microsoft.Extensions.Configuration;
using Microsoft.JSInterop;
using PritaTec.Services.Utilidades;
using System.Net.Mail;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Http;
using PritaTec.Model.Models.Configuracion.Perfilamiento;
using PritaTec.Services.Interfaces.Auditoria;
using PritaTec.Services.Interfaces.Configuracion.Perfilamiento;
using PritaTec.Services.Interfaces.Utilidades;
using PritaTec.Services.Interfaces.Utilidades.NotificacionesMsgs;
using PritaTec.Web.Authentication;
using PritaTec.Web.Helpers;
using Usuario = PritaTec.Model.Models.Configuracion.Perfilamiento.Usuario;


namespace PritaTec.Web.Pages
{
    [Layout(typeof(Shared.LoginTemplate)), Route("/")]
    public class Login : ComponentBase
    {
        #region parametros
        [Inject] private ILogger<Login> _logger { get; set; }
        [Inject] private IUserService _userService { get; set; }
        [Inject] private IEncryptService _encryptService { get; set; }
        [Inject] private IConfiguration _config { get; set; }
        [Inject] private IAuditoriaService _auditoriaService { get; set; }
        [Inject] private AuthenticationService _authenticationService { get; set; }
        [Inject] private AuthenticationStateProvider _authStateProvider { get; set; }
        [Inject] private NavigationManager _navigationManager { get; set; }
        [Inject] private IJSRuntime _jsRuntime { get; set; }

        #endregion

        /// <summary>
        /// Starts true so that nothing but the loader shows until the session check finishes. If
        /// that check throws, the flag stays true and the loader remains.
        /// </summary>
        private bool _isLoading { get; set; } = true;
        /// <summary>
        /// Form model: the email input writes into its usuario member, and the same instance is
        /// passed to loginUsuario on submit.
        /// </summary>
        UserDTO usuario = new UserDTO();

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<PageTitle>(0);
            builder.AddAttribute(1, "ChildContent", (RenderFragment)(titulo => titulo.AddContent(2, "Login | Contoso")));
            builder.CloseComponent();

            // The early return means none of the form frames exist while loading, so the first
            // visible render builds the whole form fresh.
            if (_isLoading)
            {
                builder.OpenComponent<Shared._Loading>(3);
                builder.CloseComponent();
                return;
            }

            builder.OpenElement(4, "div");
            builder.AddAttribute(5, "class", "container-flex");
            builder.OpenElement(6, "div");
            builder.AddAttribute(7, "class", "row");
            builder.OpenElement(8, "div");
            builder.AddAttribute(9, "class", "col-md-5 col-main");
            builder.AddMarkupContent(10, "<section class=\"mb-4\"><div class=\"head\" id=\"headSmart\"><img id=\"smart\" src=\"/images/logo-smart-login.png\" alt=\"Logo de Contoso\"></div></section>");
            builder.AddMarkupContent(11, "<section class=\"mb-4\"><div id=\"titulo\"><h2 id=\"elTitulo\">Bienvenid@</h2></div></section>");
            builder.AddMarkupContent(12, "<section class=\"mb-4\"><div id=\"titulo\"><h2 id=\"elTitulo2\">Para ingresar diligencia los siguientes datos</h2></div></section>");

            builder.OpenElement(13, "section");
            builder.AddAttribute(14, "class", "mb-4");
            builder.OpenElement(15, "div");
            builder.AddAttribute(16, "id", "formulario");
            builder.OpenComponent<EditForm>(17);
            builder.AddAttribute(18, "class", "login100-form validate-form");
            builder.AddAttribute(19, "Model", usuario);
            // OnSubmit, not OnValidSubmit, so Ingresar runs on every submit without model
            // validation; the empty-email check lives inside Ingresar.
            builder.AddAttribute(20, "OnSubmit", EventCallback.Factory.Create<EditContext>(this, Ingresar));
            builder.AddAttribute(21, "ChildContent", (RenderFragment<EditContext>)(context => formulario =>
            {
                formulario.OpenElement(22, "div");
                formulario.AddAttribute(23, "class", "mb-4");
                formulario.AddMarkupContent(24, "<label for=\"correo\" class=\"form-label\">Correo</label>");
                formulario.OpenElement(25, "input");
                formulario.AddAttribute(26, "id", "cedula");
                formulario.AddAttribute(27, "type", "email");
                formulario.AddAttribute(28, "class", "form-control");
                formulario.AddAttribute(29, "placeholder", "Ingresa tu correo institucional");
                // Manual two-way binding: value is formatted from the model, onchange writes the
                // string back, and SetUpdatesAttributeName marks value as browser-updated so
                // re-renders do not overwrite typed text.
                formulario.AddAttribute(30, "value", BindConverter.FormatValue(usuario.usuario));
                formulario.AddAttribute(31, "onchange", EventCallback.Factory.CreateBinder(this, valor => usuario.usuario = valor, usuario.usuario));
                formulario.SetUpdatesAttributeName("value");
                formulario.CloseElement();
                formulario.CloseElement();

                formulario.OpenElement(32, "div");
                formulario.AddAttribute(33, "class", "mb-4");
                formulario.OpenComponent<RadzenCheckBox<bool>>(34);
                formulario.AddAttribute(35, "Name", "chkRememberMe");
                // The checkbox reads and writes rememberMe through Value/ValueChanged;
                // ValueExpression points at the same property for binding inside the EditForm.
                formulario.AddAttribute(36, "Value", rememberMe);
                formulario.AddAttribute(37, "ValueChanged", EventCallback.Factory.Create<bool>(this, (bool valor) => rememberMe = valor));
                formulario.AddAttribute(38, "ValueExpression", (Expression<Func<bool>>)(() => rememberMe));
                formulario.CloseComponent();
                formulario.OpenComponent<RadzenLabel>(39);
                formulario.AddAttribute(40, "Text", "Recuerda mis datos");
                formulario.AddAttribute(41, "Component", "chkRememberMe");
                formulario.AddAttribute(42, "Style", "margin-left: 8px; vertical-align: middle;");
                formulario.CloseComponent();
                formulario.CloseElement();

                // Plain submit button that triggers the EditForm's OnSubmit.
                formulario.AddMarkupContent(43, "<button id=\"boton\" type=\"submit\"> Ingresar </button>");
            }));
            builder.CloseComponent();
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(44, "section");
            builder.OpenElement(45, "div");
            builder.OpenElement(46, "h2");
            builder.AddAttribute(47, "class", "version");
            builder.AddMarkupContent(48, "© Contoso Language School / ");
            // The year comes from the server's local clock on each render.
            builder.AddContent(49, DateTime.Now.Year);
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            builder.AddMarkupContent(50, "<div class=\"col-md-7 col-imagen\" style=\"text-align: center;\"><div class=\"Imagen\"><img id=\"Imagenlogin\" style=\"height:100%; width:80%;\" src=\"/images/img-login.png\" alt=\"Imagenlogin\"></div></div>");
            builder.CloseElement();
            builder.CloseElement();
        }

        /// <summary>
        /// Runs the session check only on the first render. If ValidarRememberMe navigates to
        /// /Home, the page reloads. Otherwise _isLoading is cleared and StateHasChanged re-renders
        /// with the form. On an exception the error is logged and an alert shown, but the loader
        /// stays.
        /// </summary>
        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            try
            {
                if (firstRender)
                {
                    await ValidarRememberMe();
                    _isLoading = false;
                    StateHasChanged();
                }
            }
            catch (Exception ex)
            {
                this._logger.LogError(ex, "Error al cargar datos de login");
                await _jsRuntime.SweetAlertUsual("Error", "Error interno del servidor", IJSRuntimeExtension.TipoMensajeSweetAlert.error);
            }
        }

        /// <summary>
        /// Returns true only when a stored session exists, its last login is within two days, its
        /// user still has estado 1 and RememberMe is set. Every false path after the null check
        /// records a session-close audit entry and clears the session. The caller ignores the
        /// result.
        /// </summary>
        private async Task<bool> ValidarRememberMe()
        {
            var userSession = await _authenticationService.getActualSession();
           
            if (userSession == null)
            {
                return false;
            }

            var ipAddress = await _jsRuntime.GetIpAddress();
            // Example: a last_login three days ago gives TotalDays of about 3, which is above 2,
            // so the session expires. A null last_login becomes DateTime.MinValue, which always
            // exceeds the limit.
            if ((DateTime.Now - userSession.last_login.GetValueOrDefault()).TotalDays > 2)
            {
                await _userService.registrarAuditoriaCierreSesion(userSession.id_auditoria_login, userSession.UserName!, ipAddress,
                    $"La sesión se vence ya que han han pasado más de 2 días desde último login {userSession.last_login.GetValueOrDefault()}");
                await _authenticationService.LimpiarSesion();
                return false;
            }
            var usuario = await _userService.getUsuarioByUser(userSession.UserName);
            // Any state other than 1, or a user that no longer exists, closes the session.
            if (usuario?.estado != 1)
            {
                await _userService.registrarAuditoriaCierreSesion(userSession.id_auditoria_login, userSession.UserName!, ipAddress, "La sesión se vence ya se ha inactivado el usuario");
                await _authenticationService.LimpiarSesion();
                return false;
            }
            // Resuming stores the new IP and last_login before saving, so the two-day window
            // restarts from now. The circuit is connected before the forced reload.
            if (userSession.RememberMe)
            {
                userSession.Ip = ipAddress;
                userSession.last_login = DateTime.Now;
                await _authenticationService.updateActualSession(userSession);
                _authenticationService.conectarCircuito(userSession);
                await _userService.procesarIngreso(userSession.UserName!, ipAddress,"Exitoso, ingreso por RememberMe entrando a pantalla de login");
                // forceLoad true makes a full page load rather than client-side routing.
                _navigationManager.NavigateTo("/Home", true);
                return true;
            }
            else
            {
                // Without RememberMe, coming back to the login page ends the stored session.
                await _userService.registrarAuditoriaCierreSesion(userSession.id_auditoria_login, userSession.UserName!, ipAddress, "La sesión se vence ya el usuario ha vuelto a la página de login");
                await _authenticationService.LimpiarSesion();
                
            }
            return false;

        }
        /// <summary>
        /// Bound to the checkbox and passed to the OTP page as its bool text, True or False.
        /// </summary>
        private bool rememberMe { get; set; }
        /// <summary>
        /// Synchronous submit handler that starts its work in a local async void function. The
        /// EventCallback therefore completes at once, and every exception has to be caught inside
        /// that function.
        /// </summary>
        void Ingresar()
        {
            async void InnerInicioSesion()
            {       
                try
                {
                    // The loading alert is shown first; the empty-user branch replaces it with an
                    // error alert rather than closing it.
                    await _jsRuntime.SweetAlertLoading("Procesando", "Procesando solicitud");
                    if (String.IsNullOrEmpty(usuario.usuario))
                    {
                        await _jsRuntime.SweetAlertUsual("Error", "Debes diligenciar el usuario",  IJSRuntimeExtension.TipoMensajeSweetAlert.error);
                        return;
                    }

                    string ipAddress = await _jsRuntime.GetIpAddress();
                    ResponseDTO respuesta = await _userService.loginUsuario(usuario, ipAddress);
                    // Only an estado of exactly OK continues. On success, descripcion is forwarded
                    // as the login audit id; on failure, it is the message shown to the user.
                    if (respuesta.estado.Equals("OK"))
                    {
                
                        await _jsRuntime.InvokeVoidAsync("Swal.close");
                        Dictionary<string,string> parametros = new Dictionary<string, string>
                        {
                            { "usuario", usuario.usuario },
                            { "rememberme", this.rememberMe.ToString() },
                            { "idauditorialogin", respuesta.descripcion },
                        };
                        // The three values are encrypted into one string that becomes a single
                        // route segment, and the forced navigation reloads into the OTP page.
                        string encryptedParams = _encryptService.encriptarParametros(parametros);
                        _navigationManager.NavigateTo($"/OtpLogin/{encryptedParams}",true);
                }
                    else
                    {
                        await _jsRuntime.SweetAlertUsual("Error", respuesta.descripcion,  IJSRuntimeExtension.TipoMensajeSweetAlert.error);
                    }
                }
                catch (Exception e)
                {
                    // Logs the failure with the entered user, closes the loading alert, then shows
                    // a generic error.
                    this._logger.LogError(e, $"Error al realizar login para usuario {usuario.usuario}");
                    await _jsRuntime.InvokeVoidAsync("Swal.close");
                    await _jsRuntime.SweetAlertUsual("Error", "Error interno del servidor",  IJSRuntimeExtension.TipoMensajeSweetAlert.error);
                }
                
            }
            // Not awaited, so Ingresar returns before the login attempt finishes.
            InnerInicioSesion();
        }
    }
}
