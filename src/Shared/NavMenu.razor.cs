/*
 * Code-behind for the NavMenu component. It takes its services by injection, an EventCallback from
 * the parent and a UserSession cascaded from an ancestor, and after the first render it moves
 * _isLoading from true to false and requests re-renders.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Routing;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using Microsoft.JSInterop;
using Radzen;
using Radzen.Blazor;
using PritaTec.Services.Interfaces.Auditoria;
using PritaTec.Services.Interfaces.Utilidades;
using PritaTec.Web.Authentication;
using static System.Net.Mime.MediaTypeNames;

namespace PritaTec.Web.Shared
{
	public partial class NavMenu
	{
		/// <summary>
		/// Starts true, so any markup bound to it sees the loading state on the first render.
		/// </summary>
		private bool _isLoading = true;

		[Inject] private ILogger<NavMenu> _logger { get; set; }
		[Inject] private IEncryptService _encryptService { get; set; }
		[Inject] private IConfiguration _config { get; set; }
		[Inject] private IAuditoriaService _auditoriaService { get; set; }
		[Inject] private AuthenticationService _authenticationService { get; set; }
		[Inject] private AuthenticationStateProvider _authStateProvider { get; set; }
		[Inject] private NavigationManager _navigationManager { get; set; }
		[Inject] private IJSRuntime _jsRuntime { get; set; }


		[Parameter] public EventCallback eventoCerrarSession { get; set; }
		/// <summary>
		/// Filled from an ancestor's CascadingValue of type UserSession; stays null if no ancestor
		/// supplies one.
		/// </summary>
		[CascadingParameter] protected UserSession session { get; set; }

		protected override async Task OnAfterRenderAsync(bool firstRender)
		{
			if (firstRender)
			{
				// There is no await between these steps, so the flag ends false before the method
				// returns.
				_isLoading = true;
				StateHasChanged();
				_isLoading = false;
				StateHasChanged();

			}
		}

	
	}
}
