#!/bin/sh
# Builds the solution and runs every test under Mono with the xunit console runner.
set -e
cd "$(dirname "$0")"
dotnet build ralteVan.sln -v q -nologo
gcc -shared -fPIC -O2 -o stubs/ptyshim/libptyshim.so stubs/ptyshim/ptyshim.c -ldl
xvfb-run -a env LD_PRELOAD="$PWD/stubs/ptyshim/libptyshim.so" mono "$HOME/.nuget/packages/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe" tests/bin/Debug/net48/ralteVan.Tests.dll -noappdomain -parallel none
