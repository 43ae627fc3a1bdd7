// Marcador de posición: script del tema que ningún registro de paquetes sirve; se reemplaza por el del tema.
