#!/usr/bin/env bash
# Builds the example station program and the MongoDB stand-in, starts the stand-in on the port
# that the settings file names, runs the example with the arguments given, then stops the stand-in.
# Usage: ./run.sh <station.xml> <job name> <result>...
set -euo pipefail
cd "$(dirname "$0")"
if ! command -v mono >/dev/null; then
  apt-get update
  DEBIAN_FRONTEND=noninteractive apt-get install -y mono-complete
fi
build() { out=$(dotnet build "$1" -c Release -nologo -v quiet 2>&1) || { echo "$out" >&2; exit 1; }; }
build stubs/MongoServer/MongoServer.csproj
build examples/HermesHost/HermesHost.csproj
port=$(sed -n 's#.*<Connect>mongodb://127\.0\.0\.1:\([0-9]*\).*#\1#p' "${1:-}" 2>/dev/null | head -n 1 || true)
log=$(mktemp)
mono stubs/MongoServer/bin/Release/net48/MongoServer.exe "${port:-27027}" >"$log" 2>&1 &
server=$!
trap 'kill $server 2>/dev/null; rm -f "$log"' EXIT
for _ in $(seq 50); do
  grep -q listening "$log" && break
  kill -0 $server 2>/dev/null || { cat "$log" >&2; exit 1; }
  sleep 0.2
done
mono examples/HermesHost/bin/Release/net48/HermesHost.exe "$@"
