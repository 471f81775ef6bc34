#!/bin/bash
# Builds everything into out/, the toolbar's folder.
set -e
cd "$(dirname "$0")"
dotnet build NordeZo.slnx
# The native stand-ins for the Windows calls, the video parser and the download manager.
gcc -shared -fPIC -Wall -o out/libwin32.so stubs/native/win32.c -ldl
gcc -shared -fPIC -Wall -o out/TNWebVideoDownParser.dll stubs/native/TNWebVideoDownParser.c
gcc -Wall -o out/SynonoDownloadManager.exe stubs/native/SynonoDownloadManager.c -ldl
