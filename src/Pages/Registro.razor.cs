/*
 * Renders an attendance page for the site named in the route and records an entry, exit or
 * transfer for a worker's document number. After the first render it checks that the route value
 * is present and that the client IP from the host is in the authorized list. Only then does it
 * fill the site field and drop the loading view. On submit it asks the browser for its position
 * through JavaScript, checks the permission flag and that the site still matches the route, adds
 * IP and coordinates, and sends the record to the worker service. An OK reply swaps the form for a
 * success view and leaves the page after five seconds.
 */
using System.Globalization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using Microsoft.JSInterop;
using Newtonsoft.Json;
using PritaTec.Model.DTO;
using PritaTec.Model.Models.Colaboradores;
using PritaTec.Model.Models.Configuracion.Perfilamiento;
using PritaTec.Model.Response;
using PritaTec.Services.Colaboradores;
using PritaTec.Services.Configuracion.Perfilamiento;
using PritaTec.Services.Interfaces.Auditoria;
using PritaTec.Services.Interfaces.Colaboradores;
using PritaTec.Services.Interfaces.Configuracion.Perfilamiento;
using PritaTec.Services.Interfaces.Utilidades;
using PritaTec.Web.Authentication;
using PritaTec.Web.Helpers;
using PritaTec.Web.Models;
using PritaTec.Web.Shared;


namespace PritaTec.Web.Pages {
    [Layout(typeof(RegistroLayout))]
    [Route("/Registro/{sede}")]
    public class Registro : ComponentBase {
        [Inject] private ILogger<Registro> _logger { get; set; } = null!;
        [Inject] private IUserService _userService { get; set; } = null!;
        [Inject] private IColaboradorService _colaboradorService { get; set; } = null!;
        [Inject] private IEncryptService _encryptService { get; set; } = null!;
        [Inject] private IConfiguration _config { get; set; } = null!;
        [Inject] private IAuditoriaService _auditoriaService { get; set; } = null!;
        [Inject] private AuthenticationService _authenticationService { get; set; } = null!;
        [Inject] private AuthenticationStateProvider _authStateProvider { get; set; } = null!;
        [Inject] private NavigationManager _navigationManager { get; set; } = null!;
        [Inject] private IJSRuntime _jsRuntime { get; set; } = null!;

        /// <summary>
        /// Route segment; it is copied into registro.sede only after the IP check passes, and on
        /// submit the two must still be equal.
        /// </summary>
        [Parameter] public string sede { get; set; } = null!;
        // IP con la que el servidor recibió la página (_Host); el navegador no la puede cambiar
        [CascadingParameter(Name = "ip_address")] private string ip_address { get; set; } = null!;
        /// <summary>
        /// Filled from the description of a successful service reply and passed to RegistroExitoso
        /// as its name.
        /// </summary>
        private string nombre_registro_exitoso = "";
        /// <summary>
        /// Starts true so the first render shows only _Loading; OnAfterRenderAsync clears it once
        /// both checks pass, so a failed check or exception leaves the spinner in place.
        /// </summary>
        private bool _isLoading = true;
        /// <summary>
        /// Set by ProcesarRegistro on an OK reply; BuildRenderTree checks it after _isLoading, so
        /// it replaces the form but not the loading view.
        /// </summary>
        private bool _registroExitoso = false;
        /// <summary>
        /// Replaced on every submit by the first item the browser returns, and becomes null when
        /// that list is empty.
        /// </summary>
        private UbicacionDTO ubicacion = new();
        /// <summary>
        /// Bound to the form fields and sent to the service; IP and coordinates are added just
        /// before sending, not by the user.
        /// </summary>
        private RegistroAsistencia registro = new();
        private bool ip_no_valida = false;

        /// <summary>
        /// Report options in display order; each option's value equals its label, so tipo_reporte
        /// receives the exact text shown.
        /// </summary>
        private static readonly string[] tiposReporte = { "Entrada", "Salida", "Traslado Salida", "Traslado Entrada" };

        /// <summary>
        /// Builds one of three exclusive views, checked in order: loading, success, then the form.
        /// Sequence numbers are fixed per call site so the renderer can match elements between
        /// renders; inside the loop the same numbers repeat for every option.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder) {
            if (_isLoading) {
                builder.OpenComponent<_Loading>(0);
                builder.CloseComponent();
                return;
            }
            if (_registroExitoso) {
                builder.OpenComponent<RegistroExitoso>(1);
                builder.AddAttribute(2, "nombre", nombre_registro_exitoso);
                builder.CloseComponent();
                return;
            }

            builder.OpenElement(3, "div");
            builder.AddAttribute(4, "class", "website");
            builder.AddMarkupContent(5, "<section><div class=\"head\" id=\"headSmart\"><img id=\"smart\" src=\"https://images.example/logo.png\" alt=\"Logo de Instituto Ejemplo\"></div></section>\r\n");
            builder.AddMarkupContent(6, "<section><div id=\"titulo\"><h2 id=\"elTitulo\">Bienvenid@</h2></div></section>\r\n");
            builder.AddMarkupContent(7, "<section><div id=\"titulo\"><h2 id=\"elTitulo2\">\r\n Registra tu asistencia diligenciando\r\n los siguientes datos\r\n </h2></div></section>\r\n");

