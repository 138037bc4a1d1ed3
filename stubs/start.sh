#!/bin/bash
# Starts what the programs need on this machine: the installer stand-in's registry values for
# $RME_HOME/install/, then RMEService under mono-service (log in $RME_HOME/install/log/).
# Usage: stubs/start.sh [port]; stubs/stop.sh stops it.
. "$(dirname "$0")/env.sh"
mono "$RME_ROOT/bin/RmeInstall.exe" "$RME_HOME/install" "${1:-9933}" || exit 1
rm -f "$RME_HOME/rme.lock"
mono-service -l:"$RME_HOME/rme.lock" -d:"$RME_ROOT/bin" RMEService.exe || exit 1
sleep 2
echo "RMEService started (pid $(cat "$RME_HOME/rme.lock"))"
