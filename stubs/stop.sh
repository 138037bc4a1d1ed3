#!/bin/bash
# Stops what stubs/start.sh started: SIGTERM makes RMEService run OnStop; then the directory.
. "$(dirname "$0")/env.sh"
[ -f "$RME_HOME/rme.lock" ] && kill "$(cat "$RME_HOME/rme.lock")" && echo "RMEService stopped"
rm -f "$RME_HOME/rme.lock"
"$RME_ROOT/stubs/ldap/slapd.sh" stop "$RME_HOME/ldap"
