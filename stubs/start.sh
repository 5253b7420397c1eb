#!/usr/bin/env bash
# Starts the server stand-in (stubs/Server) on a free loopback port, then runs against it, with
# http_proxy pointing web requests at it, either
#   stubs/start.sh [DATA_FOLDER]                      the phone stand-in (stubs/Phone, the real App),
#                                                     commands on standard input, or
#   stubs/start.sh --example USER PASSWORD [TOKEN]    NortaRen's example, logging in to the server.
# The server stops when the program ends.
set -euo pipefail
here=$(cd "$(dirname "$0")" && pwd)
example=false
if [ "${1:-}" = "--example" ]; then
  shift
  example=true
  project="$here/../NortaRen.Example/NortaRen.Example.csproj"
  program="$here/../NortaRen.Example/bin/Debug/net10.0/NortaRen.Example.dll"
else
  project="$here/Phone/Phone.csproj"
  program="$here/Phone/bin/Debug/net10.0/Phone.dll"
fi
log=$(mktemp -d)
for p in "$here/Server/Server.csproj" "$project"; do
  dotnet build "$p" -nologo -v q > "$log/build.txt" 2>&1 || { cat "$log/build.txt" >&2; exit 1; }
done
port=$(python3 -c 'import socket; s = socket.socket(); s.bind(("localhost", 0)); print(s.getsockname()[1])')
dotnet "$here/Server/bin/Debug/net10.0/Server.dll" "$port" > "$log/server.txt" 2>&1 &
server=$!
trap 'kill $server 2>/dev/null || true' EXIT
for _ in $(seq 1 100); do
  curl -s -o /dev/null "http://localhost:$port/icons/none" && break
  sleep 0.1
done
if $example; then
  dotnet "$program" "http://localhost:$port" "$@"
else
  http_proxy="http://localhost:$port" dotnet "$program" "$@"
fi
