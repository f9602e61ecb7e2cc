#!/usr/bin/env bash
# Installs what the build, the tests and the example need where it is missing, then starts
# their servers on 127.0.0.1: SMTP (aiosmtpd, keeping each message in a Maildir), a CUPS queue
# "PDF", PostgreSQL with the database of scripts/answers.sql, and the SQL Server stand-in of
# stubs/SqlServer on port 1433. Sourced by scripts/test.sh and scripts/start.sh.
set -euo pipefail
ROOT=$(cd "$(dirname "${BASH_SOURCE[0]}")/.." && pwd)
RUN=${CYBEVEX_RUN:-/tmp/cybevex}
export CYBEVEX_MAILDIR="$RUN/mail"
export PGPASSWORD=cybevex
POSTGRES="Host=127.0.0.1;Port=5432;Username=cybevex;Password=$PGPASSWORD;Database=cybevex"
mkdir -p "$RUN"

PACKAGES="mono-complete python3-aiosmtpd cups-daemon cups-client printer-driver-cups-pdf postgresql mono-fastcgi-server4 nginx"
missing=""
for p in $PACKAGES; do
    dpkg-query -W -f='${Status}' "$p" 2>/dev/null | grep -q "install ok installed" || missing="$missing $p"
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

if ! listening 5432; then
    pg_lsclusters -h | grep -q . || pg_createcluster 15 main
    pg_ctlcluster "$(pg_lsclusters -h | awk 'NR==1 {print $1}')" main start
    wait_for 5432
fi
runuser -u postgres -- psql -qc "DO \$\$ BEGIN IF NOT EXISTS (SELECT FROM pg_roles WHERE rolname = 'cybevex') THEN CREATE ROLE cybevex LOGIN PASSWORD 'cybevex'; END IF; END \$\$;"
runuser -u postgres -- psql -tAc "SELECT 1 FROM pg_database WHERE datname = 'cybevex'" | grep -q 1 || runuser -u postgres -- createdb -O cybevex cybevex
psql -h 127.0.0.1 -U cybevex -d cybevex -qf "$ROOT/scripts/answers.sql"

if ! listening 1433; then
    dotnet build -v q -nologo "$ROOT/stubs/SqlServer/TdsServer.csproj"
    nohup dotnet "$ROOT/stubs/SqlServer/bin/Debug/net10.0/TdsServer.dll" 1433 "$POSTGRES" >"$RUN/sqlserver.log" 2>&1 &
    wait_for 1433
fi
