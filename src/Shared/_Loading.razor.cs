/*
 * Code-behind for the _Loading component, holding only injected services, with no parameters,
 * state or methods.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Routing;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Configuration;
using Microsoft.JSInterop;
using PritaTec.Services.Interfaces.Auditoria;
using PritaTec.Services.Interfaces.Utilidades;
using PritaTec.Web.Authentication;

namespace PritaTec.Web.Shared
{
	public partial class _Loading
	{
		/// <summary>
		/// Each of these types must be registered with the service provider, or creating the
		/// component throws.
		/// </summary>
		[Inject] private IEncryptService _encryptService { get; set; }
		[Inject] private IConfiguration _config { get; set; }
		[Inject] private IAuditoriaService _auditoriaService { get; set; }
		[Inject] private AuthenticationService _authenticationService { get; set; }
		[Inject] private AuthenticationStateProvider _authStateProvider { get; set; }
		[Inject] private NavigationManager _navigationManager { get; set; }
		[Inject] private IJSRuntime _jsRuntime { get; set; }
	}
}
