#!/usr/bin/env bash
# Builds everything, starts the example site, runs the tests against it and stops the site.
set -euo pipefail
here=$(cd "$(dirname "$0")" && pwd)
export PORT=${PORT:-8080}
export SITE_URL=http://127.0.0.1:$PORT/
bash "$here/../example/start.sh" > "${TMPDIR:-/tmp}/example-site.log" 2>&1 &
site=$!
trap 'kill $site 2>/dev/null; wait $site 2>/dev/null || true' EXIT
# The first request activates the service, before the tests call it at once from several threads.
for _ in $(seq 180); do
    curl -sf -o /dev/null "${SITE_URL}AlvitecEpiserverConnector.svc" && break
    kill -0 $site 2>/dev/null || { cat "${TMPDIR:-/tmp}/example-site.log"; exit 1; }
    sleep 1
done
dotnet test "$here/.." -nologo
