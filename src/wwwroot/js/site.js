// Funciones propias de la aplicación que llaman los componentes por JS interop.

// Carga un script; resuelve cuando termina de cargar y rechaza si falla.
function loadScript(src) {
    return new Promise(function (resolve, reject) {
        var script = document.createElement('script');
        script.src = src;
        script.onload = function () { resolve(); };
        script.onerror = function () { reject(new Error('No se pudo cargar ' + src)); };
        document.body.appendChild(script);
    });
}

function agregarClase(selector, clase) {
    document.querySelectorAll(selector).forEach(function (elemento) { elemento.classList.add(clase); });
}

// Deja en la barra de direcciones la ruta indicada, sin recargar la página.
function replaceURL(ruta) {
    window.history.replaceState(null, '', ruta);
}

// Devuelve un arreglo JSON con una ubicación; permitida es false si no se concede o no hay posición.
function getPosition() {
    return new Promise(function (resolve) {
        var responder = function (ubicacion) { resolve(JSON.stringify([ubicacion])); };
        if (!navigator.geolocation) {
            responder({ latitud: null, longitud: null, permitida: false });
            return;
        }
        navigator.geolocation.getCurrentPosition(
            function (posicion) { responder({ latitud: posicion.coords.latitude, longitud: posicion.coords.longitude, permitida: true }); },
            function () { responder({ latitud: null, longitud: null, permitida: false }); },
            { timeout: 15000 });
    });
}

// IP del navegador tal como la ve el servidor.
async function getIpAddress() {
    var respuesta = await fetch('api/ip', { cache: 'no-store' });
    return await respuesta.text();
}

function successToastr(mensaje) {
    toastr.success(mensaje);
}

function warningToastr(mensaje) {
    toastr.warning(mensaje);
}

// No espera a que el usuario cierre el mensaje.
function sweetAlertUsual(titulo, mensaje, tipo) {
    Swal.fire({ title: titulo, text: mensaje, icon: tipo });
}

function sweetAlertLoading(titulo, mensaje) {
    Swal.fire({ title: titulo, text: mensaje, allowOutsideClick: false, didOpen: function () { Swal.showLoading(); } });
}

// Termina cuando el usuario cierra el mensaje.
async function sweetAlertConfirmSuccess(titulo, mensaje, tipo) {
    await Swal.fire({ title: titulo, text: mensaje, icon: tipo });
}

// Tras 27 minutos sin mouse ni teclado avisa (AlertaLogout) y 3 minutos después cierra la sesión
// (Logout). Se detiene cuando ya no hay sesión (GetActualUserName responde "").
function initializeInactivityTimer(componente) {
    var minuto = 60 * 1000;
    var aviso, cierre;
    var reiniciar = async function () {
        clearTimeout(aviso);
        clearTimeout(cierre);
        var usuario = await componente.invokeMethodAsync('GetActualUserName');
        if (!usuario) {
            ['mousemove', 'keydown'].forEach(function (evento) { document.removeEventListener(evento, reiniciarConPausa); });
            return;
        }
        aviso = setTimeout(function () { componente.invokeMethodAsync('AlertaLogout'); }, 27 * minuto);
        cierre = setTimeout(function () { componente.invokeMethodAsync('Logout'); }, 30 * minuto);
    };
    var ultimo = 0;
    var reiniciarConPausa = function () {
        if (Date.now() - ultimo > 5000) {
            ultimo = Date.now();
            reiniciar();
        }
    };
    ['mousemove', 'keydown'].forEach(function (evento) { document.addEventListener(evento, reiniciarConPausa); });
    reiniciar();
}
