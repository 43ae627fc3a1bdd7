/*
 * Home page that, after its first render, looks up the signed-in user by the session's user name
 * and shows their full name, logging and alerting on any failure.
 */
using Microsoft.AspNetCore.Components;
using PritaTec.Model;
using PritaTec.Model.Models.Configuracion.Perfilamiento;
using PritaTec.Model.Models.Auditoria;
using PritaTec.Services.Interfaces.Configuracion.Perfilamiento;
using PritaTec.Services.Interfaces.Utilidades;
using PritaTec.Web.Authentication;
using PritaTec.Web.Authorization;
using Microsoft.Extensions.Configuration;
using PritaTec.Services.Interfaces.Auditoria;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.JSInterop;
using PritaTec.Web.Helpers;
using PritaTec.Web.Shared;

namespace PritaTec.Web.Pages;

[PageInfo("", true, perfilable = false)]
[Route("/Home")]
public partial class Home
{
    private bool _isLoading = true;
    [CascadingParameter] protected UserSession session { get; set; }
    private string nombre_usuario = "";

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        try
        {
            if (firstRender)
            {
                Usuario usuario = await _userService.getUsuarioByUser(session.UserName);

                // With no matching user the method returns before `_isLoading` is cleared, so the
                // page stays in its loading state.
                if (usuario == null)
                {
                    return;
                }
                
                // Null parts concatenate as empty, so two blank parts give " ", which the
                // whitespace check below replaces with the session user name.
                nombre_usuario = usuario.nombres+" "+usuario.apellidos;

                if (string.IsNullOrWhiteSpace(nombre_usuario))
                {
                    nombre_usuario = session.UserName;
                }

                _isLoading = false;
                // Changes made in OnAfterRenderAsync are not re-rendered automatically, so this
                // call is what displays the name.
                StateHasChanged();
            }

        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error al cargar datos de Home");
            await _jsRuntime.SweetAlertUsual("Error", "Error interno del servidor", IJSRuntimeExtension.TipoMensajeSweetAlert.error);
        }
    }
}