            builder.OpenElement(8, "section");
            builder.OpenElement(9, "div");
            builder.AddAttribute(10, "class", "container");
            builder.AddAttribute(11, "id", "formulario");
            builder.OpenElement(12, "div");
            builder.AddAttribute(13, "id", "formularioRegistro");
            builder.AddAttribute(14, "name", "formularioRegistro");
            builder.AddAttribute(15, "class", "needs-validation");

            // Documento
            builder.OpenElement(16, "div");
            builder.AddAttribute(17, "class", "mb-3");
            builder.AddMarkupContent(18, "<label for=\"cedula\" class=\"form-label\">Documento</label>\r\n");
            builder.OpenElement(19, "input");
            builder.AddAttribute(20, "type", "number");
            builder.AddAttribute(21, "name", "cedula");
            builder.AddAttribute(22, "id", "cedula");
            builder.AddAttribute(23, "class", "form-control");
            builder.AddAttribute(24, "placeholder", "Ingresa tu número de documento");
            // Bound as a nullable long with the invariant culture, so an empty box binds to null
            // and a digit string such as 1020304050 binds to that number regardless of server
            // culture.
            builder.AddAttribute(25, "value", BindConverter.FormatValue(registro.cedula_colaborador, CultureInfo.InvariantCulture));
            builder.AddAttribute(26, "onchange", EventCallback.Factory.CreateBinder(this, (long? valor) => registro.cedula_colaborador = valor, registro.cedula_colaborador, CultureInfo.InvariantCulture));
            // Marks value as updated by the onchange binder, so the renderer keeps the typed value
            // in the DOM instead of overwriting it.
            builder.SetUpdatesAttributeName("value");
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(28, "div");
            builder.AddAttribute(29, "class", "row");

            // Tipo de reporte
            builder.OpenElement(30, "div");
            builder.AddAttribute(31, "class", "mb-3");
            builder.AddMarkupContent(32, "<label for=\"reporta\" class=\"form-label\"> ¿Qué reportas? </label>\r\n");
            builder.OpenElement(33, "select");
            builder.AddAttribute(34, "class", "form-select");
            builder.AddAttribute(35, "id", "reporta");
            builder.AddAttribute(36, "name", "reporta");
            builder.AddAttribute(37, "value", BindConverter.FormatValue(registro.tipo_reporte));
            builder.AddAttribute(38, "onchange", EventCallback.Factory.CreateBinder(this, (string valor) => registro.tipo_reporte = valor, registro.tipo_reporte));
            builder.SetUpdatesAttributeName("value");
            // This placeholder option has an empty value, so leaving it selected binds
            // tipo_reporte to an empty string.
            builder.OpenElement(39, "option");
            builder.AddAttribute(40, "value");
            builder.AddContent(41, "[Seleccionar]");
            builder.CloseElement();
            foreach (var tipo in tiposReporte) {
                builder.OpenElement(43, "option");
                builder.AddAttribute(44, "value", tipo);
                builder.AddContent(45, tipo);
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.CloseElement();

            // Sede
            builder.OpenElement(59, "div");
            builder.AddAttribute(60, "class", "col");
            builder.OpenElement(61, "div");
            builder.AddAttribute(62, "class", "mb-3");
            builder.AddMarkupContent(63, "<label for=\"sede\" class=\"form-label\"> ¿En qué sede? </label>\r\n");
            builder.OpenElement(64, "input");
            builder.AddAttribute(65, "type", "text");
            builder.AddAttribute(66, "id", "sede");
            builder.AddAttribute(67, "class", "form-control");
            builder.AddAttribute(68, "name", "sede");
            // Read-only on the page but still bound; ProcesarRegistro rejects the submit if this
            // value no longer equals the route value, so a change made through the DOM is caught
            // there.
            builder.AddAttribute(69, "readonly", "readonly");
            builder.AddAttribute(70, "value", BindConverter.FormatValue(registro.sede));
            builder.AddAttribute(71, "onchange", EventCallback.Factory.CreateBinder(this, (string valor) => registro.sede = valor, registro.sede));
            builder.SetUpdatesAttributeName("value");
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            // Botón de envío
            builder.OpenElement(73, "div");
            builder.AddAttribute(74, "id", "boton");
            builder.AddAttribute(75, "class", "mb-4 mt-4");
            builder.OpenElement(76, "button");
            builder.AddAttribute(77, "id", "boton");
            builder.AddAttribute(78, "type", "button");
            // A plain button calling ProcesarRegistro directly; the container is a div rather than
            // a form, so nothing is posted and the page does not reload.
            builder.AddAttribute(79, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ProcesarRegistro));
            builder.AddContent(80, " Enviar registro ");
            builder.CloseElement();
            builder.CloseElement();

            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }

