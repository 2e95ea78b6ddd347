#!/usr/bin/env bash
# Builds everything, starts it with a database made afresh from db/, and runs the tests against it.
set -e
cd "$(dirname "$0")"
FRESH=1 ./start.sh
dotnet test tests -nologo
