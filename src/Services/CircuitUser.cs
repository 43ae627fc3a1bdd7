using PritaTec.Web.Authentication;

namespace PritaTec.Web.Services
{
    /// <summary>
    /// Usuario conectado en un circuito de Blazor.
    /// </summary>
    public class CircuitUser
    {
        public UserSession usuario { get; set; }
    }

    public class UserEventArgs : EventArgs
    {
        public UserSession usuario { get; set; }
    }
}
