#!/bin/sh
# RMReport.cmd: the product's report script. GenerateRMReport (ExchangeNotifyObject) runs it as
#   RMReport.cmd /path="<folder>"
# and takes the one file it leaves in <folder>: a plain-text report of this server holding its
# logs (<InstallPath>log) and the XML files of its repository (<RepPath>Repository and
# <RepPath>config). InstallPath is the folder above goodies/; RepPath is read from the registry
# (Mono's registry files), else it is InstallPath.
for szArg in "$@"; do
	case "$szArg" in
	/path=*) szPath=$(echo "${szArg#/path=}" | tr -d '"') ;;
	esac
done
if [ -z "$szPath" ]; then
	echo 'Usage: RMReport.cmd /path="<folder>"'
	exit 1
fi
szInstall=$(cd "$(dirname "$0")/.." && pwd)/
szValues="${MONO_REGISTRY_PATH:-/etc/mono/registry}/LocalMachine/software/zentetra/rm_exchange/values.xml"
szRep=$(tr -d '\n' < "$szValues" 2>/dev/null | sed -n 's/.*name="RepPath"[^>]*>\([^<]*\)<.*/\1/p')
[ -n "$szRep" ] || szRep=$szInstall
szHost=$(uname -n)
mkdir -p "$szPath" || exit 1
szReport="${szPath%/}/RMReport_${szHost}_$(date +%Y%m%d%H%M%S).txt"
{
	echo "RM Exchange report of $szHost, $(date)"
	echo "InstallPath: $szInstall"
	echo "RepPath: $szRep"
	find "${szInstall}log" "${szRep}Repository" "${szRep}config" -type f \( -name '*.log' -o -name '*.xml' \) 2>/dev/null | sort | while read -r szFile; do
		echo
		echo "===== $szFile"
		cat "$szFile"
	done
} > "$szReport"
echo "Report: $szReport"
