using Microsoft.AspNetCore.Components.Server.Circuits;

namespace PritaTec.Web.Services
{
    /// <summary>
    /// Un manejador por circuito: guarda el id de su circuito y retira a su usuario cuando se cierra.
    /// </summary>
    public class CircuitHandlerService : CircuitHandler
    {
        private readonly ICircuitUserService _circuitUserService;

        public string CircuitId { get; set; }

        public CircuitHandlerService(ICircuitUserService circuitUserService)
        {
            _circuitUserService = circuitUserService;
        }

        public override Task OnCircuitOpenedAsync(Circuit circuit, CancellationToken cancellationToken)
        {
            CircuitId = circuit.Id;
            return base.OnCircuitOpenedAsync(circuit, cancellationToken);
        }

        public override Task OnCircuitClosedAsync(Circuit circuit, CancellationToken cancellationToken)
        {
            _circuitUserService.DesconectarCircuito(circuit.Id);
            return base.OnCircuitClosedAsync(circuit, cancellationToken);
        }
    }
}
