#!/bin/bash
# Starts and stops the directory stand-in: slapd in Active Directory's place, on 127.0.0.1 only,
# with this folder's slapd.conf, schema and root DSE, and seed.ldif (@HOST@ put in as `hostname`
# names it) loaded anew by slapadd into the data folder (its old content is dropped).
# Usage: slapd.sh start <data folder> <port>; slapd.sh stop <data folder>
LDAP="$(cd "$(dirname "$0")" && pwd)"
DATA="$2"
if [ "$1" = start ]; then
	"$0" stop "$DATA"
	rm -rf "$DATA" && mkdir -p "$DATA/db" || exit 1
	sed -e "s|@LDAP@|$LDAP|g" -e "s|@DATA@|$DATA|g" "$LDAP/slapd.conf" > "$DATA/slapd.conf"
	sed "s|@HOST@|$(hostname)|g" "$LDAP/seed.ldif" > "$DATA/seed.ldif"
	slapadd -q -f "$DATA/slapd.conf" -l "$DATA/seed.ldif" || exit 1
	slapd -f "$DATA/slapd.conf" -h "ldap://127.0.0.1:$3/" || exit 1
	echo "slapd started on 127.0.0.1:$3 (pid $(cat "$DATA/slapd.pid"))"
elif [ "$1" = stop ]; then
	[ -f "$DATA/slapd.pid" ] || exit 0
	PID="$(cat "$DATA/slapd.pid")"
	kill "$PID" 2>/dev/null && while kill -0 "$PID" 2>/dev/null; do sleep 0.1; done
	rm -f "$DATA/slapd.pid"
	echo "slapd stopped"
else
	echo "Usage: slapd.sh start <data folder> <port> | stop <data folder>"
	exit 1
fi
