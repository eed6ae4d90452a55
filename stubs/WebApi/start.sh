#!/usr/bin/env bash
# Stand-in for the program maker's web service: start script. Makes (once) a self-signed certificate for
# localhost, trusts it on this machine (update-ca-certificates) and in Mono's store (cert-sync), then runs
# the service on https://localhost:<port>. Needs root (system trust store), openssl, dotnet, and mono's cert-sync.
#   stubs/WebApi/start.sh [port] --appid ZR-APP-1 --appkey ZR-KEY-1 [--data <folder for the posted rows>]
set -euo pipefail
here=$(cd "$(dirname "$0")" && pwd)
port=18443
if [[ ${1:-} =~ ^[0-9]+$ ]]; then port=$1; shift; fi
state=${WEBAPI_STATE:-/var/lib/webapi-standin}
trusted=/usr/local/share/ca-certificates/webapi-standin-localhost.crt
mkdir -p "$state"

if [ ! -s "$state/localhost.crt" ] || [ ! -s "$state/localhost.key" ]; then
  openssl req -x509 -newkey rsa:2048 -nodes -sha256 -days 3650 -subj "/CN=localhost" \
    -addext "subjectAltName=DNS:localhost,IP:127.0.0.1,IP:::1" -addext "extendedKeyUsage=serverAuth" \
    -keyout "$state/localhost.key" -out "$state/localhost.crt" 2>/dev/null
  chmod 600 "$state/localhost.key"
fi
if ! cmp -s "$state/localhost.crt" "$trusted"; then
  cp "$state/localhost.crt" "$trusted"
  update-ca-certificates >/dev/null 2>&1
  cert-sync --quiet /etc/ssl/certs/ca-certificates.crt
fi

dotnet publish "$here/WebApi.csproj" -v q -nologo -o "$state/bin" >/dev/null
exec dotnet "$state/bin/WebApi.dll" --port "$port" --cert "$state/localhost.crt" --key "$state/localhost.key" "$@"
