#!/bin/bash
# Installs what is missing, sets up the stand-ins (stubs/preparar), builds and runs the tests.
. "$(dirname "$0")/stubs/preparar"
xvfb-run -a dotnet test "$raiz/tests" -nologo -e TMPDIR="$UNIDADE/temp"
