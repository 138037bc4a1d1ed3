#!/bin/bash
# Starts what the programs need on this machine: the installer stand-in's registry values for
# $RME_HOME/install/, the directory stand-in (slapd on 127.0.0.1:3890, data in $RME_HOME/ldap/),
# then RMEService under mono-service (log in $RME_HOME/install/log/).
# Usage: stubs/start.sh [port]; stubs/stop.sh stops it.
. "$(dirname "$0")/env.sh"
mono "$RME_ROOT/bin/RmeInstall.exe" "$RME_HOME/install" "${1:-9933}" || exit 1
"$RME_ROOT/stubs/ldap/slapd.sh" start "$RME_HOME/ldap" 3890 || exit 1
rm -f "$RME_HOME/rme.lock"
mono-service -l:"$RME_HOME/rme.lock" -d:"$RME_ROOT/bin" RMEService.exe || exit 1
sleep 2
echo "RMEService started (pid $(cat "$RME_HOME/rme.lock"))"
