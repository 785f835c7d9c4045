// Tiny stand-in for the web UI script.
document.getElementById('app').textContent = 'Web UI ready';
var msg = { action: 'webUiReady' };
new Image().src = 'https://nativebridge.welsarix.com/?' + encodeURIComponent(JSON.stringify(msg));
