#!/bin/bash
# Starts the SOAP web services on http://127.0.0.1:8087/ (Authentication.asmx,
# HangingProtocols.asmx, KeyImages.asmx, Profiles.asmx) with what they need: the SQL Server
# stand-in (stubs/SqlServer) and the authentication server stand-in (stubs/AuthenticationServer,
# 127.0.0.1:8088, users in stubs/AuthenticationServer/users.txt).
# Debian's xsp4 4.2 does not start under Mono 6.8 (it needs the TLS classes that Mono.Security no
# longer has), so the same ASP.NET hosting runs through Debian's fastcgi-mono-server4 behind nginx.
# Idempotent: what already answers is left running. Returns once the services answer.
# "start.sh stop" stops what it started (not the SQL Server stand-in, which others use too).
set -e
cd "$(dirname "$0")/.."
ROOT="$PWD"
RUN="${TMPDIR:-/tmp}/beldelor-webservices"
LOGS="$ROOT/WebServices/logs"
mkdir -p "$RUN" "$LOGS"
export MONO_IOMAP=all

if [ "$1" = stop ]; then
  [ -f "$RUN/nginx.pid" ] && nginx -p "$RUN" -c "$RUN/nginx.conf" -s stop 2>/dev/null || true
  for name in fastcgi AuthenticationServer; do
    [ -f "$RUN/$name.pid" ] && kill "$(cat "$RUN/$name.pid")" 2>/dev/null || true
    rm -f "$RUN/$name.pid"
  done
  rm -f "$RUN/fastcgi.sock"
  exit 0
fi

answers() { (exec 3<>"/dev/tcp/127.0.0.1/$1") 2>/dev/null; }
wait_for() { for i in $(seq 1 "$2"); do eval "$1" && return 0; sleep 1; done; echo "$3 did not start" >&2; return 1; }

[ -f WebServices/bin/BeldeLor.VisualizationServices.WebServices.dll ] || dotnet build WebServices/BeldeLor.VisualizationServices.WebServices.csproj -nologo -v:q
[ -f build/AuthenticationServer/AuthenticationServer.exe ] || dotnet build stubs/AuthenticationServer/AuthenticationServer.csproj -nologo -v:q

stubs/SqlServer/start.sh

if ! answers 8088; then
  nohup mono build/AuthenticationServer/AuthenticationServer.exe WebServices/web.config \
    stubs/AuthenticationServer/users.txt > "$LOGS/AuthenticationServer.log" 2>&1 &
  echo $! > "$RUN/AuthenticationServer.pid"
  wait_for "answers 8088" 30 "The authentication server stand-in"
fi

if ! [ -S "$RUN/fastcgi.sock" ] || ! kill -0 "$(cat "$RUN/fastcgi.pid" 2>/dev/null)" 2>/dev/null; then
  rm -f "$RUN/fastcgi.sock"
  nohup fastcgi-mono-server4 /applications=/:"$ROOT/WebServices" /socket=unix:"$RUN/fastcgi.sock" \
    > "$LOGS/fastcgi-mono-server4.log" 2>&1 &
  echo $! > "$RUN/fastcgi.pid"
  wait_for "[ -S '$RUN/fastcgi.sock' ]" 30 "fastcgi-mono-server4"
fi

if ! answers 8087; then
  cat > "$RUN/nginx.conf" <<CONF
user root;
worker_processes 1;
pid $RUN/nginx.pid;
error_log $LOGS/nginx-error.log;
events { worker_connections 64; }
http {
  access_log off;
  client_max_body_size 16m;
  client_body_temp_path $RUN/body;
  fastcgi_temp_path $RUN/fastcgi;
  proxy_temp_path $RUN/proxy;
  uwsgi_temp_path $RUN/uwsgi;
  scgi_temp_path $RUN/scgi;
  server {
    listen 127.0.0.1:8087;
    root $ROOT/WebServices;
    location / {
      include /etc/nginx/fastcgi_params;
      fastcgi_param PATH_INFO "";
      fastcgi_param SCRIPT_FILENAME \$document_root\$fastcgi_script_name;
      fastcgi_read_timeout 120s;
      fastcgi_pass unix:$RUN/fastcgi.sock;
    }
  }
}
CONF
  nginx -p "$RUN" -c "$RUN/nginx.conf" 2>> "$LOGS/nginx-error.log"
fi

# The first request compiles the application, so this waits longer.
wait_for "curl -sf -o /dev/null -m 60 http://127.0.0.1:8087/Authentication.asmx?wsdl" 120 "The web services"
echo "Web services on http://127.0.0.1:8087/ (authentication server stand-in on 127.0.0.1:8088)"
