#!/bin/bash
# Builds everything and runs the tests.
set -e
cd "$(dirname "$0")"
./build.sh
export MONO_IOMAP=all
. stubs/adfeed/proxy.sh
xvfb-run -a dotnet test tests/NordeZo.Tests --no-build
