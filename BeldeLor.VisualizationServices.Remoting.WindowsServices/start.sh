#!/bin/bash
# Starts the Visualization Services remoting service (013) under mono-service, after the SQL Server
# stand-in that its database is reached through, and returns once it listens on 127.0.0.1:8085.
# Idempotent: a running service is left as it is. "start.sh stop" stops it, "start.sh restart" both.
set -e
cd "$(dirname "$0")/.."
export MONO_IOMAP=all
DIR=$PWD/build/BeldeLor.VisualizationServices.Remoting.WindowsServices
EXE=BeldeLor.VisualizationServices.Remoting.WindowsServices.exe
LOCK=/tmp/VisualizationServicesRemotingService.lock
PORT=8085

running() { [ -f $LOCK ] && kill -0 "$(cat $LOCK)" 2>/dev/null; }
listening() { (exec 3<>/dev/tcp/127.0.0.1/$PORT) 2>/dev/null; }

if [ "$1" = stop ] || [ "$1" = restart ]; then
  if running; then
    PID=$(cat $LOCK)
    kill $PID
    for i in $(seq 1 30); do kill -0 $PID 2>/dev/null || break; sleep 1; done
  fi
  rm -f $LOCK
  [ "$1" = stop ] && exit 0
fi

[ -f $DIR/$EXE ] || dotnet build BeldeLor.VisualizationServices.Remoting.WindowsServices/BeldeLor.VisualizationServices.Remoting.WindowsServices.csproj -nologo -v:q
stubs/SqlServer/start.sh
if ! running; then
  rm -f $LOCK
  mono-service -l:$LOCK -d:$DIR -n:VisualizationServicesRemotingService $DIR/$EXE
fi
for i in $(seq 1 30); do listening && exit 0; sleep 1; done
echo "The remoting service did not start listening on 127.0.0.1:$PORT (see $DIR/VisualizationServices.log)" >&2
exit 1
