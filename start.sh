#!/bin/bash
# Starts the toolbar in the stand-in browser: ./start.sh [page-url]
set -e
cd "$(dirname "$0")"
./build.sh
export MONO_IOMAP=all
. stubs/adfeed/proxy.sh
if [ -n "$DISPLAY" ]; then mono out/BrowserHost.exe "$@"; else xvfb-run -a mono out/BrowserHost.exe "$@"; fi
