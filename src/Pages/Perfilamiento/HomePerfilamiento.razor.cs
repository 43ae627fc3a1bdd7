/*
 * Renders the profiling module's landing page. It shows a loader until the signed-in user's name
 * is found, then a greeting banner and cards that link to roles, users and home.
 * OnAfterRenderAsync looks the user up by the cascaded session's user name, fills nombre_usuario,
 * clears _isLoading and asks for a re-render. BuildRenderTree reads those two fields to choose
 * between the loader and the page. The roles and users cards are wrapped in
 * ModuleAuthorizationView with a module id, while the home card is plain markup.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using PritaTec.Services.Interfaces.Configuracion.Perfilamiento;
using PritaTec.Services.Interfaces.Utilidades;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using PritaTec.Model.Models.Configuracion.Perfilamiento;
using PritaTec.Services.Interfaces.Auditoria;
using Microsoft.AspNetCore.Components.Authorization;
using PritaTec.Web.Authentication;
using PritaTec.Web.Authorization;
using PritaTec.Web.Helpers;
using PritaTec.Web.Shared;
using Microsoft.JSInterop;

namespace PritaTec.Web.Pages.Perfilamiento
{
    [PageInfo("Pagina Principal Módulo Perfilamiento", true, id_modulo = "1")]
    [Route("/Perfilamiento")]
    public class HomePerfilamiento : ComponentBase
    {
        #region Parameters
        /// <summary>
        /// Supplied by an ancestor component; if it is null when OnAfterRenderAsync reads UserName,
        /// the exception is caught, logged and shown as an alert.
        /// </summary>
        [CascadingParameter]
        protected UserSession session { get; set; }
        #endregion


        #region Injected Services
        [Inject]
        private ILogger<HomePerfilamiento> _logger { get; set; }
        [Inject]
        private IUserService _userService { get; set; }
        [Inject]
        private IEncryptService _encryptService { get; set; }
        [Inject]
        private IConfiguration _config { get; set; }
        [Inject]
        private IAuditoriaService _auditoriaService { get; set; }
        [Inject]
        private AuthenticationService _authenticationService { get; set; }
        [Inject]
        private AuthenticationStateProvider _authStateProvider { get; set; }
        [Inject]
        private NavigationManager _navigationManager { get; set; }
        [Inject]
        private IJSRuntime _jsRuntime { get; set; }
        #endregion
        #region Variables

        /// <summary>
        /// Starts true so the first render shows only the loader; only a successful user lookup
        /// sets it to false.
        /// </summary>
        private bool _isLoading = true;
        private string nombre_usuario = "";

        /// <summary>
        /// Added as a bare attribute to every element and to the style tag, so style rules keyed on
        /// it reach only this page's markup.
        /// </summary>
        private const string Scope = "b-qgjtlqaegc";

        #endregion

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // Emitted before the loading check, so it is present in both the loader and the full
            // page.
            builder.AddMarkupContent(0, $"<style {Scope}>\r\n\t\r\n\r\n}}\r\n</style>");
            // Sequence numbers are fixed per call site, not per render, so the renderer can match
            // the loader and page frames across re-renders.
            if (_isLoading)
            {
                builder.OpenComponent<_Loading>(1);
                builder.CloseComponent();
                return;
            }

            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "cont");
            builder.AddAttribute(4, Scope);
            builder.AddMarkupContent(5, $"<img style=\"width:100%\" src=\"assetsMainSite/imagesHome/bg.png\" {Scope}>\r\n");
            builder.OpenElement(6, "div");
            builder.AddAttribute(7, "class", "top-left");
            builder.AddAttribute(8, Scope);
            builder.OpenElement(9, "h1");
            builder.AddAttribute(10, Scope);
            builder.AddContent(11, "Bienvenido/a ");
            builder.AddContent(12, nombre_usuario);
            builder.CloseElement();
            builder.AddMarkupContent(13, $"\r\n<h5 {Scope}>¿Qué harás hoy?</h5>");
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(14, "div");
            builder.AddAttribute(15, "class", "row-cards");
            builder.AddAttribute(16, Scope);
            // Each AddModuleCard call takes three sequence numbers: Roles uses 17 to 19 and Users
            // uses 20 to 22, which is why the home card starts at 23.
            AddModuleCard(builder, 17, "2", CardMarkup("/Perfilamiento/Roles", "1.png", "Roles", "Consulta, agrega o edita roles", true));
            AddModuleCard(builder, 20, "3", CardMarkup("/Perfilamiento/Usuarios", "2.png", "Usuarios", "Consulta, agrega o edita usuarios"));
            // Not wrapped in an authorization view, so this card is rendered for every user who
            // reaches the loaded page.
            builder.AddMarkupContent(23, CardMarkup("/Home", "2.png", "Home", "Volver a la pantalla principal"));
            builder.CloseElement();
        }

        /// <summary>
        /// Passes the card markup as the Authorize fragment of ModuleAuthorizationView, together
        /// with the module id. It uses sequence, sequence + 1 and sequence + 2.
        /// </summary>
        private static void AddModuleCard(RenderTreeBuilder builder, int sequence, string idModulo, string cardMarkup)
        {
            builder.OpenComponent<ModuleAuthorizationView>(sequence);
            builder.AddAttribute(sequence + 1, "id_modulo", idModulo);
            // The fragment builds its own child tree, so its sequence numbering restarts at 0.
            builder.AddAttribute(sequence + 2, "Authorize", (RenderFragment)(child => child.AddMarkupContent(0, cardMarkup)));
            builder.CloseComponent();
        }

        /// <summary>
        /// All arguments are interpolated verbatim into raw markup, without HTML encoding.
        /// </summary>
        private static string CardMarkup(string href, string image, string title, string description, bool centerImage = false)
        {
            // Only the Roles card passes true, which adds an inline centering style to its image
            // container.
            string imageStyle = centerImage ? " style=\"text-align: center\"" : "";
            return $"<div class=\"col\" {Scope}><a href=\"{href}\" {Scope}><div class=\"card\" {Scope}>" +
                   $"<div class=\"card-img-actions mx-1 \"{imageStyle} {Scope}><img src=\"assetsMainSite/imagesHome/{image}\" {Scope}></div>\r\n\r\n" +
                   $"<div class=\"card-body\" {Scope}><div class=\"d-flex align-items-start flex-nowrap\" {Scope}><div {Scope}>" +
                   $"<h6 class=\"fw-semibold me-2\" {Scope}>{title}</h6>\r\n" +
                   $"<span {Scope}>{description}</span></div></div></div></div></a></div>";
        }

        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            try
            {
                if (firstRender)
                {
                    // The lookup runs after the first render, which only shows the loader. If no
                    // user is found or the call throws, _isLoading stays true and the loader
                    // remains; a thrown error is logged and shown.
                    Usuario? usuario = await _userService.getUsuarioByUser(session.UserName);
                    if ( usuario == null) { return; }
                    // Null parts concatenate as empty strings, so a user with no names yields " ",
                    // which the next check replaces.
                    nombre_usuario = usuario.nombres + " " + usuario.apellidos;
                    
                    if (string.IsNullOrWhiteSpace(nombre_usuario))
                    {
                        nombre_usuario = session.UserName;
                    }
                    _isLoading = false;
                    // Needed because finishing OnAfterRenderAsync does not by itself render again,
                    // so without it the loader would stay on screen.
                    StateHasChanged();
                }
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error al cargar datos de Perfilamiento");
                // Shows a generic message to the user, while the full exception goes only to the
                // log.
                await _jsRuntime.SweetAlertUsual("Error", "Error interno del servidor", IJSRuntimeExtension.TipoMensajeSweetAlert.error);
            }
        }
    }
}
