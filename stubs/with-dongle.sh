#!/usr/bin/env bash
# Stand-in support, not part of the libraries. Runs a command where the dongle stand-in's port is
# listed as a serial port: .NET lists /dev/ttyX only when /sys/class/tty/ttyX/device/tty exists, so the
# command runs in a private mount namespace with a tmpfs on /sys/class/tty that holds that entry.
# usage: bash stubs/with-dongle.sh [--stand-in] command [arguments...]
#   --stand-in  also starts the dongle stand-in (stubs/DongleStandIn) on the port, and stops it after.
# The port is $DONGLE_PORT, default /dev/ttyUSB9.
set -euo pipefail
export DONGLE_PORT=${DONGLE_PORT:-/dev/ttyUSB9}
if [ -z "${WITH_DONGLE_NAMESPACE:-}" ]; then
  export WITH_DONGLE_NAMESPACE=1
  exec unshare -m --propagation private bash "$0" "$@"
fi
mount -t tmpfs tmpfs /sys/class/tty
mkdir -p "/sys/class/tty/$(basename "$DONGLE_PORT")/device/tty"
if [ "${1:-}" = "--stand-in" ]; then
  shift
  here=$(cd "$(dirname "$0")" && pwd)
  dotnet build "$here/DongleStandIn" -nologo -v q >/dev/null
  rm -f "$DONGLE_PORT"
  dotnet "$here/DongleStandIn/bin/Debug/net10.0/DongleStandIn.dll" "$DONGLE_PORT" &
  standIn=$!
  trap 'kill $standIn; wait $standIn || true' EXIT
  for i in $(seq 100); do [ -e "$DONGLE_PORT" ] && break; sleep 0.1; done
fi
"$@"
