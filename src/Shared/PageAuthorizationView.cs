/*
 * Picks one of two fragments by reading the PageInfo attribute on the routed page type and the
 * role in the cascaded session. The role's modules are looked up in the role list held by the
 * injected AuthorizationService. The check runs inside BuildRenderTree, so it is repeated on each
 * render and never cached.
 */
using System.Reflection;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using PritaTec.Model.Models.Configuracion.Perfilamiento;
using PritaTec.Web.Authentication;
using PritaTec.Web.Authorization;

namespace PritaTec.Web.Shared
{
    /// <summary>
    /// Muestra Authorize cuando la página enrutada no es perfilable o cuando el rol de la sesión tiene
    /// el módulo de su PageInfo; si no, muestra NotAuthorize.
    /// </summary>
    public class PageAuthorizationView : ComponentBase
    {
        #region Authentication
        [Inject]
        private ILogger<PageAuthorizationView> _logger { get; set; }
        [Inject]
        private AuthorizationService _authService { get; set; }

        [Parameter]
        public RenderFragment Authorize { get; set; }

        [Parameter]
        public RenderFragment NotAuthorize { get; set; }

        [CascadingParameter]
        protected UserSession userSession { get; set; }

        [CascadingParameter]
        protected Microsoft.AspNetCore.Components.RouteData routeData { get; set; }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.AddContent(0, tieneAccesoPagina() ? Authorize : NotAuthorize);
        }

        private bool tieneAccesoPagina()
        {
            // With no routeData, pageInfo is null and the page counts as open.
            var pageInfo = routeData?.PageType.GetCustomAttribute<PageInfo>();
            if (pageInfo == null || !pageInfo.perfilable)
            {
                return true;
            }
            try
            {
                // An unknown role id yields an empty module list, so access is refused. A null
                // session, a non-numeric Role or a non-numeric id_modulo throws, and the catch
                // logs the error and returns false.
                List<Modulo> modulos = _authService.roles.FirstOrDefault(r => r.id_rol == long.Parse(userSession.Role))?.modulos ?? new List<Modulo>();
                return modulos.Any(m => m.id_modulo == long.Parse(pageInfo.id_modulo));
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error al verificar autorización de página");
                return false;
            }
        }
        #endregion
    }
}