        /// <summary>
        /// The checks use JavaScript interop, which needs a rendered page, so they run only on the
        /// first render; later renders skip the whole block.
        /// </summary>
        protected override async Task OnAfterRenderAsync(bool firstRender) {
            try {
                if (firstRender) {
                    await _jsRuntime.InvokeVoidAsync("replaceURL", "Registro");
                    // An empty site shows an error and navigates away with _isLoading still true,
                    // so the form is never shown.
                    if(string.IsNullOrEmpty(sede)) {
                        await _jsRuntime.SweetAlertConfirmSuccess("Error", "URL no válida", IJSRuntimeExtension.TipoMensajeSweetAlert.error);
                        _navigationManager.NavigateTo("https://google.com", false);
                        return;
                    }

                    // Compares with string Equals, which is exact and case-sensitive; an IP not in
                    // the list forces a full reload to /NoAutorizado.
                    var ips = _userService.consultarIpsAutorizados();
                    if (!ips.Any(ip => ip.ip_address.Equals(ip_address))) {
                        _navigationManager.NavigateTo("/NoAutorizado", true);
                        return;
                    }
                    // The site is set and the form revealed only after both checks;
                    // StateHasChanged is needed because field changes in OnAfterRenderAsync do not
                    // trigger a render on their own.
                    registro.sede = sede;
                    _isLoading = false;
                    StateHasChanged();
                }
            } catch(Exception err) {
                // Any failure here, including the IP query, is logged and shown as a generic error
                // while the page stays in the loading view.
                _logger.LogError(err, "Error al cargar/consultar datos para registro de asistencia");
                await _jsRuntime.SweetAlertUsual("Error", "Error interno del servidor", IJSRuntimeExtension.TipoMensajeSweetAlert.error);
            }
        }
        /// <summary>
        /// Expects getPosition to return a JSON array of location objects and keeps the first; an
        /// empty array leaves ubicacion null, which the caller treats as missing permission.
        /// </summary>
        private async Task procesarUbicacion() {

            string jsonString = await _jsRuntime.InvokeAsync<string>("getPosition");
            var result = JsonConvert.DeserializeObject<IEnumerable<UbicacionDTO>>(jsonString);
            ubicacion = result.FirstOrDefault();
        }
        /// <summary>
        /// Opens a loading alert first; each early return replaces it with an error alert, and only
        /// the OK path closes it with SweetAlertClose.
        /// </summary>
        private async Task ProcesarRegistro() {
            try {
                await _jsRuntime.SweetAlertLoading("Procesando", "Procesando solicitud");
                await procesarUbicacion();
                if (ubicacion == null) {
                    await _jsRuntime.SweetAlertConfirmSuccess("Error", "Debes conceder permisos de ubicación para poder realizar el registro", IJSRuntimeExtension.TipoMensajeSweetAlert.error);
                    return;
                }
                // A location can come back with permitida false, and that case gets the same
                // message as having no location at all.
                if (!ubicacion.permitida) {
                    await _jsRuntime.SweetAlertConfirmSuccess("Error", "Debes conceder permisos de ubicación para poder realizar el registro", IJSRuntimeExtension.TipoMensajeSweetAlert.error);
                    return;
                }
                // For example, route /Registro/Norte with the field changed to Sur stops here with
                // the message "Sede Sur no válida".
                if (!registro.sede.Equals(sede)) {
                    await _jsRuntime.SweetAlertConfirmSuccess("Error", $"Sede {registro.sede} no válida", IJSRuntimeExtension.TipoMensajeSweetAlert.error);
                    return;
                }
                // The IP comes from the cascading parameter set on the server, not from any form
                // field.
                registro.ip_address = ip_address;

                registro.latitud = ubicacion.latitud;
                registro.longitud = ubicacion.longitud;

                var response = await _colaboradorService.insertarRegistroAsistencia(registro);

                // Only an estado of exactly "OK" counts as success; any other value shows the
                // reply's descripcion as the error text.
                if (response.estado.Equals("OK")) {
                    nombre_registro_exitoso = response.descripcion;
                    _registroExitoso = true;
                    await _jsRuntime.SweetAlertClose();
                    // StateHasChanged renders the success view before the five-second wait, then
                    // the browser is sent away without a forced reload.
                    StateHasChanged();
                    await Task.Delay(5000);
                    _navigationManager.NavigateTo("https://google.com", false);
                }
                else
                    await _jsRuntime.SweetAlertUsual("Error", response.descripcion, IJSRuntimeExtension.TipoMensajeSweetAlert.error);
            } catch (Exception err) {
                _logger.LogError(err, "Error al procesar registro");
                await _jsRuntime.SweetAlertUsual("Error", "Error interno del servidor", IJSRuntimeExtension.TipoMensajeSweetAlert.error);
            }
        }
    }
}
