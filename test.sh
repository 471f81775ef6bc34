#!/bin/bash
# Builds everything and runs the tests.
set -e
cd "$(dirname "$0")"
./build.sh
export MONO_IOMAP=all http_proxy=http://127.0.0.1:18080 no_proxy=localhost,127.0.0.1
# The stand-in ad feed, used as the HTTP proxy, runs until this script ends.
python3 stubs/adfeed/adfeed.py 18080 &
trap "kill $!" EXIT
xvfb-run -a dotnet test tests/NordeZo.Tests --no-build
