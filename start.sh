#!/bin/bash
# Starts the toolbar in the stand-in browser: ./start.sh [page-url]
set -e
cd "$(dirname "$0")"
./build.sh
export MONO_IOMAP=all http_proxy=http://127.0.0.1:18080 no_proxy=localhost,127.0.0.1
# The stand-in ad feed, used as the HTTP proxy, runs until this script ends.
python3 stubs/adfeed/adfeed.py 18080 &
trap "kill $!" EXIT
if [ -n "$DISPLAY" ]; then mono out/BrowserHost.exe "$@"; else xvfb-run -a mono out/BrowserHost.exe "$@"; fi
