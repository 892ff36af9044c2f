#!/usr/bin/env bash
# Builds the site, starts it (README start command) on a test port, runs the tests against it and stops it.
set -euo pipefail
cd "$(dirname "$0")/.."
export PORT=${PORT:-18080}
export RUN_DIR=${RUN_DIR:-$(mktemp -d)}
export SECURITY_URL="http://127.0.0.1:$PORT"
trap 'bash stop.sh' EXIT
bash start.sh
dotnet test tests/Security.Tests.csproj -nologo
