#!/usr/bin/env bash
# Installs what the build, the tests and the example need where it is missing, then starts
# their servers on 127.0.0.1. Sourced by scripts/test.sh and scripts/start.sh.
set -euo pipefail
ROOT=$(cd "$(dirname "${BASH_SOURCE[0]}")/.." && pwd)
RUN=${CYBEVEX_RUN:-/tmp/cybevex}
mkdir -p "$RUN"

PACKAGES="mono-complete"
missing=""
for p in $PACKAGES; do
    dpkg -s "$p" >/dev/null 2>&1 || missing="$missing $p"
done
if [ -n "$missing" ]; then
    export DEBIAN_FRONTEND=noninteractive
    apt-get update -q
    apt-get install -y -q $missing
fi
