/*
 * Tracks which user is on which Blazor circuit in one application-wide concurrent dictionary and
 * raises an event on each connect and each removal. ConectarUsuario stores the user under the
 * circuit id, and DesconectarCircuito, which CircuitHandlerService calls when a circuit closes,
 * removes it. Handlers run synchronously on the thread that makes the call.
 */
using System.Collections.Concurrent;
using PritaTec.Web.Authentication;

namespace PritaTec.Web.Services
{
    /// <summary>
    /// Circuitos abiertos con su usuario, uno para toda la aplicación.
    /// </summary>
    public interface ICircuitUserService
    {
        ConcurrentDictionary<string, CircuitUser> Circuits { get; }
        event EventHandler<UserEventArgs> UserConnected;
        event EventHandler<UserEventArgs> UserDisconnected;
        void ConectarUsuario(string circuitId, UserSession usuario);
        void DesconectarCircuito(string circuitId);
    }

    public class CircuitUserService : ICircuitUserService
    {
        public ConcurrentDictionary<string, CircuitUser> Circuits { get; } = new ConcurrentDictionary<string, CircuitUser>();
        public event EventHandler<UserEventArgs> UserConnected;
        public event EventHandler<UserEventArgs> UserDisconnected;

        public void ConectarUsuario(string circuitId, UserSession usuario)
        {
            // The indexer overwrites an existing entry, so calling again for the same circuit
            // replaces its user and raises UserConnected again without a UserDisconnected for the
            // previous one.
            Circuits[circuitId] = new CircuitUser { usuario = usuario };
            UserConnected?.Invoke(this, new UserEventArgs { usuario = usuario });
        }

        public void DesconectarCircuito(string circuitId)
        {
            // TryRemove makes removal happen once: a second close, or a circuit that never had a
            // user connected, raises no event.
            if (Circuits.TryRemove(circuitId, out var circuitUser))
            {
                UserDisconnected?.Invoke(this, new UserEventArgs { usuario = circuitUser.usuario });
            }
        }
    }
}
