#!/usr/bin/env bash
# Starts the device stand-in on COM7 and the ForceFeel example together (build first: bash build.sh build).
# The device prints every line it receives; the example prints each result and event.
set -euo pipefail
top=$(cd "$(dirname "$0")/../.." && pwd)
work=$(mktemp -d)
trap 'rm -rf "$work"' EXIT
cd "$work"
export PNP_DEVICES_FILE=$work/pnp-devices MONO_IOMAP=all
"$top/stubs/device/forcefeel-device" COM7 7 1 > >(sed -u 's/^/device: /') &
device=$!
until [ -s "$PNP_DEVICES_FILE" ]; do sleep 0.1; done
LD_PRELOAD=$top/stubs/ptyioctl/libptyioctl.so mono "$top/ForceFeel/example/bin/Debug/net48/ForceFeelExample.exe" || status=$?
kill "$device"
wait "$device" || true
exit ${status:-0}
