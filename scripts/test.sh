#!/usr/bin/env bash
# Builds everything and runs the tests under Mono, with the servers that they need.
set -euo pipefail
source "$(dirname "${BASH_SOURCE[0]}")/services.sh"
cd "$ROOT"
dotnet test tests/Cybevex.Action.Tests
