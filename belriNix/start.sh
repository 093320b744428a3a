#!/bin/bash
# Starts the XMPP settings program belriNix (001) with the stand-ins it talks to: stubs/xmpp/start.sh
# prepares MariaDB with the DICOMServer DSN and its XMPP tables, the installer's registry values and
# the account server stand-in (127.0.0.1:8089); the program itself registers the XMPP service
# stand-in, which its Service tab starts. Runs under xvfb-run when there is no display.
set -e
root="$(cd "$(dirname "$0")/.." && pwd)"
export ODBCINI="$root/stubs/dicomserver/odbc.ini" MONO_IOMAP=all
[ -f "$root/build/belriNix/belriNix.exe" ] || dotnet build "$root/belriNix/belriNix.csproj" -nologo -v:q > /dev/null
"$root/stubs/xmpp/start.sh"
cd "$root/build/belriNix"
if [ -n "$DISPLAY" ]; then
  exec mono belriNix.exe "$@"
else
  exec xvfb-run -a mono belriNix.exe "$@"
fi
