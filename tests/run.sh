#!/usr/bin/env bash
# Installs what is missing (Debian packages), builds both programs, the device shim and the tests,
# then runs the tests with xunit.console under Mono inside Xvfb.
set -euo pipefail
cd "$(dirname "$0")/.."
packages="mono-devel xvfb xauth python3 gcc fonts-wqy-microhei"
if ! dpkg -s $packages >/dev/null 2>&1; then
    apt-get update
    DEBIAN_FRONTEND=noninteractive apt-get install -y $packages
fi
cc -shared -fPIC -o stubs/ptyserial.so stubs/ptyserial.c -ldl
dotnet build tests/Tests.csproj
runner="$(dotnet nuget locals global-packages --list | sed 's/^global-packages: //')xunit.runner.console/2.9.3/tools/net48/xunit.console.exe"
LD_PRELOAD="$PWD/stubs/ptyserial.so" xvfb-run -a mono "$runner" tests/bin/Debug/net48/Tests.dll -parallel none
