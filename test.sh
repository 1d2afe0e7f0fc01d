#!/bin/bash
# Builds everything (the native advapi32 stand-in included) and runs all the tests under Mono.
set -euo pipefail
cd "$(dirname "$0")"
gcc -shared -fPIC -o stubs/advapi32/libadvapi32.so stubs/advapi32/advapi32.c -ldl -lpthread
dotnet build Program.sln
packages=$(dotnet nuget locals global-packages --list | sed 's/^global-packages: //')
scratch=$(mktemp -d)
MONO_REGISTRY_PATH="$scratch/registry" MONO_EVENTLOG_TYPE="local:$scratch/eventlog" MONO_IOMAP=all \
    mono "$packages/xunit.runner.console/2.9.3/tools/net472/xunit.console.exe" tests/bin/Debug/net48/Tests.dll -noshadow
