#!/usr/bin/env bash
# Starts the app on the device stand-in, with the portal server stand-in on 127.0.0.1:5080 beside it.
# Options after the script name go to the device (an app path, --data <folder>).
set -euo pipefail
cd "$(dirname "$0")/.."
dotnet build MobiHybrid.sln -v quiet -nologo -clp:ErrorsOnly
dotnet stubs/WebUiServer/bin/Debug/net10.0/WebUiServer.dll --port 5080 --build "${BUILD:-1}" < /dev/null &
server=$!
trap 'kill $server' EXIT
sleep 1
dotnet stubs/AndroidHost/bin/Debug/net10.0/AndroidHost.dll "$@"
