#!/usr/bin/env bash
# Installs what the build, the tests and the example need where it is missing, then starts
# their servers on 127.0.0.1: SMTP (aiosmtpd, keeping each message in a Maildir) and a CUPS
# queue "PDF". Sourced by scripts/test.sh and scripts/start.sh.
set -euo pipefail
ROOT=$(cd "$(dirname "${BASH_SOURCE[0]}")/.." && pwd)
RUN=${CYBEVEX_RUN:-/tmp/cybevex}
export CYBEVEX_MAILDIR="$RUN/mail"
mkdir -p "$RUN"

PACKAGES="mono-complete python3-aiosmtpd cups-daemon cups-client printer-driver-cups-pdf"
missing=""
for p in $PACKAGES; do
    dpkg -s "$p" >/dev/null 2>&1 || missing="$missing $p"
done
if [ -n "$missing" ]; then
    export DEBIAN_FRONTEND=noninteractive
    apt-get update -q
    apt-get install -y -q $missing
fi

listening() {
    (exec 3<>"/dev/tcp/127.0.0.1/$1") 2>/dev/null
}

wait_for() {
    for i in $(seq 1 60); do
        listening "$1" && return 0
        sleep 0.5
    done
    echo "Nothing listens on 127.0.0.1:$1" >&2
    return 1
}

if ! listening 2525; then
    nohup /usr/bin/python3 -m aiosmtpd -n -l 127.0.0.1:2525 -c aiosmtpd.handlers.Mailbox "$CYBEVEX_MAILDIR" >"$RUN/smtp.log" 2>&1 &
    wait_for 2525
fi

if ! lpstat -r 2>/dev/null | grep -q "is running"; then
    nohup cupsd -f >"$RUN/cups.log" 2>&1 &
    for i in $(seq 1 60); do lpstat -r 2>/dev/null | grep -q "is running" && break; sleep 0.5; done
fi
lpstat -p PDF >/dev/null 2>&1 || lpadmin -p PDF -v cups-pdf:/ -E -P /usr/share/ppd/cups-pdf/CUPS-PDF_opt.ppd
