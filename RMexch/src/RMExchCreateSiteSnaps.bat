#!/bin/bash
# RMExchCreateSiteSnaps.bat: the product's script of "RmExch create -both". RmExch starts it from
# PATH (bin/) with the create's other arguments, each unquoted (-s <server> -g <storage group>
# ...), and shows what it prints. It makes the snapshot on each site of the replicated storage
# group: that of the passive CCR node first, then that of the active node, each by RmExch create
# -passive / -active. A value of several words arrives as several arguments: joined back here.
aArgs=()
for szArg in "$@"; do
	if [[ $szArg != -* && ${#aArgs[@]} -gt 0 && ${aArgs[-1]} != -* ]]; then
		aArgs[-1]+=" $szArg"
	else
		aArgs+=("$szArg")
	fi
done
for szSite in -passive -active; do
	mono "$(dirname "$0")/RmExch.exe" create "${aArgs[@]}" $szSite || exit
done
