/*
 * Renders a six-digit one-time-code entry card as a hand-built Blazor render tree, with a status
 * line, six numeric inputs, a resend link and a verify button. The parent supplies otp_code, whose
 * C1 to C6 strings are written back by each input's change binder, and the two callbacks that run
 * when resend or verify is clicked. BuildRenderTree calls AddDigitInput once per digit, in order,
 * so the inputs appear left to right and point to their neighbours by id. otp_code must be set
 * before the first render, because every render reads all six of its fields.
 */
using System;
using System.Globalization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Configuration;
using Microsoft.JSInterop;
using PritaTec.Model.DTO;
using PritaTec.Services.Interfaces.Auditoria;
using PritaTec.Services.Interfaces.Utilidades;
using PritaTec.Web.Authentication;

namespace PritaTec.Web.Shared
{
    public class _OTPScreen : ComponentBase
    {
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

        /// <summary>
        /// Drives only the verify button: while false the button is rendered disabled, so the
        /// parent must set it once a code has been sent.
        /// </summary>
        [Parameter]
        public bool otp_enviado { get; set; }
        [Parameter]
        public OTP_DTO otp_code { get; set; }
        [Parameter]
        public EventCallback eventoVerificarOTP { get; set; }
        [Parameter]
        public EventCallback eventoReenviarOTP { get; set; }
        /// <summary>
        /// Defaults to true, so the loading indicator shows instead of mensaje until the parent
        /// passes false.
        /// </summary>
        [Parameter]
        public bool enviando_otp { get; set; } = true;
        [Parameter]
        public string mensaje { get; set; } = "El código ha sido enviado al e-mail registrado";
        [Parameter]
        public string mensajeReenviar1 { get; set; } = "¿No recibiste el OTP?";
        [Parameter]
        public string mensajeReenviar2 { get; set; } = "Reenviar";

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "container d-flex justify-content-center align-items-center");
            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "card text-center");

            builder.OpenElement(4, "div");
            builder.AddAttribute(5, "class", "card-header p-5");
            builder.AddMarkupContent(6, "<img src=\"assetsOTP/mobile.png\">\r\n");
            builder.AddMarkupContent(7, "<h5 class=\"mb-2\">VERIFICACIÓN OTP</h5>\r\n");
            builder.OpenElement(8, "div");
            if (enviando_otp)
            {
                builder.AddMarkupContent(9, "<img src=\"/assetsOTP/loading_gif.gif\" style=\"width:30px\">\r\n");
                builder.AddMarkupContent(10, "<small>Enviando mensajes...</small>");
            }
            else
            {
                builder.OpenElement(11, "small");
                builder.AddContent(12, mensaje);
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(13, "div");
            builder.AddAttribute(14, "class", "input-container d-flex flex-row justify-content-center mt-2 digit-group main");
            // Each lambda captures otp_code, so a change in an input updates the field of whatever
            // object otp_code holds at that moment. The sequence numbers 15 to 20 stay fixed per
            // digit, which keeps the diff stable across renders.
            AddDigitInput(builder, 15, 1, otp_code.C1, value => otp_code.C1 = value);
            AddDigitInput(builder, 16, 2, otp_code.C2, value => otp_code.C2 = value);
            AddDigitInput(builder, 17, 3, otp_code.C3, value => otp_code.C3 = value);
            AddDigitInput(builder, 18, 4, otp_code.C4, value => otp_code.C4 = value);
            AddDigitInput(builder, 19, 5, otp_code.C5, value => otp_code.C5 = value);
            AddDigitInput(builder, 20, 6, otp_code.C6, value => otp_code.C6 = value);
            builder.CloseElement();

            builder.OpenElement(21, "div");
            builder.OpenElement(22, "small");
            builder.AddContent(23, mensajeReenviar1);
            builder.AddMarkupContent(24, "\r\n");
            builder.OpenElement(25, "a");
            builder.AddAttribute(26, "href", "javascript:void(0)");
            builder.AddAttribute(27, "class", "text-decoration-none");
            // Wraps the parent's callback so a click runs it with this component as receiver. The
            // href does nothing itself, so the click handler is the link's only effect.
            builder.AddAttribute(28, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, eventoReenviarOTP));
            builder.AddContent(29, mensajeReenviar2);
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(30, "div");
            builder.AddAttribute(31, "class", "mt-3 mb-5");
            builder.OpenElement(32, "button");
            builder.AddAttribute(33, "type", "button");
            // Blazor leaves out a boolean attribute whose value is false, so the button can be
            // clicked only while otp_enviado is true.
            builder.AddAttribute(34, "disabled", !otp_enviado);
            builder.AddAttribute(35, "class", "btn btn-success px-4 verify-btn");
            builder.AddAttribute(36, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, eventoVerificarOTP));
            builder.AddContent(37, "Verificar");
            builder.CloseElement();
            builder.CloseElement();

            builder.CloseElement();
            builder.CloseElement();
        }

        /// <summary>
        /// Emits one numeric input bound to a single OTP character, identified as digit-N for N
        /// from 1 to 6.
        /// </summary>
        private void AddDigitInput(RenderTreeBuilder builder, int sequence, int digit, string value, Action<string> setValue)
        {
            // Opening a region gives the inner elements their own sequence space, so the 0 to 8
            // used below do not clash between the six calls or with the outer tree.
            builder.OpenRegion(sequence);
            builder.OpenElement(0, "input");
            builder.AddAttribute(1, "type", "number");
            builder.AddAttribute(2, "class", "m-1 text-center form-control rounded");
            builder.AddAttribute(3, "id", "digit-" + digit);
            builder.AddAttribute(4, "name", "digit-" + digit);
            // Neighbour links stop at the ends. For example, digit 3 gets data-next digit-4 and
            // data-previous digit-2, digit 1 gets no data-previous and digit 6 gets no data-next.
            if (digit < 6)
            {
                builder.AddAttribute(5, "data-next", "digit-" + (digit + 1));
            }
            if (digit > 1)
            {
                builder.AddAttribute(6, "data-previous", "digit-" + (digit - 1));
            }
            builder.AddAttribute(7, "value", BindConverter.FormatValue(value, CultureInfo.InvariantCulture));
            // The binder takes the changed text, formats it with invariant culture and passes it
            // to setValue, which writes the matching otp_code field.
            builder.AddAttribute(8, "onchange", EventCallback.Factory.CreateBinder(this, setValue, value, CultureInfo.InvariantCulture));
            // Marks value as the attribute that onchange keeps up to date, so the renderer does
            // not overwrite what the user typed when it re-renders.
            builder.SetUpdatesAttributeName("value");
            builder.CloseElement();
            builder.CloseRegion();
        }
    }
}
