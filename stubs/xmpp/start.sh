#!/bin/bash
# Prepares what belriNix (001) needs from the machine, in place of the Windows installer and the
# DICOM server host: MariaDB with the database DICOMServer (the host's Patient and Study tables,
# stubs/dicomserver/dicomserver.sql), the XMPP tables made by running PostInstallCustomAction
# (014) on the DSN, the installer's registry values (Mono keeps HKLM in /etc/mono/registry), and
# the account server stand-in on 127.0.0.1:8089. Idempotent; returns once everything is ready.
# Callers export ODBCINI=<repo>/stubs/dicomserver/odbc.ini and MONO_IOMAP=all themselves.
set -e
root="$(cd "$(dirname "$0")/../.." && pwd)"
export ODBCINI="$root/stubs/dicomserver/odbc.ini" MONO_IOMAP=all

for project in PostInstallCustomAction/PostInstallCustomAction stubs/XmppService/fentaTecXmppService stubs/AccountServer/AccountServer; do
  name=$(basename $project)
  [ -f "$root/build/$name/$name.exe" ] || dotnet build "$root/$project.csproj" -nologo -v:q > /dev/null
done

"$root/stubs/mariadb/start.sh"
mysql -e "CREATE DATABASE IF NOT EXISTS DICOMServer"
mysql DICOMServer < "$root/stubs/dicomserver/dicomserver.sql"

# The installer's post-install step: the XMPP tables and Study.ReadStatus (a WinForms exe that
# shows nothing, given a display of its own).
xvfb-run -a mono "$root/build/PostInstallCustomAction/PostInstallCustomAction.exe"

# The installer's registry values that 001 (FentaTec.GetInstallDir, GetConnectionString, Settings) reads.
csharp -e '
var settings = Microsoft.Win32.Registry.LocalMachine.CreateSubKey(@"SOFTWARE\fentaTec Medical\fentaTec\Settings");
settings.SetValue("Install Dir", "'"$root"'/build/fentaTecXmppService");
settings.SetValue("Secondary Database Connection String", "DSN=DICOMServer");
settings.Close();
Microsoft.Win32.Registry.LocalMachine.CreateSubKey(@"SOFTWARE\fentaTec Medical\fentaTec\XMPP").Close();'

# The service's registration outlives its build: one left by another checkout is dropped, and
# belriNix registers this build's service on its start.
registration="${BELDELOR_SERVICES:-/tmp/beldelor-services}/fentaTec_FusionXMP_service.service"
[ ! -f "$registration" ] || grep -qxF "$root/build/fentaTecXmppService/fentaTecXmppService.exe" "$registration" || rm "$registration"

listening() { (exec 3<>/dev/tcp/127.0.0.1/8089) 2>/dev/null; }
if ! listening; then
  nohup mono "$root/build/AccountServer/AccountServer.exe" > /tmp/beldelor-account-server.log 2>&1 &
  for i in $(seq 1 30); do listening && break; sleep 0.5; done
fi
listening
