// Stand-in for the portal's web UI script: it tells the app the web UI is ready, with its build.
document.getElementById('app').textContent = 'Web UI ready';
var msg = { Command: 'AppReady', Data: { buildVersion: '1' } };
new Image().src = 'https://nativebridge.welsarix.com/?' + encodeURIComponent(JSON.stringify(msg));
