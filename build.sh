#!/usr/bin/env bash
# Installs what this machine lacks (Mono), builds the whole suite with its stand-ins and runs all tests.
#   bash build.sh          install, build and test
#   bash build.sh build    install and build only
set -euo pipefail
cd "$(dirname "$0")"
if ! command -v mono >/dev/null; then
  apt-get update
  DEBIAN_FRONTEND=noninteractive apt-get install -y mono-complete
fi
# The native stand-ins: the serial device and the modem-line answer for its pseudo-terminal.
gcc -Wall -O2 -o stubs/device/forcefeel-device stubs/device/forcefeel-device.c
gcc -Wall -O2 -shared -fPIC -o stubs/ptyioctl/libptyioctl.so stubs/ptyioctl/ptyioctl.c -ldl
dotnet build Suite.slnx
[ "${1:-}" = build ] && exit 0
# The tests run under Mono with a home folder of their own, so nothing is written into the real one.
home=$(mktemp -d)
trap 'rm -rf "$home"' EXIT
HOME=$home XDG_DATA_HOME=$home/.local/share MONO_IOMAP=all \
  LD_PRELOAD=$PWD/stubs/ptyioctl/libptyioctl.so dotnet test Suite.slnx --no-build
