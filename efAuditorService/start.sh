#!/bin/bash
# Starts the auditor service efAuditorService.exe (built into build/efAuditorService/) under
# mono-service and returns once it listens on 127.0.0.1:8086; "start.sh stop" ends it again.
# mono-service.exe is run through a link beside the service, so that Application.StartupPath
# (where the service finds its config, AuditMessage.xsd and log folder) is the service's folder.
set -e
dir=$(cd "$(dirname "$0")/../build/efAuditorService" && pwd)
lock=/tmp/efAuditorService.lock
running() { [ -f "$lock" ] && kill -0 "$(cat "$lock")" 2>/dev/null; }

if [ "$1" = stop ]; then
    if running; then
        pid=$(cat "$lock")
        kill "$pid"
        while kill -0 "$pid" 2>/dev/null; do sleep 0.2; done
    fi
    rm -f "$lock"
    exit 0
fi

if ! running; then
    rm -f "$lock"
    ln -sf /usr/lib/mono/4.5/mono-service.exe "$dir/mono-service.exe"
    MONO_IOMAP=all nohup mono "$dir/mono-service.exe" -l:"$lock" -d:"$dir" "$dir/efAuditorService.exe" </dev/null >/dev/null 2>&1 &
fi
for i in $(seq 100); do
    (echo >/dev/tcp/127.0.0.1/8086) 2>/dev/null && exit 0
    sleep 0.2
done
echo "efAuditorService did not start listening on 127.0.0.1:8086" >&2
exit 1
