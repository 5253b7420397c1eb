#!/usr/bin/env bash
# Starts the server stand-in (stubs/Server) on a free loopback port and the phone stand-in
# (stubs/Phone, the real App) with http_proxy pointing its web requests at it; the server stops
# when the phone ends. Commands go to the phone on standard input. Usage: stubs/start.sh [DATA_FOLDER]
set -euo pipefail
here=$(cd "$(dirname "$0")" && pwd)
log=$(mktemp -d)
for p in Server Phone; do
  dotnet build "$here/$p/$p.csproj" -nologo -v q > "$log/build-$p.txt" 2>&1 || { cat "$log/build-$p.txt" >&2; exit 1; }
done
port=$(python3 -c 'import socket; s = socket.socket(); s.bind(("localhost", 0)); print(s.getsockname()[1])')
dotnet "$here/Server/bin/Debug/net10.0/Server.dll" "$port" > "$log/server.txt" 2>&1 &
server=$!
trap 'kill $server 2>/dev/null || true' EXIT
for _ in $(seq 1 100); do
  curl -s -o /dev/null "http://localhost:$port/icons/none" && break
  sleep 0.1
done
http_proxy="http://localhost:$port" dotnet "$here/Phone/bin/Debug/net10.0/Phone.dll" "$@"
