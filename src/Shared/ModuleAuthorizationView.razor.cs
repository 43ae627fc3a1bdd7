/*
 * Shows the caller's Authorize fragment only when the signed-in user's role includes the module
 * named by id_modulo, and shows NotAuthorize otherwise. The first render shows an "Autorizando..."
 * placeholder. After that render, OnAfterRenderAsync runs consultarModulos, which loads the role's
 * modules from _authService.roles into modulosUsuario. It then runs tieneAccesoModulo to match the
 * id, clears _isLoading and re-renders. Any missing id, parse failure or lookup error ends in the
 * NotAuthorize branch.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using Microsoft.JSInterop;
using PritaTec.Model.Models.Configuracion.Perfilamiento;
using PritaTec.Services.Interfaces.Auditoria;
using PritaTec.Services.Interfaces.Utilidades;
using PritaTec.Web.Authentication;
using PritaTec.Web.Authorization;

namespace PritaTec.Web.Shared
{
    public class ModuleAuthorizationView : ComponentBase
    {

        /// <summary>
        /// Starts true so the first render shows the placeholder; only OnAfterRenderAsync clears
        /// it.
        /// </summary>
        bool _isLoading = true;

        #region Authentication
        [Inject]
        private ILogger<PageAuthorizationView> _logger { get; set; }
        [Inject]
        private AuthorizationService _authService { get; set; }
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

        private bool autorizado;

        /// <summary>
        /// Compared as a long, so "12" matches a module whose id_modulo is 12, while an empty or
        /// non-numeric value is never authorized.
        /// </summary>
        [Parameter]
        public string id_modulo { get; set; }

        [Parameter]
        public RenderFragment Authorize { get; set; }

        [Parameter]
        public RenderFragment NotAuthorize { get; set; }

        [CascadingParameter]
        protected UserSession userSession { get; set; }

        /// <summary>
        /// Set by consultarModulos; after it returns this is never null, at worst an empty list.
        /// </summary>
        private IEnumerable<Modulo> modulosUsuario;

        /// <summary>
        /// Each branch uses its own sequence number, so the diff treats placeholder, authorized and
        /// unauthorized content as distinct frames.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            if (_isLoading)
            {
                builder.AddMarkupContent(0, "<span>Autorizando...</span>");
                return;
            }

            if (autorizado)
            {
                builder.AddContent(1, Authorize);
                return;
            }

            builder.AddContent(2, NotAuthorize);
        }

        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            try
            {
                // The check runs only once; later renders or a changed id_modulo do not
                // re-evaluate access.
                if (firstRender)
                {

                    if (string.IsNullOrEmpty(id_modulo))
                    {

                        _logger.LogError("Módulo no perfilado: No se definió id");
                        autorizado = false;
                        _isLoading = false;
                        // State changed inside OnAfterRenderAsync does not re-render by itself, so
                        // StateHasChanged is needed to leave the placeholder.
                        StateHasChanged();
                        return;
                    }

                    await consultarModulos();

                    autorizado = tieneAccesoModulo(id_modulo);

                    _isLoading = false;
                    StateHasChanged();
                    return;
                }
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error al verificar autorización de módulo");
                autorizado = false;
                _isLoading = false;
                StateHasChanged();
            }
        }

        private async Task consultarModulos()
        {
            try
            {
                if (!string.IsNullOrEmpty(userSession.UserName))
                {
                    // Role "3" selects the role with id_rol 3; a non-numeric Role, no matching
                    // role (null .modulos) or a null session throws, and the catch below turns
                    // that into an empty list.
                    modulosUsuario = _authService.roles.FirstOrDefault(r => r.id_rol == long.Parse(userSession.Role)).modulos;
                }
                else
                {
                    modulosUsuario = new List<Modulo>();
                }

                // A matched role with null modulos is treated as having no modules.
                if (modulosUsuario == null)
                {
                    modulosUsuario = new List<Modulo>();
                }

            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error al consultar módulos para perfilamiento");
                modulosUsuario = new List<Modulo>();
            }
        }

        private bool tieneAccesoModulo(string id_modulo)
        {
            try
            {
                // A non-numeric id makes long.Parse throw; the empty catch then falls through to
                // false.
                return modulosUsuario.Any(m => m.id_modulo == long.Parse(id_modulo));
            }
            catch (Exception)
            {
            }

            return false;
        }

        #endregion
    }
}
