#!/usr/bin/env bash
# Starts the backend replacement (stubs/Server) on 127.0.0.1:5080, then one edition of the app in
# the host stand-in (stubs/Player); the server stops with the app.
# Usage: ./run.sh mobile|coach [Player options, e.g. --frames 300 --platform Android]
set -euo pipefail
cd "$(dirname "$0")"
edition=${1:-mobile}
shift || true
data=${DATA:-/tmp/client-run}
dotnet build stubs/Server -v q -nologo >/dev/null
dotnet build stubs/Player -v q -nologo >/dev/null
dotnet stubs/Server/bin/Debug/net10.0/Server.dll --urls http://127.0.0.1:5080 --data "$data/server" &
server=$!
trap 'kill $server' EXIT
until (exec 3<>/dev/tcp/127.0.0.1/5080) 2>/dev/null; do sleep 0.5; done
dotnet stubs/Player/bin/Debug/net10.0/Player.dll --edition "$edition" --data "$data/$edition" --server http://127.0.0.1:5080 "$@"
