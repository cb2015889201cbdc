#!/usr/bin/env bash
# Runs the tests with the stand-ins they need: an Azurite blob store (in memory) and the local share
# service (stubs/ProjectShareService), both on 127.0.0.1, stopped again when the run ends.
# Ports: AZURITE_PORT (default 10000) and SHARE_PORT (default 5080), or the next free ones.
set -uo pipefail
cd "$(dirname "$0")"
svc="$(pwd)/stubs/ProjectShareService"

if ! command -v npm >/dev/null 2>&1; then
  apt-get update && DEBIAN_FRONTEND=noninteractive apt-get install -y nodejs npm
fi
[ -x "$svc/node_modules/.bin/azurite-blob" ] || npm ci --prefix "$svc" --no-audit --no-fund || exit 1
dotnet build "$svc/ProjectShareService.csproj" -v q -nologo || exit 1

free_port() { # first port from $1 on that nothing listens
  local p=$1
  while (exec 3<>"/dev/tcp/127.0.0.1/$p") 2>/dev/null; do p=$((p + 1)); done
  echo "$p"
}
az_port=$(free_port "${AZURITE_PORT:-10000}")
share_port=$(free_port "${SHARE_PORT:-5080}")
[ "$share_port" = "$az_port" ] && share_port=$(free_port $((az_port + 1)))
work=$(mktemp -d)
pids=()
stop() {
  for pid in "${pids[@]}"; do kill "$pid" 2>/dev/null; wait "$pid" 2>/dev/null; done
  rm -rf "$work"
}
trap stop EXIT

(cd "$work" && exec "$svc/node_modules/.bin/azurite-blob" --blobHost 127.0.0.1 --blobPort "$az_port" \
  --inMemoryPersistence --skipApiVersionCheck --disableTelemetry --silent) >"$work/azurite.log" 2>&1 &
pids+=($!)
SHARE_DATA_DIR="$work/share" AZURITE_BLOB_ENDPOINT="http://127.0.0.1:$az_port/devstoreaccount1" \
  dotnet "$svc/bin/Debug/net10.0/ProjectShareService.dll" --urls "http://127.0.0.1:$share_port" >"$work/share.log" 2>&1 &
pids+=($!)

discovery="http://127.0.0.1:$share_port/WebService/GetUrl"
up() { curl -s -o /dev/null "http://127.0.0.1:$az_port/" && curl -sf -o /dev/null "$discovery?url=ProjectShare.Url&region=1"; }
for _ in $(seq 60); do
  up && break
  sleep 1
done
if ! up; then
  echo "The share stand-in or Azurite did not start:"; cat "$work/azurite.log" "$work/share.log"; exit 1
fi

# The signed-in user of the sign-in stand-in and where the tests find the share service.
export CONNECT_USER_ID="${CONNECT_USER_ID:-6a1d3c55-0f4e-4b8a-9d2c-7e5f1a3b9c04}"
export CONNECT_USER_NAME="${CONNECT_USER_NAME:-Test User}"
export PROJECT_SHARE_DISCOVERY_URL="$discovery"
dotnet test EnterpriseApplications.sln
