// Mueve el foco entre las seis casillas del código según data-next y data-previous.
document.querySelectorAll('.digit-group input').forEach(function (casilla) {
    casilla.addEventListener('keyup', function (evento) {
        var destino = null;
        if (evento.key === 'Backspace' || evento.key === 'ArrowLeft') {
            destino = casilla.dataset.previous;
        } else if (/^[0-9]$/.test(evento.key) || evento.key === 'ArrowRight') {
            destino = casilla.dataset.next;
        }
        if (destino) {
            document.getElementById(destino).focus();
        }
    });
});
