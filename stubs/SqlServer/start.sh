#!/bin/bash
# Starts the SQL Server stand-in (stubs/SqlServer: a TDS 7.4 listener on 127.0.0.1:14330 that hands
# every call on to MariaDB) with what it needs: MariaDB (stubs/mariadb/start.sh) and the DAL's
# VisualizationServices schema, (re)loaded on every run. Idempotent; returns once the port listens.
# "start.sh stop" stops the stand-in that this script started.
set -e
ROOT="$(cd "$(dirname "$0")/../.." && pwd)"
PORT=14330
PIDFILE=/tmp/SqlServerStandIn.pid
LOG=/tmp/SqlServerStandIn.log
EXE="$ROOT/build/SqlServerStandIn/SqlServerStandIn.exe"
SCHEMA="$ROOT/BeldeLor.VisualizationServices.DAL/sql/VisualizationServices.sql"

listening() { (exec 3<>/dev/tcp/127.0.0.1/$PORT) 2>/dev/null; }

if [ "$1" = "stop" ]; then
  if [ -f "$PIDFILE" ]; then
    kill "$(cat "$PIDFILE")" 2>/dev/null || true
    rm -f "$PIDFILE"
  fi
  exit 0
fi

"$ROOT/stubs/mariadb/start.sh"
if [ -f "$SCHEMA" ]; then
  mysql < "$SCHEMA"
fi

if listening; then
  exit 0
fi
if [ ! -f "$EXE" ]; then
  dotnet build "$ROOT/stubs/SqlServer/SqlServerStandIn.csproj" -nologo -v:q
fi
MONO_IOMAP=all nohup mono "$EXE" $PORT > "$LOG" 2>&1 &
echo $! > "$PIDFILE"
for i in $(seq 1 30); do
  listening && exit 0
  sleep 1
done
echo "The SQL Server stand-in did not start; see $LOG" >&2
exit 1
