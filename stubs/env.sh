# Stand-in for the Windows environment of the programs: source it (". stubs/env.sh") before the
# README's commands. RME_HOME (default /tmp/rme) holds the registry, the install folder and the
# user's profile; bin/ goes on PATH so that RMEService finds vcdba.exe.
RME_ROOT="$(cd "$(dirname "${BASH_SOURCE[0]}")/.." && pwd)"
export RME_ROOT
export RME_HOME="${RME_HOME:-/tmp/rme}"
export MONO_IOMAP=all
export MONO_REGISTRY_PATH="$RME_HOME/registry"
export USERPROFILE="$RME_HOME/user"
export PATH="$RME_ROOT/bin:$PATH"
mkdir -p "$RME_HOME" "$USERPROFILE"
