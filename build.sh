#!/bin/bash
# Builds everything into out/, the toolbar's folder.
set -e
cd "$(dirname "$0")"
dotnet build NordeZo.slnx
