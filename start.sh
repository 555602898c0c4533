#!/usr/bin/env bash
# Starts the app on the phone stand-in: the server stand-in and the blob emulator on 127.0.0.1 in the
# background, then the host (stubs/AndroidHost), which reads the user's commands from standard input and
# prints the screen after each; the servers stop when the host ends.
#   ./start.sh                 interactive
#   ./start.sh < script.txt    scripted (one command a line: screen, tap, type, ..., quit)
# Environment: SERVER_PORT (default 5080), AZURITE_BLOB_PORT (default 10000), APP_DATA_DIR (default .run/app-data).
set -euo pipefail
root="$(cd "$(dirname "$0")" && pwd)"
run="$root/.run"
port="${SERVER_PORT:-5080}"
blob_port="${AZURITE_BLOB_PORT:-10000}"
export AZURITE_BLOB_PORT="$blob_port"
export APP_DATA_DIR="${APP_DATA_DIR:-$run/app-data}"
mkdir -p "$run" "$APP_DATA_DIR"

build() {
  if ! dotnet build "$1" -nologo -v q > "$run/build.log" 2>&1; then
    cat "$run/build.log" >&2
    exit 1
  fi
}
build "$root/stubs/Server/AlviLin.Stubs.Server.csproj"
build "$root/stubs/AndroidHost/AlviLin.AndroidHost.csproj"

answers() {
  (exec 3<>"/dev/tcp/127.0.0.1/$1") 2>/dev/null
}
for p in "$port" "$blob_port"; do
  if answers "$p"; then
    echo "127.0.0.1:$p is in use; set SERVER_PORT / AZURITE_BLOB_PORT to free ports" >&2
    exit 1
  fi
done

pids=()
stop() {
  for pid in "${pids[@]}"; do
    kill "$pid" 2>/dev/null || true
  done
  for pid in "${pids[@]}"; do
    wait "$pid" 2>/dev/null || true
  done
}
trap stop EXIT

dotnet "$root/stubs/Server/bin/Debug/net10.0/AlviLin.Stubs.Server.dll" --Port "$port" --DataFolder "$run/server-data" \
  > "$run/server.log" 2>&1 &
pids+=($!)
bash "$root/stubs/blob/start-azurite.sh" "$run/blob-data" > "$run/azurite.log" 2>&1 &
pids+=($!)

# Waits until something answers on 127.0.0.1:<port>.
await() {
  for _ in $(seq 1 600); do
    if answers "$1"; then
      return 0
    fi
    if ! kill -0 "$3" 2>/dev/null; then
      echo "$2 ended; see $run/$2.log" >&2
      exit 1
    fi
    sleep 0.2
  done
  echo "$2 does not answer on 127.0.0.1:$1; see $run/$2.log" >&2
  exit 1
}
await "$port" server "${pids[0]}"
await "$blob_port" azurite "${pids[1]}"

# The app's settings (Plugin.Settings' Settings.json in the data folder) that point it at these servers,
# written only where not set yet.
settings="$APP_DATA_DIR/Settings.json"
default_setting() {
  if [ ! -s "$settings" ] || ! grep -q '"[^"]*"[[:space:]]*:' "$settings"; then
    printf '{\n  "%s": "%s"\n}\n' "$1" "$2" > "$settings"
  elif ! grep -q "\"$1\"[[:space:]]*:" "$settings"; then
    sed -i "0,/{/s|{|{\n  \"$1\": \"$2\",|" "$settings"
  fi
}
default_setting Portal demo
default_setting ApiProtocol http
# Settings that point at these servers follow their ports (where they match the pattern); other values are kept.
follow_port() {
  sed -i "s#\"$1\": \"$2[^\"]*\"#\"$1\": \"$3\"#" "$settings"
  default_setting "$1" "$3"
}
# The image store is Azurite's development account (its documented key) on the port Azurite runs on.
follow_port AzureImageStore '\(UseDevelopmentStorage=true\|[^"]*AccountName=devstoreaccount1;\)' \
  "DefaultEndpointsProtocol=http;AccountName=devstoreaccount1;AccountKey=Eby8vdM02xNOcqFlqUwJPLlmEtlCDXJ1OUzFT50uSRZ6IFsuFq2UVErCz4I6tq/K1SZFPTOtr/KBHBeksoGMGw==;BlobEndpoint=http://127.0.0.1:$blob_port/devstoreaccount1;"
# Directions come from the server stand-in.
follow_port GoogleMapDirectionsApiUrl 'http://127.0.0.1:[0-9]*/' "http://127.0.0.1:$port/maps/api/directions/"

# The phone's proxy: the app's requests go to the server stand-in, this machine's own ones go direct.
export http_proxy="http://127.0.0.1:$port"
export no_proxy="127.0.0.1,localhost"

dotnet "$root/stubs/AndroidHost/bin/Debug/net10.0/AlviLin.AndroidHost.dll"
