#!/usr/bin/env bash
# Starts the example download page for a job file (example/job.xml when none is given) on
# http://127.0.0.1:8080/, served by fastcgi-mono-server4 behind nginx, with the servers that its
# actions use. The first request runs the job's actions.
set -euo pipefail
source "$(dirname "${BASH_SOURCE[0]}")/services.sh"
JOB=$(realpath "${1:-$ROOT/example/job.xml}")
SITE="$ROOT/example"

dotnet build -v q -nologo "$SITE/Cybevex.Example.csproj"

# A new job needs a new process: the page keeps the job it read.
pkill -f "fastcgi-mono-server4.exe.*--socket=tcp:127.0.0.1:9000" || true
while listening 9000; do sleep 0.2; done
# Mono's OleDbConnection throws "OleDb is not implemented" from its constructor, and again from the
# finalizer of the half-built object; under Mono's default policy an exception on the finalizer
# thread ends the server. The legacy policy, read from a copy of Mono's config, drops it instead.
sed 's|</configuration>|<legacyUnhandledExceptionPolicy enabled="1"/>\n</configuration>|' /etc/mono/config >"$RUN/mono.config"
CYBEVEX_JOB="$JOB" MONO_CONFIG="$RUN/mono.config" nohup fastcgi-mono-server4 --applications=/:"$SITE" --socket=tcp:127.0.0.1:9000 >"$RUN/fastcgi.log" 2>&1 &
wait_for 9000

mkdir -p "$RUN/nginx"
cat >"$RUN/nginx/nginx.conf" <<CONF
pid $RUN/nginx/nginx.pid;
error_log $RUN/nginx/error.log;
events {}
http {
    access_log off;
    client_body_temp_path $RUN/nginx/body;
    fastcgi_temp_path $RUN/nginx/fastcgi;
    proxy_temp_path $RUN/nginx/proxy;
    uwsgi_temp_path $RUN/nginx/uwsgi;
    scgi_temp_path $RUN/nginx/scgi;
    server {
        listen 127.0.0.1:8080;
        root $SITE;
        location / {
            include /etc/nginx/fastcgi_params;
            fastcgi_index Default.aspx;
            fastcgi_param SCRIPT_FILENAME \$document_root\$fastcgi_script_name;
            fastcgi_param PATH_INFO "";
            fastcgi_pass 127.0.0.1:9000;
        }
    }
}
CONF
if [ -f "$RUN/nginx/nginx.pid" ] && kill -0 "$(cat "$RUN/nginx/nginx.pid")" 2>/dev/null; then
    nginx -c "$RUN/nginx/nginx.conf" -s reload
else
    nginx -c "$RUN/nginx/nginx.conf"
fi
wait_for 8080

echo "Download page for $JOB: http://127.0.0.1:8080/"
echo "Mail lands in the Maildir $CYBEVEX_MAILDIR (new/ holds one file a message)."
