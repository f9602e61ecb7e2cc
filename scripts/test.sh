#!/usr/bin/env bash
# Builds everything and runs the tests under Mono, with the servers and the example page that
# they drive, all on 127.0.0.1.
set -euo pipefail
cd "$(dirname "${BASH_SOURCE[0]}")/.."
bash scripts/start.sh
dotnet test tests/Cybevex.Action.Tests
