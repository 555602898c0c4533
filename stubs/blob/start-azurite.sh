#!/usr/bin/env bash
# Blob storage stand-in: Azurite (the Azure Storage emulator served by npm) for the app's AzureBlobStore.
# Installs it into this folder on first use (npm ci from package-lock.json) and runs its blob service only,
# on 127.0.0.1 with its telemetry off, until stopped.
# Usage: stubs/blob/start-azurite.sh [data-folder]   (default: stubs/blob/data; port: AZURITE_BLOB_PORT, default 10000)
# The app's connection string (setting AzureImageStore, written by start.sh): Azurite's development account on this port,
# DefaultEndpointsProtocol=http;AccountName=devstoreaccount1;AccountKey=<Azurite's key>;BlobEndpoint=http://127.0.0.1:<port>/devstoreaccount1;
set -euo pipefail
here="$(cd "$(dirname "$0")" && pwd)"
data="${1:-$here/data}"
port="${AZURITE_BLOB_PORT:-10000}"
if [ ! -x "$here/node_modules/.bin/azurite-blob" ]; then
  (cd "$here" && npm ci --no-audit --no-fund --loglevel=error)
fi
mkdir -p "$data"
exec "$here/node_modules/.bin/azurite-blob" --blobHost 127.0.0.1 --blobPort "$port" \
  --location "$data" --skipApiVersionCheck --loose --silent --disableTelemetry
