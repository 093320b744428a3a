#!/bin/bash
# Builds every part and runs the tests under Mono, with the services that the tests need.
set -e
cd "$(dirname "$0")"
export MONO_IOMAP=all
dotnet build BeldeLor.sln -nologo -v:q
# The remoting service (and the SQL Server stand-in it needs), run from the binaries just built.
stubs/SqlServer/start.sh
BeldeLor.VisualizationServices.Remoting.WindowsServices/start.sh restart
# The web services (with the authentication server stand-in).
WebServices/start.sh
# The auditor service.
efAuditorService/start.sh
# The XMPP program's hosts: the DICOMServer DSN, 014's tables, the registry values, the account server.
export ODBCINI="$PWD/stubs/dicomserver/odbc.ini" LD_LIBRARY_PATH="$PWD/build/native"
stubs/xmpp/start.sh
# WinForms code in the tests needs a display.
xvfb-run -a dotnet test tests/BeldeLor.Tests.csproj --no-build -nologo "$@"
